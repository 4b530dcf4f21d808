/*
 * Displays the mail list in a fixed pool of row objects collected under messageParent at Awake.
 * ShowList binds the first rows to the cached messages, hides the rest and resizes the layout to
 * fit, so messages beyond the pool size are not shown. Close only refreshes the Title window's UI;
 * the close button leaves through the game controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessagePopup : MonoBehaviour 
{
    public Transform messageParent;
    public GridLayoutGroup scrollviewLayout;

    public List<MessageObject> messages = new List<MessageObject>();

    private void Awake()
    {
        // GetComponentsInChildren is called without includeInactive, so only rows active at Awake
        // join the pool.
        messages = new List<MessageObject>(messageParent.GetComponentsInChildren<MessageObject>());
    }

    public void Close()
    {
        GameObject title = TBGameController.instance.FindWindow(TBWindowType.Title);

        if (title != null)
        {
            TBTitle titleScript = title.GetComponent<TBTitle>();

            if (titleScript != null)
            {
                titleScript.ApplyUI();
            }
        }
    }

    public void ShowList()
    {
        // Each row takes up its cell height plus the vertical spacing.
        float itemSize = scrollviewLayout.cellSize.y + scrollviewLayout.spacing.y;

        for (int i = 0; i < messages.Count; ++i)
        {
            if(i < RalvarenWebRequest.messageList.Count)
            {
                messages[i].Show(RalvarenWebRequest.messageList[i]);
            }
            else
            {
                messages[i].Hide();
            }
        }

        RectTransform rect = scrollviewLayout.GetComponent<RectTransform>();
        Vector2 size = rect.sizeDelta;

        // The height covers the shown rows only. Ten rows of 100 with spacing 10 and three messages
        // give 330.
        rect.sizeDelta = new Vector2(size.x, itemSize * Mathf.Min(messages.Count, RalvarenWebRequest.messageList.Count));
    }

    public void OnClickCloseButton()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

        TBGameController.instance.OnCloseButtonPressed();
    }
}

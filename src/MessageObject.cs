/*
 * One row of the message list: Show binds a message and displays its text, and Accept confirms the
 * message through its own confirm call, then asks the owning popup to rebuild the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageObject : MonoBehaviour
{
    private TBMessage data;
    public MessagePopup messagePopup;
    public Text message;

    public void Show(TBMessage data)
    {
        gameObject.SetActive(true);
        this.data = data;
        Refresh();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Refresh()
    {
        // Refresh keeps the previous text when no message is bound.
        if (data != null)
        {
            message.text = data.message;
        }
    }

    public void OnClickAccept()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

        data.confirm((bool success) =>
        {
            messagePopup.ShowList();
        });
    }
}

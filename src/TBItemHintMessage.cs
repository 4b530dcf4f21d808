/*
 * Shows a localized hint for an item in a popup and hides it again; the isShow flag keeps repeated
 * ShowHint calls from replaying the opening steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class TBItemHintMessage : MonoBehaviour
{
    /// <summary>
    /// 메세지
    /// </summary>
    public Text message;

    /// <summary>
    /// 팝업 표시
    /// </summary>
    private bool isShow = false;

    public void ShowHint(TBItem item)
    {
        // The key is the item type's name plus "_Hint", e.g. Clock becomes "Clock_Hint"; the text
        // is updated even when the popup is already open.
        message.text = I2.Loc.ScriptLocalization.Get(string.Format("{0}_Hint", item.itemType));
        if (!isShow)
        {
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
            // Moved to the last sibling so it is drawn in front of the others.
            transform.SetAsLastSibling();
            EGTweenExtentions.Init(gameObject);
            gameObject.OnWindowLoad();
            gameObject.SetActive(true);
            isShow = true;
        }
    }

    public void HideHint()
    {
        isShow = false;
        gameObject.OnWindowRemove();
    }
}

/*
 * Consent popup that closes only once its checkbox is ticked: ToggleCheckBox copies the toggle
 * state into isAccept, and the OK button then removes this window from the controller's stack and
 * runs the callback given to SetCallback. The link button opens the privacy text in an external
 * browser, and AddTranstionEnd plays the optional open sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class GDPRPopup : MonoBehaviour {
    public Toggle checkBox;

    [Header("사운드 설정")]
    public SoundManager.SFXName openSound = SoundManager.SFXName.none;
    public void AddTranstionEnd()
    {
        if (openSound != SoundManager.SFXName.none)
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, openSound.ToString());
        }
    }

    private System.Action m_onClickOK;

    public void SetCallback(System.Action ok = null)
    {
        m_onClickOK = ok;
    }

    /// <summary>
    /// Changes only through ToggleCheckBox, so that method must be wired to the toggle for OK to
    /// respond.
    /// </summary>
    bool isAccept = false;

    public void ToggleCheckBox()
    {
        isAccept = checkBox.isOn;
    }

    public void OnOkButtonPressed()
    {
        if (TBInputManager.instance.canInput())
        {
            if (isAccept)
            {
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

                // OK acts only when this popup is the top window, so another window is never
                // popped by mistake; if OnWindowRemove returns false the object is destroyed here.
                if (TBGameController.instance.PeekWindow() == this.gameObject)
                {
                    if (!this.gameObject.OnWindowRemove())
                    {
                        Destroy(this.gameObject);
                    }

                    TBGameController.instance.PopWindow();

                    if (m_onClickOK != null)
                        m_onClickOK.Invoke();
                }
            }
        }
    }

    public void OnLinkBtn()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            Application.OpenURL("https://cdn.example/studio/privacy_eu.txt");
        }
    }
}

/*
 * Generic message popup with optional title, text, OK/No labels and callbacks. It pauses gameplay
 * while enabled. Either button first closes the popup through OnBackButtonPressed and then runs
 * its callback, if one was set.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;

public class TBYesNoPopup : MonoBehaviour
{
    public Text titleLabel;

    public Text descLabel;

    public Text okLabel;

    public Text noLabel;

    public SoundManager.SFXName openSound = SoundManager.SFXName.none;
    /// <summary>
    /// Both callbacks stay null unless SetCallback is called; calling it with no arguments clears
    /// earlier callbacks.
    /// </summary>
    Action m_onClickOK;
    Action m_onClickNo;

    public void AddTranstionEnd()
    {
        // No sound plays when openSound is none.
        if (openSound != SoundManager.SFXName.none)
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, openSound.ToString());
        }
    }

    public void SetCallback(Action ok = null, Action no = null)
    {
        m_onClickOK = ok;
        m_onClickNo = no;
    }


    public void SetTitle(string title)
    {
        titleLabel.text = title;
    }


    public void SetData(string desc, string okText = "", string noText = "")
    {
        descLabel.text = desc;

        // Each button label is optional. An empty or null text falls back to the localized
        // Popup_Yes or Popup_No.
        if (okLabel != null)
        {
            if (!string.IsNullOrEmpty(okText))
            {
                okLabel.text = okText;
            }
            else
            {
                okLabel.text = ScriptLocalization.Get("Popup_Yes");
            }
        }

        if (noLabel != null)
        {
            if (!string.IsNullOrEmpty(noText))
            {
                noLabel.text = noText;
            }
            else
            {
                noLabel.text = ScriptLocalization.Get("Popup_No");
            }
        }
    }

    private void OnEnable()
    {
        if (TBGamePlay.instance != null)
        {
            TBGamePlay.instance.TogglePauseGame(true);
        }
    }

    private void OnDisable()
    {
        if (TBGamePlay.instance != null)
        {
            TBGamePlay.instance.TogglePauseGame(false);
        }
    }

    public void OnOkButtonPressed()
    {
        // When canInput(0.1f) is false, the tap neither closes the popup nor runs the callback.
        if (TBInputManager.instance.canInput(0.1f))
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            // The close request comes before the callback, so anything the callback opens follows
            // the dismissal.
            TBGameController.instance.OnBackButtonPressed();

            if (m_onClickOK != null)
            {
                m_onClickOK();
            }
        }
    }

    public void OnNoButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f))
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            TBGameController.instance.OnBackButtonPressed();

            if (m_onClickNo != null)
            {
                m_onClickNo();
            }
        }
    }
}

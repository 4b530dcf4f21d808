/*
 * Shows a badge on the message button while the cached mail list is not empty, and opens the
 * message popup when the button is pressed. ApplyUI fetches the list again through
 * RalvarenWebRequest.GetMailList only when connected and at least five minutes after the last
 * fetch; otherwise it uses the cached list. Pressing the button while offline shows a login prompt
 * instead.
 */
using SA.Common.Pattern;
using System;
using UnityEngine;

public class MessageButton : MonoBehaviour
{
    public GameObject badge;
    public DateTime refreshTime;

    private void Awake()
    {
        // Starting five minutes in the past makes the first connected ApplyUI fetch at once.
        refreshTime = Timef.time.AddMinutes(-5);
    }

    public void ApplyUI()
    {
        if (Singleton<UM_GameServiceManager>.Instance.IsConnected)
        {
            if (refreshTime.AddMinutes(5) <= Timef.time)
            {
                RalvarenWebRequest.GetMailList((bool success) =>
                {
                    // The timer restarts in the callback whatever success reports, so a failed
                    // fetch also waits five minutes before the next one.
                    refreshTime = Timef.time;
                    badge.SetActive(RalvarenWebRequest.messageList.Count > 0);
                });
            }
            else
            {
                badge.SetActive(RalvarenWebRequest.messageList.Count > 0);
            }
        }
        else
        {
            badge.SetActive(RalvarenWebRequest.messageList.Count > 0);
        }
    }

    public void OnClickBtn()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            if (Singleton<UM_GameServiceManager>.Instance.IsConnected)
            {
                TBGameController.instance.SpawnUIScreen(TBWindowType.MessagePopup);
            }
            else
            {
                TBYesNoPopup popup = TBGameController.instance.SpawnUIScreen(TBWindowType.YesNoPopup).GetComponent<TBYesNoPopup>();

                popup.SetData(I2.Loc.ScriptLocalization.Get("LoginWarningPopup"), string.Empty, string.Empty);
                popup.SetCallback(() => { Singleton<UM_GameServiceManager>.Instance.Connect(); });
            }
        }
    }
}

/*
 * Closes the credits window through the game controller after playing the button sound.
 */
using UnityEngine;

public class CreditPopup : MonoBehaviour {
    public void OnClickCloseButton()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

        TBGameController.instance.OnCloseButtonPressed();
    }
}

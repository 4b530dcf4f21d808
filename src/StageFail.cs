using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stage-fail screen: the reason and, when asked, a copy of the block that could not be placed.
/// Retry plays the same stage again.
/// </summary>
public class StageFail : MonoBehaviour {

    public Text txtReason;
    public Transform resonBlock;

    /// <summary>
    /// The round is over, so its save is dropped as GameOverPopup does; a retry starts clean.
    /// </summary>
    private void OnEnable()
    {
        TBGameDataManager.instance.ResetGameData();
    }

    public void setScore(TBGameMode GamePlayMode, string reason, bool showBlock)
    {
        txtReason.text = reason;

        // As in GameOverPopup: skipped when showBlock is false or there is no drop block.
        if (TBBlockTrayManager.instance.dropBlock != null && showBlock)
        {
            var block = Instantiate(TBBlockTrayManager.instance.dropBlock, resonBlock);

            block.SetArea(resonBlock, TBBlockGroupArea.DropArea);
        }
    }

    public void OnHomeButtonPressed()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            TBGameController.instance.CloseAllPopup();

            TBGameController.instance.FadeInOutScreen(delegate
            {
                TBGameController.instance.ChangeMainUI(TBWindowType.Title);

                TBGameController.instance.ExportDataToServer();
            });
        }
    }

    public void OnRetryButtonPressed()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            TBGameController.instance.RestartGamePlay();
        }
    }
}

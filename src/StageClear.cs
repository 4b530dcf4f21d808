using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stage-clear screen. TBGamePlay has already paid the reward and moved to the next stage, so
/// SetText only shows them and Next plays the stage that is now current.
/// </summary>
public class StageClear : MonoBehaviour {

    public Text txtStage;
    public Text txtRewardGold;

    /// <summary>
    /// The round is over, so its save is dropped as GameOverPopup does; the next round starts
    /// clean.
    /// </summary>
    private void OnEnable()
    {
        TBGameDataManager.instance.ResetGameData();
    }

    public void SetText(int stageId, int rewardGold)
    {
        txtStage.text = stageId.ToString();
        txtRewardGold.text = rewardGold.ToString();
    }

    public void OnHomeButtonPressed()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            GoHome();
        }
    }

    /// <summary>
    /// After the last stage there is no next one, so Next goes home, where the stage button shows
    /// StageComplete.
    /// </summary>
    public void OnNextButtonPressed()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            if (StageTable.StageComplete())
            {
                GoHome();
            }
            else
            {
                TBGameController.instance.RestartGamePlay();
            }
        }
    }

    private void GoHome()
    {
        TBGameController.instance.CloseAllPopup();

        TBGameController.instance.FadeInOutScreen(delegate
        {
            TBGameController.instance.ChangeMainUI(TBWindowType.Title);

            TBGameController.instance.ExportDataToServer();
        });
    }
}

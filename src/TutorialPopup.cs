/*
 * Steps through the tutorial slides in order, sliding each new page in and the previous one out,
 * and closes itself after the last. Gameplay is paused while it is enabled. GoToStageMode can
 * start stage play from here.
 */
using System.Collections;
using UnityEngine;

public class TutorialPopup : MonoBehaviour
{
    public GameObject[] tutorial;

    Coroutine nextRoutine = null;

    public int step = 0;

    void OnEnable()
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

    public void OnClickTutorial()
    {
        // nextRoutine stays set until the step's 0.6 s slide ends, so taps during a transition are
        // ignored.
        if (TBInputManager.instance.canInput(0.1f) && nextRoutine == null)
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            nextRoutine = StartCoroutine("nextStep");
        }
    }

    public IEnumerator nextStep()
    {
        // With three slides, clicks one and two advance to slides 1 and 2; the third click reaches
        // step 3 and closes the popup.
        step++;

        if (step < tutorial.Length)
        {
            if (step - 1 >= 0)
            {
                tutorial[step - 1].MoveTo(EGTween.Hash("x", 1000, "easeType", EGTween.EaseType.easeInBack, "time", .6f, "islocal", true,"ignoretimescale",true));
            }
            tutorial[step].MoveTo(EGTween.Hash("x", 0, "easeType", EGTween.EaseType.easeInBack, "time", .6f, "islocal", true, "ignoretimescale", true));

            yield return new WaitForSeconds(0.6f);
        }
        else
        {
            TBGameController.instance.OnBackButtonPressed();
        }

        nextRoutine = null;
    }

    public void GoToStageMode()
    {
        if (StageTable.StageComplete() == false)
        {
            TBGamePlay.GamePlayMode = TBGameMode.stage;

            TBGamePlay.startStageId = StageTable.currentStageID;

            TBGameController.instance.FadeInOutScreen(() => {

                TBGameController.instance.ChangeMainUI(TBWindowType.GamePlay, true);
            });
            // The play counters go up right away, not when the fade callback runs.
            TBVariable.playCount_Stage++;
            TBVariable.playCount++;
        }
    }
}

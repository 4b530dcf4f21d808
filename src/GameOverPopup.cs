/*
 * Drives the end-of-round result screen. setScore must run first: it stores the score and previous
 * best, grants the round's gold at once, records a new best and fills the texts with starting
 * values. PlayAnimation then runs a coroutine that slides the reason banner in and out, brings in
 * the result panels, counts the score up and, on a new best, counts the best score and fires
 * celebration effects, ending with a gold count. StopLoopSound halts the tracked coroutines and
 * looping count sounds before Home or Retry leaves, and either may first show an interstitial ad.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using SGuard;
using Spine;
using Spine.Unity;

public class GameOverPopup : MonoBehaviour {

    public GameObject reasonObject;
    public Transform resonBlock;
    public GameObject[] moveObjects;

    public SkeletonGraphic[] fullEffects;
    public SkeletonGraphic[] firecrackers;
    public SkeletonGraphic goldEffect;
    public SkeletonGraphic pit;

    public GameObject adButton;

    public Text txtScore;
    public Text txtBestScore;
    public Text txtIncreaseGold;
    public Text txtGameOverReason;

    /// <summary>
    /// mIncreaseGold is the round's reward; mCurrentGold is the value the gold label last reached
    /// and is where a later recount starts.
    /// </summary>
    private int mIncreaseGold;
    private int mCurrentGold;

    private TBGameMode mGameMode;

    /// <summary>
    /// Score and previous best are kept in CSecureVar wrappers and are read and written only
    /// through the two properties below.
    /// </summary>
    private CSecureVar<int> se_score = new CSecureVar<int>(0);
    private CSecureVar<int> se_prevHighScore = new CSecureVar<int>(0);

    private int mScore
    {
        get { return se_score.Get(); }
        set { se_score.Set(value); }
    }

    private int mPrevHighScore
    {
        get { return se_prevHighScore.Get(); }
        set { se_prevHighScore.Set(value); }
    }

    /// <summary>
    /// Offset the result panels tween in from, added to each panel's own local position; the
    /// default brings them down from 1136 above.
    /// </summary>
    public Vector2 animateStartPosition = new Vector2(0, 1136);
    public float delayTime = 0.1f;
    public float TransitionDuration = 0.35f;

    /// <summary>
    /// Each time the popup is enabled, a reward video is preloaded and the round's game data is
    /// reset.
    /// </summary>
    private void OnEnable()
    {
        Singleton<ADManager>.Instance.LoadMTGRewardVideo();
        TBGameDataManager.instance.ResetGameData();
    }

    void OnDisable()
    {
        // quit is set by OnApplicationQuit, so disabling during shutdown skips the coroutine and
        // sound cleanup.
        if (!quit)
        {
            StopLoopSound();
        }
    }

    public void setScore(TBGameMode GamePlayMode, int score, string reason, bool showBlock = true)
    {
        mGameMode = GamePlayMode;
        mScore = score;
        // The previous best is read before the record below can be raised, so _Animated can detect
        // a new best by comparing it with the stored one.
        mPrevHighScore = TBVariable.GetHighScore(TBGamePlay.GamePlayMode);
                
        // Gold is 2% of the score rounded down, raised by the equipped cat's percent buff and
        // rounded down again: a score of 1234 with a buff of 50 gives 24 * 1.5 = 36.
        mIncreaseGold = Mathf.FloorToInt(Mathf.FloorToInt(score * 0.02f) * (1 + CatTable.equipCat.buff_gold / 100.0f));

        mCurrentGold = 0;

        // The gold is stored now; the later count-up only animates the label.
        TBVariable.hasGold += mIncreaseGold;

        if (score > TBVariable.GetHighScore(GamePlayMode))
        {
            TBVariable.SetHighScore(GamePlayMode, score);
            
            if (GamePlayMode == TBGameMode.normal)
            {
				// Only normal mode submits to the leaderboard, and only while the game service is
				// connected.
				if (SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.IsConnected)
                {
					SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.SubmitScore("rank_mode_2",
                            TBVariable.highScore_Survival);

					SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.LoadLeaderboardsInfo();
                }
            }
        }

        // Firecrackers stay hidden until _Animated shows a new best.
        for (int i = 0; i < firecrackers.Length; i++)
        {
            firecrackers[i].gameObject.SetActive(false);
        }

        txtGameOverReason.text = reason;
        txtScore.text = "0";
        txtBestScore.text = mPrevHighScore.ToString();
        txtIncreaseGold.text = "0";

        // The block that ended the round is cloned under resonBlock only when one exists and
        // showBlock is true.
        if(TBBlockTrayManager.instance.dropBlock != null && showBlock)
        {
            var block = Instantiate(TBBlockTrayManager.instance.dropBlock, resonBlock);

            block.SetArea(resonBlock, TBBlockGroupArea.DropArea);
        }
    }

    private Coroutine _AnimateRoutine;
    private Coroutine _UpdateGoldRoutine;

    public void PlayAnimation()
    {
        _AnimateRoutine = StartCoroutine(_Animated());
    }

    IEnumerator _Animated()
    {
        reasonObject.MoveFrom(EGTween.Hash(new object[] { "x", -600, "easeType", EGTween.EaseType.easeOutBack, "time", 0.5f, "islocal", true, "ignoretimescale", true }));
        reasonObject.SetActive(true);

        // The reason stays on screen for TransitionDuration + 1.5 s, 1.85 s by default, before it
        // slides to local x 600.
        yield return new WaitForSeconds(TransitionDuration + 1.5f);

        reasonObject.MoveTo(EGTween.Hash(new object[] { "x", 600, "easeType", EGTween.EaseType.easeInBack, "time", 0.5f, "islocal", true, "ignoretimescale", true }));

        yield return new WaitForSeconds(TransitionDuration);

        // Panels are hidden here, then reactivated one by one in the loop below, each tweening in
        // from its offset position with delayTime between them.
        for (int i = 0; i < moveObjects.Length; i++)
        {
            moveObjects[i].SetActive(false);
        }

        if(mPrevHighScore < TBVariable.GetHighScore(mGameMode))
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.stage_highscore.ToString());
        }
        else
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.stage_end.ToString());
        }

        for (int i = 0; i < moveObjects.Length; i++)
        {
            moveObjects[i].MoveFrom(EGTween.Hash(new object[] { "x", moveObjects[i].transform.localPosition.x + animateStartPosition.x, "y", moveObjects[i].transform.localPosition.y + animateStartPosition.y, "easeType", EGTween.EaseType.easeOutBack, "time", TransitionDuration, "islocal", true, "ignoretimescale", true }));
            moveObjects[i].SetActive(true);
            yield return new WaitForSeconds(delayTime);
        }

        pit.AnimationState.SetAnimation(0, "result_idle", true);

        yield return new WaitForSeconds(TransitionDuration);

        // The score count is awaited, so the best-score count, the effects and the gold count
        // start only after it ends.
        yield return StartCoroutine(UpdateScore(mScore));

        if (mPrevHighScore < TBVariable.GetHighScore(mGameMode))
        {
            pit.AnimationState.SetAnimation(0, "result_highscore", true);

            StartCoroutine(UpdateHigcScore(TBVariable.GetHighScore(mGameMode)));

            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.highscore.ToString());

            for (int i = 0; i < firecrackers.Length; i++)
            {
                firecrackers[i].gameObject.SetActive(true);
                firecrackers[i].AnimationState.SetAnimation(0, "animation", false);
            }

            for (int i = 0; i < fullEffects.Length; i++)
            {
                // Full-screen effects start staggered by 1.2 s each: 0, 1.2, 2.4 s and so on.
                StartCoroutine(_DelayStartAnimation(fullEffects[i], (i * 1.2f)));
            }
        }
        
        // The gold count runs whether or not a new best was set, and its handle lets StopLoopSound
        // or the ad reward cancel it.
        _UpdateGoldRoutine = StartCoroutine(UpdateGold(mIncreaseGold));
        
        _AnimateRoutine = null;
    }

    IEnumerator _DelayStartAnimation(SkeletonGraphic skeletonGraphic, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        skeletonGraphic.gameObject.SetActive(true);
        skeletonGraphic.AnimationState.SetAnimation(0, "animation", true);
    }

    IEnumerator UpdateScore(int score)
    {
        yield return new WaitForSeconds(0.1f);

        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.score.ToString(), true);

        // The step spreads the count over about ten frames per digit: 1234 has four digits, so the
        // count rises by 1234 / 40 = 30 per frame. A score of 0 gives a step of 1 and a single
        // frame. The exact value is written after the loop because the steps rarely land on it.
        int increase = Mathf.Max(score / (10 * score.ToString().Length), 1);

        for (int count = 0; count <= score; count += increase)
        {
            txtScore.text = count.ToString();
            yield return null;
        }

        SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.score.ToString());
        txtScore.text = score.ToString();

        _UpdateGoldRoutine = null;
    }

    IEnumerator UpdateHigcScore(int score)
    {
        yield return new WaitForSeconds(0.1f);
        
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.score.ToString(), true);

        // The same stepping, applied to the gain only: from 500 to 1234 the gain of 734 has three
        // digits, so the step is 734 / 30 = 24.
        int increase = Mathf.Max((score - mPrevHighScore) / (10 * (score - mPrevHighScore).ToString().Length), 1);

        for (int count = mPrevHighScore; count <= score; count += increase)
        {
            txtBestScore.text = count.ToString();
            yield return null;
        }

        SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.score.ToString());
        txtBestScore.text = score.ToString();
    }

    IEnumerator UpdateGold(int gold)
    {
        goldEffect.gameObject.SetActive(true);
        goldEffect.AnimationState.SetAnimation(0, "animation", false);

        int prevGold = mCurrentGold;

        yield return new WaitForSeconds(0.1f);

        // Counting starts from the value the label last reached, so after an ad reward the count
        // resumes from where the earlier count stopped or ended.
        int increase = Mathf.Max((gold - prevGold) / (10 * (gold - prevGold).ToString().Length), 1);

        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.coin.ToString(), true);

        for (int count = prevGold; count <= gold; count += increase)
        {
            txtIncreaseGold.text = count.ToString();
            mCurrentGold = count;
            yield return null;
        }

        txtIncreaseGold.text = gold.ToString();

        SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.coin.ToString());
    }

    /// <summary>
    /// Each handle is cleared after stopping, so later calls only stop the looping score and coin
    /// sounds again.
    /// </summary>
    public void StopLoopSound()
    {
        if (_AnimateRoutine != null)
        {
            StopCoroutine(_AnimateRoutine);
            _AnimateRoutine = null;
        }

        if (_UpdateGoldRoutine != null)
        {
            StopCoroutine(_UpdateGoldRoutine);
            _UpdateGoldRoutine = null;
        }

        SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.score.ToString());
        SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.coin.ToString());
    }

    public void OnHomeButtonPressed()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            TBGameController.instance.CloseAllPopup();

            // When Util.Rand(1, 10) returns 7 or less, an interstitial ad plays first and the
            // return to Title happens in its callback; otherwise the screen fades straight to
            // Title.
            if (Util.Rand(1, 10) <= 7)
            {
                Singleton<ADManager>.Instance.ShowInterstitialAd(delegate ()
                {
                    TBGameController.instance.FadeInOutScreen(delegate
                    {
                        StopLoopSound();
                        TBGameController.instance.ChangeMainUI(TBWindowType.Title);

                        TBGameController.instance.ExportDataToServer();
                    });
                });
            }
            else
            {
                TBGameController.instance.FadeInOutScreen(delegate
                {
                    StopLoopSound();
                    TBGameController.instance.ChangeMainUI(TBWindowType.Title);

                    TBGameController.instance.ExportDataToServer();
                });
            }
        }
    }

    public void OnAdShowButtonPressed()
    {
        if (TBInputManager.instance.canInput())
        {
            // The ad button is hidden before the ad is requested, whatever the outcome.
            adButton.SetActive(false);

            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
            
            Singleton<ADManager>.Instance.ShowRewardAD(delegate (bool success)
            {
                if (success)
                {
                    SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_buy.ToString());

                    // A watched ad adds twice the round's gold on top of what setScore granted,
                    // and the gold label recounts up to that doubled figure.
                    TBVariable.hasGold += mIncreaseGold * 2;

                    if (_UpdateGoldRoutine != null)
                    {
                        // A running gold count is stopped first so two counts never write the
                        // label at once.
                        StopCoroutine(_UpdateGoldRoutine);
                    }

                    _UpdateGoldRoutine = StartCoroutine(UpdateGold(mIncreaseGold * 2));
                }
                else
                {
                    SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_fail.ToString());
                }
            });
        }
    }

    public void OnRetryButtonPressed()
    {
        if (TBInputManager.instance.canInput())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            // Same Util.Rand check as Home; when an interstitial is shown, the restart waits for
            // its callback.
            if (Util.Rand(1, 10) <= 7)
            {
                Singleton<ADManager>.Instance.ShowInterstitialAd(delegate ()
                {
                    StopLoopSound();
                    TBGameController.instance.RestartGamePlay();
                });
            }
            else
            {
                StopLoopSound();
                TBGameController.instance.RestartGamePlay();
            }
        }
    }

    private bool quit;

    void OnApplicationQuit()
    {
        quit = true;
    }
}

/*
 * Runs one round of a grid block-placing game: it restores or starts a round, plays a
 * mode-specific intro, then lets the player pick up the tray's block group, drag it with a live
 * placement hint and drop it where every cell of its shape is empty. Each drop runs a coroutine
 * that fills the cells, clears full rows and columns with a spreading break animation, scores with
 * a combo bonus and then applies the mode's rules: the survival (normal) timer, stage goals and
 * move count, or bomb counters. gameStatus is the shared state that gates input, the timer, the
 * falling drop block and item use, and LoadGameOver moves it to GameOver only once. Items go
 * through ItemSelect, a two-tap confirm and ItemUse. After each move or item the counters and
 * board are copied into TBGameDataManager and saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Receives pointer down, up, click and drag events through the EventSystem interfaces below; each
/// handler first checks gameStatus, so the same touch does different things during block dragging,
/// item selection or a running placement.
/// </summary>
public class TBGamePlay : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler, IPointerClickHandler
{
    /// <summary>
    /// Set in Awake only while empty and cleared in OnDestroy only by the same object, so a second
    /// copy never replaces the first one; ResetGame and other code reach the round through this
    /// field.
    /// </summary>
    public static TBGamePlay instance = null;

    public static int startStageId = -1;

    [HideInInspector]
    public TBGameStatus gameStatus { get; private set; }

    public StagePanel stagePanel;
    public Image img_bg;

    public NumberLabel scoreLabel;

    public NumberLabel bestScoreLabel;

    public NumberLabel goldLabel;

    public SkeletonGraphic textEffect;
    public SkeletonGraphic hammerEffect;
    public SkeletonGraphic bombEffect;

    public SkeletonGraphic touchIcon;

    public SkeletonGraphic respawnEffect;

    public Image selectLine;
    public Image selectColLine;
    public Image hammerSelectLine;

    /// <summary>
    /// Hint panel for the chosen item; shown by SelectTBItem and hidden on cancel, on use and by
    /// SpawnRandomBlock.
    /// </summary>
    public TBItemHintMessage itemHintUI;
    /// <summary>
    /// Every button is refreshed on each status change, after each placement, after gold changes
    /// and after a reset.
    /// </summary>
    public TBItemButton[] itemButtons;

    public Transform blockArea;
    public Transform effectArea;

    public GameObject increaseTimeText;

    /// <summary>
    /// Owns the block groups the player picks up and puts down, the falling drop block that Update
    /// advances, and the drop speed.
    /// </summary>
    public TBBlockTrayManager blockTray;
    public TBBlockManager blockManager;


    public ShakeObject shakeArea;
    public TBComboMessage comboMessage;


    /// <summary>
    /// Rect of the picked-up group; set together with SelectTBBlockGroup, and the drag and release
    /// handlers act only when both are non-null.
    /// </summary>
    private RectTransform SelectedObject;
    private TBBlockGroup SelectTBBlockGroup;

    private bool applicationIsQuitting = false;

    /// <summary>
    /// Grid cell that the group's anchor was over when the hint was last drawn. The hint is redrawn
    /// only when the anchor moves to a different cell; pointer up clears it.
    /// </summary>
    private TBBlock LastCheckedBlock = null;
    /// <summary>
    /// Empty cells currently painted with Hint status; ResetHintBlock sets them back to None and
    /// empties the list.
    /// </summary>
    private List<TBBlock> hintColorBlocks = new List<TBBlock>();

    /// <summary>
    /// First tap of a two-tap item use. A second tap in the same row, column or colour as this cell
    /// confirms the item; picking or cancelling an item clears it.
    /// </summary>
    private TBBlock LastCheckedItemTarget = null;
    /// <summary>
    /// Filled cells highlighted with Select status for the chosen item; ResetSelectBlock puts them
    /// back to Filled.
    /// </summary>
    private List<TBBlock> itemTargetBlocks = new List<TBBlock>();

    /// <summary>
    /// Score is kept inside an SGuard.CSecureVar and read and written only through Get and Set in
    /// the property below.
    /// </summary>
    private SGuard.CSecureVar<int> se_score = new SGuard.CSecureVar<int>(0);
    public int Score
    {
        get { return se_score.Get();  }
        set { se_score.Set(value); }
    }

    /// <summary>
    /// Static, so it outlives this component; ResetGame, the intro coroutine, the timer and the
    /// placement pipeline all branch on it.
    /// </summary>
    public static TBGameMode GamePlayMode = TBGameMode.normal;
    public int TotalMove;
    public int Combo;
    /// <summary>
    /// Stage goal counts still to clear, by goal index. DecreaseStageGoal writes index i for
    /// goalDatas[i] and CheckStageClear reads exactly three entries, so the stage's goal list and
    /// this array must line up.
    /// </summary>
    public int[] remainBlockCount = new int[3];
    /// <summary>
    /// Stage moves left; each placement takes one, never going below zero, and zero ends the stage
    /// with LockOfMoveCount unless that same move cleared every goal.
    /// </summary>
    public int remainMoveCount;


    [Header("-- Timer --")]
    public RectTransform Timer;
    public Image[] BarImage;
    /// <summary>
    /// Handle of the running _UpdateTimer; SetTimer stops the old one before starting another, so
    /// at most one countdown runs.
    /// </summary>
    private Coroutine _timerCoroutine = null;
    private SGuard.CSecureVar<float> se_timerValue = new SGuard.CSecureVar<float>(0.0f);
    public float TimerValue
    {
        get { return se_timerValue.Get(); }
        set { se_timerValue.Set(value); }
    }
    /// <summary>
    /// Full time in seconds: ResetGame restarts the timer at this value, SetTimer clamps to it, and
    /// the bar divides by it.
    /// </summary>
    public int TotalTimerValue = 120;



    /// <summary>
    /// Freezes the timer countdown and the drop block in Update; pointer input is not checked
    /// against it.
    /// </summary>
    private bool isGamePaused = false;

    [Header("-- Theme Colors --")]
    public List<Color> ThemeColors = new List<Color>();

    [Header("-- Bomb --")]
    public GameObject bombPrefab;
    /// <summary>
    /// Pooled bombs; GetBomb hands out the first entry without removing it from this list here and
    /// creates a new one only when the list is empty.
    /// </summary>
    public List<TBBomb> bombPool = new List<TBBomb>();
    public List<TBBomb> activeBombs = new List<TBBomb>();
    public TBBomb GetBomb()
    {
        if(bombPool.Count > 0)
        {
            return bombPool[0];
        }

        return _CreateBomb();
    }

    [Header("-- BreakBlock --")]
    public GameObject breakBlockPrefab;
    /// <summary>
    /// Pooled break effects; every destroyed cell calls GetBreakBlock().Show, and ResetGame tops
    /// the pool up to 20.
    /// </summary>
    public List<TBBreakBlock> breakBlockPool = new List<TBBreakBlock>();
    public List<TBBreakBlock> activebreakBlocks = new List<TBBreakBlock>();
    public TBBreakBlock GetBreakBlock()
    {
        if (breakBlockPool.Count > 0)
        {
            return breakBlockPool[0];
        }

        return _CreateBreakBlock();
    }

    [Header("--- AD ---")]
    public Button adButton;
    public Text adButtonTitleText;
    public Text adDelayText;
    private Coroutine _updateADTimeRoutine = null;

    [Header("-- Score --")]
    private Coroutine updateScoreRoutine = null;


    [Space]
    public LayerMask blockLayer;


    /// <summary>
    /// Normal mode refills the tray only when all slots are empty; every other mode refills on any
    /// use.
    /// </summary>
    public TBUpcomingBlockFillMode upcomingBlockFillMode
    {
        get
        {
            switch(GamePlayMode)
            {
                case TBGameMode.normal:
                    return TBUpcomingBlockFillMode.AddNewOnAllEmpty;
                default:
                    return TBUpcomingBlockFillMode.AddNewOnAnyUse;
            }
        }
    }

    /// <summary>
    /// Looks at the old status before overwriting it: leaving GameOver for any other status calls
    /// blockTray.IdleDog, undoing the AngryDog shown at game over. The item buttons are refreshed
    /// even when the status does not change.
    /// </summary>
    public void SetGameStatus(TBGameStatus status)
    {
        if (gameStatus != status)
        {
            switch (gameStatus)
            {
                case TBGameStatus.GameOver:
                    blockTray.IdleDog();
                    break;
            }
        }

        gameStatus = status;


        RefreshItemButton();
    }

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    /// <summary>
    /// The countdown sound is a loop, so it is stopped here when the round is destroyed;
    /// OnApplicationQuit runs before objects are destroyed on quit, so the stop call is skipped
    /// while the application is quitting.
    /// </summary>
    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }


        if (!applicationIsQuitting)
        {
         
            SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.countdown.ToString());
        }
    }

    public void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }

    // Use this for initialization
    void Start()
    {
        if (TBVariable.IsRemoveAD == false)
        {
            Singleton<ADManager>.Instance.ShowBanner();
        }

        blockManager.InitializeBlocks();

        ResetGame();
    }

    /// <summary>
    /// Item chosen by SelectTBItem; set back to null on cancel, after use and by SpawnRandomBlock.
    /// </summary>
    private TBItemButton mSelectItem = null;

    /// <summary>
    /// True picks up the tray's current group through PutUpBlockGroup and enters SelectBlockGroup
    /// only when both the group and its RectTransform were found. False puts the group back, clears
    /// both references and returns to Idle only if the status was still SelectBlockGroup, so a
    /// status set meanwhile is kept.
    /// </summary>
    private void _SelectBlockGroup(bool isSelected)
    {
        if (isSelected)
        {
            SelectTBBlockGroup = blockTray.PutUpBlockGroup();
            if (SelectTBBlockGroup != null)
            {
                SelectedObject = SelectTBBlockGroup.GetComponent<RectTransform>();
            }

            if (SelectedObject != null && SelectTBBlockGroup != null)
            {
                SetGameStatus(TBGameStatus.SelectBlockGroup);
            }
        }
        else
        {
            if (SelectTBBlockGroup != null)
            {
                blockTray.PutDownBlockGroup();
            }

            SelectedObject = null;
            SelectTBBlockGroup = null;
            if (gameStatus == TBGameStatus.SelectBlockGroup)
            {
                SetGameStatus(TBGameStatus.Idle);
            }
        }
    }

    /// <summary>
    /// Brings every piece of round state back in line with TBGameDataManager, then sets up the
    /// mode's counters and UI and ends with StartDelay, which is what finally reopens input.
    /// </summary>
    public void ResetGame()
    {
        // 타이머 정지
        StopTimer();

        // The bombs are copied to an array first because Hide may remove them from activeBombs
        // while the loop is running. A resumed round keeps the bombs its saved board brought back.
        TBBomb[] bombs = TBGameDataManager.instance.PlayFromLastStatus ? new TBBomb[0] : activeBombs.ToArray();
        foreach (TBBomb o in bombs)
        {
            o.Hide();
        }


        // 새게임 이어서 하기 확인
        if (TBGameDataManager.instance.GameDoc != null && TBGameDataManager.instance.PlayFromLastStatus)
        {
            Score = TBGameDataManager.instance.currentScore;
            Combo = TBGameDataManager.instance.currentCombo;
            TotalMove = TBGameDataManager.instance.totalMove;


            PlayerPrefs.SetString("GameData", string.Empty);
        }
        else
        {
            // New round: the same three counters are copied, GameDoc's text is kept as
            // currentMoveData and stage info is reset, which requires GameDoc to be non-null here.
            Score = TBGameDataManager.instance.currentScore;
            Combo = TBGameDataManager.instance.currentCombo;
            TotalMove = TBGameDataManager.instance.totalMove;

            TBGameDataManager.instance.currentMoveData = TBGameDataManager.instance.GameDoc.ToString();
            TBGameDataManager.instance.ResetStageInfo(); //계수 초기화
        }

        // Cleared so that a later ResetGame in the same session, such as a replay, starts a new
        // round instead of resuming.
        TBGameDataManager.instance.PlayFromLastStatus = false;

        // Stage mode reloads goal counts and moves; normal mode restarts the countdown at
        // TotalTimerValue and shows the timer; bomb mode does neither.
        switch (GamePlayMode)
        {
            case TBGameMode.stage:
                for (int i = 0; i < remainBlockCount.Length; ++i)
                {
                    remainBlockCount[i] = TBGameDataManager.instance.GetRemainBlockCount(i);
                }

                TBGamePlay.instance.remainMoveCount = TBGameDataManager.instance.remainMoveCount;
                break;
            case TBGameMode.normal:
                RestartTimer(TotalTimerValue);
                Timer.gameObject.SetActive(true);
                break;
        }



        blockTray.startGame();

        bestScoreLabel.SetText(TBVariable.GetHighScore(GamePlayMode));
        scoreLabel.SetText(Score);
        goldLabel.SetText(TBVariable.hasGold);

        ResetHintBlock();
        ResetSelectBlock();
        HideBombEffect();
        HideHammerEffect();


        RefreshADButton();

        // Stage rounds hide both score labels; all other modes hide the stage panel and show them.
        if (GamePlayMode == TBGameMode.stage)
        {
            scoreLabel.gameObject.SetActive(false);
            bestScoreLabel.gameObject.SetActive(false);
        }
        else
        {
            stagePanel.Hide();

            scoreLabel.gameObject.SetActive(true);
            bestScoreLabel.gameObject.SetActive(true);
        }


        // Tops the break-effect pool up before any line can be cleared in this round.
        _InitBreakBlockPool();
        RefreshItemButton();


        // Runs last, so every counter and label is ready before the status reaches Idle.
        StartDelay();
    }

    public void RefreshItemButton()
    {
        for (int i = 0; i < itemButtons.Length; ++i)
        {
            itemButtons[i].RefreshUI();
        }
    }

    private void _InitBombPool()
    {
        int maxPool = 10;
        int count = maxPool - bombPool.Count;
        for (int i = 0; i < count; ++i)
        {
            _CreateBomb();
        }
    }

    /// <summary>
    /// Creates only the shortfall up to 20; for example 14 pooled makes 6 more, and 20 or more
    /// makes none.
    /// </summary>
    private void _InitBreakBlockPool()
    {
        int maxPool = 20;
        int count = maxPool - breakBlockPool.Count;
        for (int i = 0; i < count; ++i)
        {
            _CreateBreakBlock();
        }
    }

    /// <summary>
    /// The copy joins the prefab's own parent so it lives in the same UI container, is parked far
    /// off screen at y 9999 until shown, and has its scale reset to one after reparenting.
    /// </summary>
    private TBBomb _CreateBomb()
    {
        TBBomb obj = Instantiate(bombPrefab).GetComponent<TBBomb>();
        obj.transform.SetParent(bombPrefab.transform.parent);
        obj.transform.localPosition = new Vector3(0, 9999, 0);
        obj.transform.localScale = Vector3.one;

        bombPool.Add(obj);

        return obj;
    }

    private TBBreakBlock _CreateBreakBlock()
    {
        TBBreakBlock obj = Instantiate(breakBlockPrefab).GetComponent<TBBreakBlock>();
        obj.transform.SetParent(breakBlockPrefab.transform.parent);
        obj.transform.localPosition = new Vector3(0, 9999, 0);
        obj.transform.localScale = Vector3.one;

        breakBlockPool.Add(obj);

        return obj;
    }


    /// <summary>
    /// StartDelay blocks picking up groups, freezes the countdown and stops Update from moving the
    /// drop block until the coroutine sets Idle.
    /// </summary>
    public void StartDelay()
    {
        SetGameStatus(TBGameStatus.StartDelay);
        StartCoroutine(_StartDelay());
    }

    /// <summary>
    /// Waits 0.3 s, shows the mode's intro for about 1.1 s, waits another 0.3 s, then opens input.
    /// In normal mode the tutorial shown when playCount_Normal is at most one stays open, while the
    /// help popup shown on later plays is closed. In stage mode the tutorial shows on early plays
    /// and the review popup only on stages 5, 15 and 30; neither is closed here.
    /// </summary>
    IEnumerator _StartDelay()
    {
        yield return new WaitForSeconds(0.3f);


        switch (GamePlayMode)
        {
            case TBGameMode.normal:
                //서바이벌
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.survival_start.ToString());

                if (TBVariable.playCount_Normal <= 1)
                {
                    TBGameController.instance.SpawnUIScreen(TBWindowType.TutorialPopup_3, true);
                    yield return new WaitForSeconds(1.1f);
                }
                else
                {
                    TBGameController.instance.SpawnUIScreen(TBWindowType.SuvivorHelp, true);
                    yield return new WaitForSeconds(1.1f);
                    TBGameController.instance.CloseAllPopup();
                }
                break;

            case TBGameMode.stage:
                stagePanel.Show();

                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.survival_start.ToString());

                if(TBVariable.playCount_Stage <= 1)
                {
                    TBGameController.instance.SpawnUIScreen(TBWindowType.TutorialPopup_2, true);
                }
                else if(StageTable.currentStageID == 5 || StageTable.currentStageID == 15 || StageTable.currentStageID == 30)
                {
                    TBGameController.instance.ShowReviewPopup();
                }
                
                yield return new WaitForSeconds(1.1f);
                break;

            case TBGameMode.bomb:
                TBGameController.instance.SpawnUIScreen(TBWindowType.BombHelp, true);
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.survival_start.ToString());

                yield return new WaitForSeconds(1.1f);
                TBGameController.instance.CloseAllPopup();
                break;
        }

        
        yield return new WaitForSeconds(0.3f);

        // Idle must be set before the space check: if the restored or new board has no room for
        // the tray's drop block, the round ends at once with NoSpace.
        SetGameStatus(TBGameStatus.Idle);
        CheckForRestObjectPlacing();
        TBGameDataManager.instance.SaveData();
    }


    public void TogglePauseGame(bool paused)
    {
        isGamePaused = paused;
    }

    /// <summary>
    /// Has effect only in normal mode, so the time bonuses requested by CheckForRowColumn do
    /// nothing in stage and bomb rounds. Adds the change, clamps the result to 0..TotalTimerValue,
    /// redraws the bar, shows a green or red popup for a non-zero change and restarts the
    /// countdown. For example 118 s plus 5 s clamps to 120 s, progress 1.
    /// </summary>
    public void SetTimer(int timerToIncrease = 0)
    {
        if (GamePlayMode == TBGameMode.normal)
        {
            //# How to show Bonus time popup
            EGTween.Stop(increaseTimeText);

            TimerValue += timerToIncrease;
            TimerValue= Mathf.Clamp(TimerValue, 0, TotalTimerValue);

            float progress = TimerValue / TotalTimerValue;
            BarProgress(progress);


            if (timerToIncrease > 0)
            {
                increaseTimeText.GetComponent<Text>().text = string.Format("<color=#00ff1c>+{0} sec</color>", timerToIncrease);
                increaseTimeText.SetActive(true);
                // Maps progress onto x = 410·p − 205, kept within ±145: progress 0.5 gives 0,
                // while progress 0.1 gives −164, which clamps to −145, keeping the popup over the
                // bar.
                increaseTimeText.transform.localPosition = new Vector3(Mathf.Clamp(410f * (progress > 1 ? progress - 1 : progress) - 205f, -145f, 145f), 6f);
                increaseTimeText.MoveTo(EGTween.Hash(
                    "y", 18,
                    "easeType", EGTween.EaseType.easeInBack,
                    "time", 0.4f,
                    "islocal", true,
                    "ignoretimescale", true
                ));

                // The popup is hidden one second later by name through Invoke.
                Invoke("HideIncreaseTimeText", 1f);
            }
            else if (timerToIncrease < 0)
            {
                increaseTimeText.GetComponent<Text>().text = string.Format("<color=#ff001c>{0} sec</color>", timerToIncrease);
                increaseTimeText.SetActive(true);
                increaseTimeText.transform.localPosition = new Vector3(Mathf.Clamp(410f * (progress > 1 ? progress - 1 : progress) - 205f, -145f, 145f), 6f);
                increaseTimeText.MoveTo(EGTween.Hash(
                    "y", 18,
                    "easeType", EGTween.EaseType.easeInBack,
                    "time", 0.4f,
                    "islocal", true,
                    "ignoretimescale", true
                ));
                Invoke("HideIncreaseTimeText", 1f);
            }

            // Restarting also resets the coroutine's local warning flag, which it works out again
            // on its next frame.
            if (_timerCoroutine != null)   //If we already have a coroutine running, lets stop it!
                StopCoroutine(_timerCoroutine);

            _timerCoroutine = StartCoroutine(_UpdateTimer());  //restart the coroutine!

        }
    }

    /// <summary>
    /// Stops the looping countdown sound together with the countdown itself; ResetGame and the
    /// NoSpace game over in normal mode use it.
    /// </summary>
    public void StopTimer()
    {
        SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.countdown.ToString());

        if (_timerCoroutine != null)   //If we already have a coroutine running, lets stop it!
            StopCoroutine(_timerCoroutine);

        _timerCoroutine = null;
    }

    public void HideIncreaseTimeText()
    {
        EGTween.Stop(increaseTimeText);
        increaseTimeText.SetActive(false);
    }

    /// <summary>
    /// Sets an absolute time and then calls SetTimer with a zero change, which restarts the
    /// countdown without a popup.
    /// </summary>
    public void RestartTimer(float _timerValue)
    {
        TimerValue = _timerValue;
        SetTimer();
    }



    /// <summary>
    /// Counts down once per frame while time is left, skipping frames while paused or in
    /// StartDelay. At 10 s or less it starts the looping countdown sound once; if a bonus lifts the
    /// time above 10 s again, for example 9.9 s plus 3 s giving 12.9 s, the sound stops. Reaching
    /// zero stops the sound, draws the empty bar and ends the round with TimeOver.
    /// </summary>
    private IEnumerator _UpdateTimer()
    {
        bool isWarnning = false;
        while (TimerValue > 0)
        {
            if (!isGamePaused && gameStatus != TBGameStatus.StartDelay)
            {
                // time update
                float progress = TimerValue / TotalTimerValue;
                BarProgress(progress);

                // timer
                TimerValue -= Time.deltaTime;

                if (TimerValue <= 10)
                {
                    if (!isWarnning)
                    {
                        if(!SoundManager.instance.isActiveSound(SoundManager.SoundType.SFX, SoundManager.SFXName.countdown.ToString()))
                        {
                            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.countdown.ToString(), true);
                        }

                        isWarnning = true;
                    }
                }
                else
                {
                    if (isWarnning)
                    {
                        SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.countdown.ToString());

                        isWarnning = false;
                    }
                }
            }

            yield return null;
        }

        if (isWarnning)
        {
            SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.countdown.ToString());
        }



        // BarProgress(0) leaves a 4% sliver rather than a fully empty bar.
        BarProgress(0f);
        // Cleared before LoadGameOver so a later StopTimer or SetTimer finds no finished coroutine
        // to stop.
        _timerCoroutine = null;

        StartCoroutine(LoadGameOver(TBGameOverType.TimeOver));
    }


    /// <summary>
    /// Maps progress to a fill of 0.04 + 0.96·p, so the bar never looks fully empty; 0.5 gives
    /// 0.52, and anything above 1 gives a full bar. Only BarImage[0] is written, so the array needs
    /// at least one entry.
    /// </summary>
    private void BarProgress(float progress)
    {
        if (progress > 1f)
        {
            BarImage[0].fillAmount = 1f;
        }
        else
        {
            BarImage[0].fillAmount = 0.04f + (progress * 0.96f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!isGamePaused && gameStatus != TBGameStatus.StartDelay && gameStatus != TBGameStatus.GameOver)
        {
            blockTray.UpdateDropBlock(Time.deltaTime);
        }
    }


    // 일시정지
    public void OnPauseButtonPressed()
    {
        // Both buttons close every open popup first, so the new window is the only one shown.
        if (TBInputManager.instance.canInput(0.1f))
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());	//010_cat_survival_pause_selectcat_5
            TBGameController.instance.CloseAllPopup();
            TBGameController.instance.SpawnUIScreen(TBWindowType.PausePopup, true);
        }
    }

    // + 상점버튼
    public void OnPluseButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f))
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());	//010_cat_survival_pause_selectcat_5
            TBGameController.instance.CloseAllPopup();
            TBGameController.instance.SpawnUIScreen(TBWindowType.StorePopup, true);
        }
    }

    /// <summary>
    /// True from adShowTime until ten minutes later, both ends included; for example an ad at
    /// 12:00:00 keeps this true up to 12:10:00.
    /// </summary>
    public bool CheckADShowDelay()
    {
        return TBVariable.adShowTime.AddMinutes(10) >= Timef.time;
    }

    public void RefreshADButton()
    {
    }

    /// <summary>
    /// Writes the time left in mm:ss once a second while the ten-minute delay lasts, for example 7
    /// min 5 s as "07:05", then clears its handle and refreshes the button.
    /// </summary>
    private IEnumerator _UpdateADDelayTime()
    {
        while (CheckADShowDelay())
        {
            System.TimeSpan tempTime = TBVariable.adShowTime.AddMinutes(10) - Timef.time;
            adDelayText.text = string.Format("{0:00}:{1:00}", tempTime.Minutes, tempTime.Seconds);

            yield return new WaitForSeconds(1);
        }

        _updateADTimeRoutine = null;
        RefreshADButton();
    }

    // Input Event
    public void OnPointerDown(PointerEventData eventData)
    {
        if (gameStatus == TBGameStatus.Idle)
        {
            if (eventData.pointerCurrentRaycast.gameObject != null)
            {
                GameObject touchedObject = eventData.pointerCurrentRaycast.gameObject;
                if (touchedObject.tag == "BlockContainer")
                {
                    if (touchedObject.transform.childCount > 0)
                    {
                        // The Transform converts through UnityEngine.Object's implicit bool to
                        // true for a live object, so this calls the pick-up branch, which takes
                        // the tray's current group rather than the touched child itself.
                        _SelectBlockGroup(touchedObject.transform);                     // Select the drop object

                        if (SelectedObject != null)
                        {
                            Vector3 position = Camera.main.ScreenToWorldPoint(eventData.position); // move to pointer position
                            position.z = SelectedObject.position.z;
                            SelectedObject.position = position;

                            SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.block_start.ToString()); //020_cat_survival_5
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the same move and hint step as OnDrag for the first drag event, except that a miss here
    /// does not clear LastCheckedBlock.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData) // When started draging
    {
        if (SelectedObject != null && SelectTBBlockGroup != null)
        {
            // Move to touch position if we have selected item
            if (gameStatus == TBGameStatus.SelectBlockGroup)
            {
                Vector3 position = Camera.main.ScreenToWorldPoint(eventData.position); // move to pointer position
                position.z = SelectedObject.position.z;
                SelectedObject.position = position;

                // A zero direction makes this a point test: it returns the collider under the
                // group's ColliderObject, so the hint and the drop follow that anchor point rather
                // than the finger.
                RaycastHit2D hitInfo = Physics2D.Raycast(SelectTBBlockGroup.ObjectDetails.ColliderObject.position, Vector2.zero, blockLayer);
                if (hitInfo.collider != null)
                {
                    if (hitInfo.collider.tag == "Block")
                    {
                        TBBlock blockToCheck = hitInfo.collider.transform.GetComponent<TBBlock>();
                        // The hint is redrawn only when the anchor enters another cell, and the
                        // sound plays only if every shape cell there was free.
                        if (LastCheckedBlock != blockToCheck)
                        {
                            LastCheckedBlock = blockToCheck;

                            if (CheckForHintBlocks(LastCheckedBlock))
                            {
                                SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.block_start.ToString()); //020_cat_survival_5
                            }
                        }
                    }
                    else
                    {
                        ResetHintBlock();
                    }
                }
                else
                {
                    ResetHintBlock();
                }
            }
        }
    }

    /// <summary>
    /// Runs on every drag event: moves the group to the finger and redraws the hint for the cell
    /// under its anchor. A miss clears both the hint and LastCheckedBlock, so moving back onto the
    /// same cell draws the hint again.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (SelectedObject != null && SelectTBBlockGroup != null)
        {
            if (gameStatus == TBGameStatus.SelectBlockGroup)
            {
                Vector3 position = Camera.main.ScreenToWorldPoint(eventData.position); // move to pointer position
                position.z = SelectedObject.position.z;
                SelectedObject.position = position;

                RaycastHit2D hitInfo = Physics2D.Raycast(SelectTBBlockGroup.ObjectDetails.ColliderObject.position, Vector2.zero, blockLayer);

                if (hitInfo.collider != null)
                {
                    if (hitInfo.collider.tag == "Block")
                    {

                        TBBlock blockToCheck = hitInfo.collider.transform.GetComponent<TBBlock>();


                        if (LastCheckedBlock != blockToCheck)
                        {
                            LastCheckedBlock = blockToCheck;

                            if (CheckForHintBlocks(LastCheckedBlock))
                            {
                                SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.block_start.ToString()); //020_cat_survival_5
                            }
                        }

                    }
                    else
                    {
                        ResetHintBlock();
                        LastCheckedBlock = null;
                    }
                }
                else
                {
                    ResetHintBlock();
                    LastCheckedBlock = null;
                }
            }
        }
    }

    /// <summary>
    /// Clears the hint first so no Hint status is left on the board before the cells are filled. If
    /// the anchor is over a cell where every shape cell is empty, placement starts and the group
    /// stays selected for PlaceObject; otherwise the group goes back to the tray with the fail
    /// sound.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        ResetHintBlock();
        LastCheckedBlock = null;

        if (SelectedObject != null && SelectTBBlockGroup != null)
        {
            if (gameStatus == TBGameStatus.SelectBlockGroup)
            {
                RaycastHit2D hitInfo = Physics2D.Raycast(SelectTBBlockGroup.ObjectDetails.ColliderObject.position, Vector2.zero, blockLayer);

                if (hitInfo.collider != null)
                {
                    if (hitInfo.collider.tag == "Block")
                    {
                        TBBlock blockToCheck = hitInfo.collider.transform.GetComponent<TBBlock>();

                        bool canPutBlock = CheckForEmptyBlocks(SelectTBBlockGroup, blockToCheck);
                        if (canPutBlock)
                        {
                            // The coroutine is started by name with one argument; PlaceObject
                            // reads SelectTBBlockGroup, which is why the selection is not cleared
                            // here.
                            StartCoroutine("PlaceObject", blockToCheck);
                            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.block_end.ToString()); //020_cat_survival_5

                            return;
                        }

                    }
                }

                _SelectBlockGroup(false);
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_fail.ToString()); //020_cat_survival_5
            }

        }
    }


    /// <summary>
    /// Item taps only count in ItemSelect with an item chosen; a tap on an object tagged Block is
    /// passed to SelectBlockForItem and any other tag is ignored.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (gameStatus == TBGameStatus.ItemSelect && mSelectItem != null)
        {
            GameObject obj = eventData.pointerCurrentRaycast.gameObject;
            if (obj != null)
            {
                switch (obj.tag)
                {
                    case "Block":
                        TBBlock block = obj.GetComponent<TBBlock>();
                        SelectBlockForItem(block);
                        break;

                    default:
                        break;
                }
            }

        }
    }



    /// <summary>
    /// Drives one move from start to end. PlaceObject status keeps OnPointerDown from picking up
    /// another group while this runs. Cells are filled and written to the save model, line clearing
    /// runs to completion, the move is counted, the tray speeds up, and then each mode finishes the
    /// move in its own order.
    /// </summary>
    private IEnumerator PlaceObject(TBBlock BlockToCheck)
    {
        SetGameStatus(TBGameStatus.PlaceObject);

        //# 블록 놓기
        TBBlockColorName colorName = SelectTBBlockGroup.thisBlockColorName;
        if (BlockToCheck != null)
        {
            // Confirms by reference that the target cell belongs to the manager's BlockList before
            // filling.
            TBBlock currentBlock = TBBlockManager.instance.BlockList.Find(o => o == BlockToCheck);
            if (currentBlock != null && currentBlock.blockData != null && currentBlock.isFilled == false)
            {
                List<TBBlockShapeDetails> blockDatas = SelectTBBlockGroup.ObjectDetails.objectBlocksids;

                foreach (var blockData in blockDatas)
                {
                    // Each cell is the anchor plus the shape offset: anchor row 3, column 4 with
                    // offset rowID 1, columnId −1 gives row 4, column 3.
                    TBBlock tbBlock = TBBlockManager.instance.BlockList.Find(o => o.blockData.rowId == currentBlock.blockData.rowId + blockData.rowID && o.blockData.columnId == currentBlock.blockData.columnId + blockData.columnId);
                    if (tbBlock != null && tbBlock.isFilled == false)
                    {
                        tbBlock.SetBlockStatus(colorName, TBBlockStatus.Filled);
                        TBGameDataManager.instance.createBlockElement(tbBlock.blockData.rowId, tbBlock.blockData.columnId, colorName);
                    }
                }
            }
        }

        //# 파괴 체크
        yield return StartCoroutine(CheckForRowColumn(BlockToCheck));
        // Counted only after the clearing animation has finished.
        TotalMove++;

        blockTray.IncreaseDropSpeed();

        //# 터치 종료
        switch (GamePlayMode)
        {
            case TBGameMode.bomb:
                BombCounter();
                _PlaceObjectComplete();

                CheckForRestObjectPlacing();
                break;

            case TBGameMode.stage:
                DecreaseMoveCount();

                _PlaceObjectComplete();

                if (!CheckStageClear() && !CheckStageGameOver())
                    CheckForRestObjectPlacing();
                break;

            default:
                _PlaceObjectComplete();

                CheckForRestObjectPlacing();
                break;
        }

    }

    /// <summary>
    /// Returns to Idle only if the status is still PlaceObject, so a GameOver set during the move
    /// stays. Then it tells the tray a block was placed, saves the board and refreshes the item
    /// buttons.
    /// </summary>
    private void _PlaceObjectComplete()
    {
        blockTray.PutDownBlockGroup();
        SelectedObject = null;
        SelectTBBlockGroup = null;
        if (gameStatus == TBGameStatus.PlaceObject)
        {
            SetGameStatus(TBGameStatus.Idle);
        }

        blockTray.OnPlacingBlock();
        SaveBoardData();
        RefreshItemButton();
    }



    /// <summary>
    /// Does nothing while GameDoc is null. Copies every round counter into TBGameDataManager, makes
    /// the current move data the last one, then saves.
    /// </summary>
    private void SaveBoardData()
    {
        if (TBGameDataManager.instance.GameDoc != null)
        {
            TBGameDataManager.instance.currentScore = Score;
            TBGameDataManager.instance.currentCombo = Combo;
            TBGameDataManager.instance.totalMove = TotalMove;
            TBGameDataManager.instance.remainMoveCount = remainMoveCount;

            for (int i = 0; i < remainBlockCount.Length; ++i)
            {
                TBGameDataManager.instance.SetRemainBlockCount(i, remainBlockCount[i]);
            }

            TBGameDataManager.instance.lastMoveData = TBGameDataManager.instance.currentMoveData;

            TBGameDataManager.instance.SaveData();
        }
    }

    /// <summary>
    /// Finds every full column and every full row, counts destroyed cells by colour, scores the
    /// clear and updates combo and time, then plays the break animation outward from the placed
    /// block before the feedback and score. Cells of full columns go into rowBlocksToDestroy and
    /// cells of full rows into colBlocksToDestroy.
    /// </summary>
    private IEnumerator CheckForRowColumn(TBBlock placeBlock)
    {
        List<TBBlock> rowBlocksToDestroy = new List<TBBlock>();
        List<TBBlock> colBlocksToDestroy = new List<TBBlock>();

        Dictionary<TBBlockColorName, int> DestoryColorCount = new Dictionary<TBBlockColorName, int>();

        int removeLineCount = 0;

        for (int i = 0; i < TBBlockManager.instance.TotalColumns; i++)
        {
            List<TBBlock> columnListToCheck = TBBlockManager.instance.BlockList.FindAll(o => o.blockData.rowId <= TBBlockManager.instance.TotalRows && o.blockData.columnId == i);
            if (columnListToCheck != null && columnListToCheck.Count > 0)
            {
                // A line is full when none of its cells is empty.
                List<TBBlock> availableBlocks = columnListToCheck.FindAll(o => o.isFilled == false);
                if (availableBlocks.Count == 0)
                {
                    removeLineCount++;
                    for (int k = 0; k < columnListToCheck.Count; k++)
                    {
                        // The colour tally counts each cell once, even when a cell belongs to both
                        // a full row and a full column.
                        if (!rowBlocksToDestroy.Contains(columnListToCheck[k]))
                        {
                            if (!DestoryColorCount.ContainsKey(columnListToCheck[k].blockData.colorName))
                                DestoryColorCount.Add(columnListToCheck[k].blockData.colorName, 0);

                            DestoryColorCount[columnListToCheck[k].blockData.colorName]++;

                            rowBlocksToDestroy.Add(columnListToCheck[k]);
                        }
                    }

                    CompletedOnhelp("column");
                }
            }
        }

        for (int i = 0; i < TBBlockManager.instance.TotalRows; i++)
        {
            List<TBBlock> rowListToCheck = TBBlockManager.instance.BlockList.FindAll(o => o.blockData.rowId == i && o.blockData.columnId <= TBBlockManager.instance.TotalColumns);
            if (rowListToCheck != null && rowListToCheck.Count > 0)
            {
                List<TBBlock> availableBlocks = rowListToCheck.FindAll(o => o.isFilled == false);
                if (availableBlocks.Count == 0)
                {
                    removeLineCount++;
                    for (int k = 0; k < rowListToCheck.Count; k++)
                    {
                        // A cell where a full row meets a full column lands in both lists but is
                        // tallied by colour only once, because of the check on rowBlocksToDestroy.
                        if (!colBlocksToDestroy.Contains(rowListToCheck[k]))
                        {
                            if (!rowBlocksToDestroy.Contains(rowListToCheck[k]))
                            {
                                if (!DestoryColorCount.ContainsKey(rowListToCheck[k].blockData.colorName))
                                    DestoryColorCount.Add(rowListToCheck[k].blockData.colorName, 0);

                                DestoryColorCount[rowListToCheck[k].blockData.colorName]++;
                            }

                            colBlocksToDestroy.Add(rowListToCheck[k]);
                        }
                    }

                    CompletedOnhelp("row");
                }
            }
        }

        int addingScore = 0;

        if (removeLineCount > 0)
        {
            // Any clear raises combo by one up to 99; a move that clears nothing sets it back to
            // zero.
            if (Combo < 99)
                Combo++;


            // lineScore = ceil(ceil(BLOCK_SCORE*lines*(1.1 + clamp(0.02*(Combo-2), 0, 0.3))) * (1 +
            // buff/100)). For example, 2 lines at Combo 5 with no buff gives ceil(60*1.16) = 70.
            // The bonus tops out at Combo 17 with 1.4.
            int lineScore = Mathf.CeilToInt(Mathf.CeilToInt(TBVariable.BLOCK_SCORE * removeLineCount * (1.1f + Mathf.Clamp(0.02f * (Combo - 2), 0f, 0.3f))) * (1f + (CatTable.equipCat.buff_score / 100f)));
            // The line score is paid per cell in both lists, so a crossing cell pays twice. With
            // lineScore 70 and one full row plus one full column of 8 cells each, addingScore is
            // 70 × 16 = 1120.
            addingScore += lineScore * rowBlocksToDestroy.Count;
            addingScore += lineScore * colBlocksToDestroy.Count;


            // Per-cell score popups show in every mode except stage.
            if (GamePlayMode != TBGameMode.stage)
            {
                for (int p = 0; p < rowBlocksToDestroy.Count; p++)
                {
                    rowBlocksToDestroy[p].SetScore(lineScore);
                }

                for (int p = 0; p < colBlocksToDestroy.Count; p++)
                {
                    colBlocksToDestroy[p].SetScore(lineScore);
                }
            }

            // Time bonus by lines cleared: 1 → 1 s, 2 → 2 s, 3 → 3 s, 4 → 5 s, 5 → 7 s, 6 or more
            // → 9 s; SetTimer applies it only in normal mode.
            if (removeLineCount >= 6)
            {
                SetTimer(9);
            }
            else if (removeLineCount >= 5)
            {
                SetTimer(7);
            }
            else if (removeLineCount >= 4)
            {
                SetTimer(5);
            }
            else if (removeLineCount >= 3)
            {
                SetTimer(3);
            }
            else if (removeLineCount >= 2)
            {
                SetTimer(2);
            }
            else if (removeLineCount >= 1)
            {
                SetTimer(1);
            }
        }
        else
        {
            Combo = 0;
        }

        if (GamePlayMode == TBGameMode.stage)
            DecreaseStageGoal(DestoryColorCount);

        // Waits for the break animation to be started on every cell before any sound, text or
        // score change.
        yield return StartCoroutine(DestoryBlock(rowBlocksToDestroy, colBlocksToDestroy, placeBlock, true));

        if (removeLineCount > 0)
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.block_bomb.ToString()); //020_cat_survival_5

            // Four or more lines play "perfect", two or three play "ohyeah", and a single line
            // gets no text; the combo banner shows from combo 2 upward.
            if (removeLineCount >= 4)
            {
                textEffect.AnimationState.SetAnimation(0, "perfect", false);
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.voice_perfect.ToString());
            }
            else if (removeLineCount >= 2)
            {
                textEffect.AnimationState.SetAnimation(0, "ohyeah", false);
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.voice_ohyes.ToString());
            }

            if (Combo > 1)
            {
                comboMessage.ShowMessage(Combo);
            }

            // Score is added last, after the animation and feedback.
            IncreaseScore(addingScore);
        }
    }

    /// <summary>
    /// 특정블럭을 기준으로 리스트 안의 블럭 파괴
    /// </summary>
    /// <param name="rowBlocksToDestroy">가로줄 List Nil 가능</param>
    /// <param name="colBlocksToDestroy">세로줄 List Nil 가능</param>
    /// <param name="destoryCenter">기준</param>
    /// <param name="delay">딜레이 여부</param>
    /// <returns></returns>
    public IEnumerator DestoryBlock(List<TBBlock> rowBlocksToDestroy, List<TBBlock> colBlocksToDestroy, TBBlock destoryCenter = null, bool delay = true)
    {
        // With delay, rings spread from the centre cell: on step d the cells in rowBlocksToDestroy
        // whose row is centre ± d and the cells in colBlocksToDestroy whose column is centre ± d
        // break. Each step adds 0.1 s to the break effect's start delay, so step 3 starts at 0.3
        // s; on every tenth step the coroutine waits 0.1 s instead of adding delay. A null centre
        // spreads from row 0, column 0.
        int rowId = 0;
        int columnId = 0;

        if (delay)
        {
            if (destoryCenter != null)
            { 
                rowId = destoryCenter.blockData.rowId;
                columnId = destoryCenter.blockData.columnId;
            }

            int destoryLoopCount = 0;

            bool destoryComplete_Row = false;
            bool destoryComplete_Column = false;

            float breakDelayTime = 0f;
            while (!destoryComplete_Row || !destoryComplete_Column)
            {
                List<TBBlock> destoryList = new List<TBBlock>();

                if (rowBlocksToDestroy != null)
                {
                    destoryList.AddRange(rowBlocksToDestroy.FindAll(o => o.blockData.rowId == rowId + destoryLoopCount || o.blockData.rowId == rowId - destoryLoopCount));
                }

                if (colBlocksToDestroy != null)
                {
                    destoryList.AddRange(colBlocksToDestroy.FindAll(o => o.blockData.columnId == columnId + destoryLoopCount || o.blockData.columnId == columnId - destoryLoopCount));
                }

                for (int i = 0; i < destoryList.Count; ++i)
                {
                    // Cells that are no longer filled are skipped. For each filled cell the save
                    // model gets an empty entry, in bomb mode any bomb node there is removed, then
                    // the break effect is shown and the cell is cleared.
                    if (destoryList[i].isFilled)
                    {
                        TBGameDataManager.instance.createBlockElement(destoryList[i].blockData.rowId, destoryList[i].blockData.columnId, TBBlockColorName.NONE);
                        if (GamePlayMode == TBGameMode.bomb && destoryList[i].bombObj != null)
                        {
                            TBGameDataManager.instance.removeBombNode(destoryList[i].blockData.rowId, destoryList[i].blockData.columnId);
                        }

                        GetBreakBlock().Show(destoryList[i], breakDelayTime);
                        destoryList[i].SetBlockStatus(TBBlockStatus.None);
                    }
                }

                destoryLoopCount++;
                

                // The loop ends only when the ring has passed both edges in both directions; with
                // centre row 2 and 8 rows, rows finish at step 6, when 2 − 6 < 0 and 2 + 6 ≥ 8.
                destoryComplete_Row = rowId - destoryLoopCount < 0 && rowId + destoryLoopCount >= TBBlockManager.instance.TotalRows;
                destoryComplete_Column = columnId - destoryLoopCount < 0 && columnId + destoryLoopCount >= TBBlockManager.instance.TotalColumns;

                if (destoryLoopCount % 10 == 0)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                else
                {
                    breakDelayTime += 0.1f;
                }
            }
        }
        else
        {
            // Without delay, every filled cell in both lists breaks at once in this frame.
            List<TBBlock> destoryList = new List<TBBlock>();

            if (rowBlocksToDestroy != null)
            {
                destoryList.AddRange(rowBlocksToDestroy);
            }

            if (colBlocksToDestroy != null)
            {
                destoryList.AddRange(colBlocksToDestroy);
            }

            for (int i = 0; i < destoryList.Count; ++i)
            {
                if (destoryList[i].isFilled)
                {
                    TBGameDataManager.instance.createBlockElement(destoryList[i].blockData.rowId, destoryList[i].blockData.columnId, TBBlockColorName.NONE);
                    if (GamePlayMode == TBGameMode.bomb && destoryList[i].bombObj != null)
                    {
                        TBGameDataManager.instance.removeBombNode(destoryList[i].blockData.rowId, destoryList[i].blockData.columnId);
                    }

                    GetBreakBlock().Show(destoryList[i]);
                    destoryList[i].SetBlockStatus(TBBlockStatus.None);
                }
            }
        }
    }

    /// <summary>
    /// 파괴하는 범위 필터링 (rowArea, colArea)
    /// </summary>
    /// <param name="destoryCenter"></param>
    /// <param name="rowArea"></param>
    /// <param name="colArea"></param>
    /// <returns></returns>
    public IEnumerator DestoryBlock(TBBlock destoryCenter, int rowArea = 2, int colArea = 2)
    {
        int rowId = 0;
        int columnId = 0;

        if (destoryCenter != null)
        {
            rowId = destoryCenter.blockData.rowId;
            columnId = destoryCenter.blockData.columnId;
        }


        List<TBBlock> destoryList = TBBlockManager.instance.BlockList.FindAll(o => o.blockData.rowId <= rowId + rowArea && o.blockData.rowId >= rowId - rowArea && o.blockData.columnId <= columnId + colArea && o.blockData.columnId >= columnId - colArea);
        
        for (int i = 0; i < destoryList.Count; ++i)
        {
            if (destoryList[i].isFilled)
            {
                TBGameDataManager.instance.createBlockElement(destoryList[i].blockData.rowId, destoryList[i].blockData.columnId, TBBlockColorName.NONE);
                if (GamePlayMode == TBGameMode.bomb && destoryList[i].bombObj != null)
                {
                    TBGameDataManager.instance.removeBombNode(destoryList[i].blockData.rowId, destoryList[i].blockData.columnId);
                }

                GetBreakBlock().Show(destoryList[i]);
                destoryList[i].SetBlockStatus(TBBlockStatus.None);
            }
        }

        yield return null;
    }

    /// <summary>
    /// 리스트 배열을 파괴
    /// </summary>
    /// <param name="destoryList"></param>
    /// <returns></returns>
    public IEnumerator DestoryBlock(List<TBBlock> destoryList)
    {
        if (destoryList != null)
        {
            for (int i = 0; i < destoryList.Count; ++i)
            {
                if (destoryList[i].isFilled)
                {
                    TBGameDataManager.instance.createBlockElement(destoryList[i].blockData.rowId, destoryList[i].blockData.columnId, TBBlockColorName.NONE);
                    if (GamePlayMode == TBGameMode.bomb && destoryList[i].bombObj != null)
                    {
                        TBGameDataManager.instance.removeBombNode(destoryList[i].blockData.rowId, destoryList[i].blockData.columnId);
                    }
                    GetBreakBlock().Show(destoryList[i]);
                    destoryList[i].SetBlockStatus(TBBlockStatus.None);
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// For each destroyed colour, takes its count from every goal entry of that colour, never going
    /// below zero: a goal of 5 red with 7 red destroyed becomes 0.
    /// </summary>
    private void DecreaseStageGoal(Dictionary<TBBlockColorName, int> decreaseInfo)
    {
        foreach (var data in decreaseInfo)
        {
            for (int i = 0; i < StageTable.currentStage.goalDatas.Count; ++i)
            {
                if(StageTable.currentStage.goalDatas[i].color == data.Key)
                {
                    remainBlockCount[i] = Mathf.Max(remainBlockCount[i] - data.Value, 0);
                }
            }
        }

        // UI 갱신
        stagePanel.Refresh();
    }

    public void DecreaseMoveCount()
    {
        if (remainMoveCount > 0)
        {
            remainMoveCount--;
        }

        // UI 갱신
        stagePanel.Refresh();
    }

    /// <summary>
    /// Returns true and starts the StageClear ending only in stage mode when all three goal counts
    /// are zero.
    /// </summary>
    public bool CheckStageClear()
    {
        if(GamePlayMode != TBGameMode.stage)
        {
            return false;
        }


        for (int i = 0; i < 3; ++i)
        {
            if (remainBlockCount[i] > 0)
            {
                return false;
            }
        }

        StartCoroutine(LoadGameOver(TBGameOverType.StageClear));

        return true;
    }

    /// <summary>
    /// Returns true and starts the LockOfMoveCount ending only in stage mode when no moves are
    /// left.
    /// </summary>
    public bool CheckStageGameOver()
    {
        if (GamePlayMode != TBGameMode.stage)
        {
            return false;
        }

        if(remainMoveCount > 0)
        {
            return false;
        }

        StartCoroutine(LoadGameOver(TBGameOverType.LockOfMoveCount));

        return true;
    }



    /// <summary>
    /// Ticks every active bomb down by one move, checks whether one reached zero and then calls
    /// PlaceBomb unless the round just ended.
    /// </summary>
    private void BombCounter()
    {
        if(activeBombs.Count > 0)
        {
            foreach (var o in activeBombs)
            {
                o.DecreaseCounter();
            }
        }
        CheckBombCounter();

        if (gameStatus != TBGameStatus.GameOver)
        {
            PlaceBomb();
        }
    }

    /// <summary>
    /// Any bomb at zero ends the round with Bomb. Otherwise a bomb with a counter of 1 to 3 starts
    /// the looping countdown sound if it is not already playing, and with no such bomb the sound
    /// stops. Counters 5 and 2 give the sound; 5 and 0 end the round.
    /// </summary>
    public void CheckBombCounter()
    {
        bool exp = false;
        bool sound = false;

        if (activeBombs.Count > 0)
        {
            TBBomb[] bombs = activeBombs.ToArray();
            foreach (var o in bombs)
            {
                if (o.Counter == 0)
                {
                    exp = true;
                    break;
                }
                else if (o.Counter < 4)
                {
                    sound = true;
                }
            }
        }

        if (!exp)
        {
            if (sound)
            {
                if (!SoundManager.instance.isActiveSound(SoundManager.SoundType.SFX, SoundManager.SFXName.countdown.ToString()))
                {
                    SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.countdown.ToString(), true);
                }
                return;
            }
            else
            {
                SoundManager.instance.StopSound(SoundManager.SoundType.SFX, SoundManager.SFXName.countdown.ToString());

                return;
            }
        }
        

        // 게임오버
        StartCoroutine(LoadGameOver(TBGameOverType.Bomb));
    }

    /// <summary>
    /// Collects the cell under each active bomb once and breaks them all at once.
    /// </summary>
    public IEnumerator DestoryBombBlock()
    {
        List<TBBlock> destoryList = new List<TBBlock>();

        if (activeBombs.Count > 0)
        {
            foreach (var o in activeBombs)
            {
                if (o != null && o.parentBlock != null)
                    if (!destoryList.Contains(o.parentBlock))
                        destoryList.Add(o.parentBlock);
            }
        }

        yield return StartCoroutine(DestoryBlock(destoryList));
    }

    private void PlaceBomb()
    {
        bool autoBomb = false;
        int bombCount = 1;

        if (autoBomb)
        {
            for (int i = 0; i < bombCount; ++i)
            {
                List<TBBlock> filledBlockList = TBBlockManager.instance.BlockList.FindAll(o => o.isFilled == true && o.bombObj == null);
                if (filledBlockList.Count > 0)
                {
                    TBBlock block = filledBlockList[UnityEngine.Random.Range(0, filledBlockList.Count)];
                    TBBomb bomb = GetBomb();
                    int counter = 9;
                    bomb.Show(block, counter);

                    TBGameDataManager.instance.createBombElement(block.blockData.rowId, block.blockData.columnId, counter);
                }
            }
        }
    }


    /// <summary>
    /// The label counts up to the new score over 0.7 s.
    /// </summary>
    public void IncreaseScore(int ScoreToUpdate)
    {
        Score += ScoreToUpdate;
        scoreLabel.SetValue(Score, 0.7f);
    }

    public void UpdateGold()
    {
        goldLabel.SetValue(TBVariable.hasGold, 0.7f);
        RefreshItemButton();
    }

   

    /// <summary>
    /// Checks only the tray's drop block, not a picked-up group. Each empty cell is tried as the
    /// anchor and the search stops at the first fit; if none fits, or the board has no empty cell
    /// at all, the round ends with NoSpace. A null drop block skips the check.
    /// </summary>
    public void CheckForRestObjectPlacing()
    {
        List<bool> NotPlaceableList = new List<bool>();
        if (blockTray.dropBlock != null)
        {
            foreach (var blockCheck in TBBlockManager.instance.BlockList)
            {
                if (blockCheck.isFilled == false)
                {
                    bool canPutBlock = CheckForEmptyBlocks(blockTray.dropBlock, blockCheck);
                    if (canPutBlock == false)
                    {
                        NotPlaceableList.Add(false);
                    }
                    else
                    {
                        NotPlaceableList.Add(true);
                        break;
                    }
                }
            }
            if (NotPlaceableList.FindIndex(o => o == true) == -1)
            {
                StartCoroutine(LoadGameOver(TBGameOverType.NoSpace));
            }
        }
    }




    /// <summary>
    /// GameOver is set before the first yield, and StartCoroutine runs up to that point at once, so
    /// the caller sees the new status right away and any later call does nothing. The reason text
    /// is looked up with the ending type's name as its key.
    /// </summary>
    private IEnumerator LoadGameOver(TBGameOverType gameOverType)
    {
        if (gameStatus != TBGameStatus.GameOver)
        {
            SetGameStatus(TBGameStatus.GameOver);

            string reason = I2.Loc.ScriptLocalization.Get(gameOverType.ToString());


            if (GamePlayMode == TBGameMode.stage)
            {
                stagePanel.Hide();
            }

            switch (gameOverType)
            {
                case TBGameOverType.StageClear:
                    // The reward is paid and the stage id and gold are read before
                    // StageTable.ClearStage runs; the clear window opens only after every filled
                    // block has broken.
                    StageTable.currentStage.PaymentReward();
                    int stageId = StageTable.currentStage.id;
                    int rewardGold = StageTable.currentStage.rewardGold;
                    StageTable.ClearStage();
                    DestoryAllBlock(() => {
                        TBGameController.instance.SpawnUIScreen(TBWindowType.StageClear, true).GetComponent<StageClear>().SetText(stageId, rewardGold);
                    });
                    break;

                case TBGameOverType.LockOfMoveCount:
                    blockTray.AngryDog();
                    SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.voice_gameover.ToString());
                    TBGameController.instance.SpawnUIScreen(TBWindowType.StageFail, true).GetComponent<StageFail>().setScore(GamePlayMode, reason, false);
                    break;

                case TBGameOverType.NoSpace:
                    // A survival round ended with time left: its timer stops with it.
                    if (GamePlayMode == TBGameMode.normal)
                    {
                        StopTimer();
                    }
                    blockTray.AngryDog();
                    SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.voice_gameover.ToString());
                    
                    if (GamePlayMode != TBGameMode.stage)
                    {
                        TBGameController.instance.SpawnUIScreen(TBWindowType.GameOver, true).GetComponent<GameOverPopup>().setScore(GamePlayMode, Score, reason, true);
                    }
                    else
                    {
                        TBGameController.instance.SpawnUIScreen(TBWindowType.StageFail, true).GetComponent<StageFail>().setScore(GamePlayMode, reason, true);
                    }

                    break;

                case TBGameOverType.TimeOver:
                    blockTray.AngryDog();
                    SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.voice_gameover.ToString());

                    TBGameController.instance.SpawnUIScreen(TBWindowType.TimeOver, true).GetComponent<GameOverPopup>().setScore(GamePlayMode, Score, reason, false);
                    break;

                case TBGameOverType.Bomb:
                    //# 폭발 이펙트
                    TBBomb[] bombs = activeBombs.ToArray();
                    foreach (var o in bombs)
                    {
                        o.Exploision();
                    }

                    ShowBombEffect("boom", false);
                    yield return new WaitForSeconds(1.2f);
                    HideBombEffect();

                    TBGameController.instance.SpawnUIScreen(TBWindowType.GameOver, true).GetComponent<GameOverPopup>().setScore(GamePlayMode, Score, reason, true);
                    break;

                default:
                    // Waits one frame before showing the general game over window.
                    yield return null;

                    TBGameController.instance.SpawnUIScreen(TBWindowType.GameOver, true).GetComponent<GameOverPopup>().setScore(GamePlayMode, Score, reason, true);
                    break;
            }
        }
    }

    /// <summary>
    /// Returns true only if every cell of the shape, offset from the target, is on the grid and
    /// empty.
    /// </summary>
    private bool CheckForEmptyBlocks(TBBlockGroup placeBlockGroup, TBBlock BlockToCheck)
    {
        // The anchor cell itself must exist and be empty, and an anchor with row or column −1 is
        // rejected. An offset that leaves the grid finds no cell and fails like a filled one: on
        // an 8-row grid, anchor row 7 with offset rowID 1 looks for row 8 and returns false.
        bool canPlace = false;

        if (BlockToCheck != null)
        {
            int rowId = BlockToCheck.blockData.rowId;
            int columnId = BlockToCheck.blockData.columnId;

            if (rowId != -1 && columnId != -1)
            {
                TBBlock currentBlock = TBBlockManager.instance.BlockList.Find(o => o.blockData.rowId == rowId && o.blockData.columnId == columnId);
                if (currentBlock != null && currentBlock.isFilled == false)
                {
                    List<TBBlockShapeDetails> blockDatas = placeBlockGroup.ObjectDetails.objectBlocksids;

                    bool IsAnyFilled = false;
                    foreach (var blockData in blockDatas)
                    {
                        TBBlock tbBlock = TBBlockManager.instance.BlockList.Find(o => o.blockData.rowId == rowId + blockData.rowID && o.blockData.columnId == columnId + blockData.columnId);
                        if (tbBlock != null && tbBlock.isFilled == false)
                        {
                        }
                        else
                        {
                            IsAnyFilled = true;
                            break;
                        }
                    }

                    canPlace = !IsAnyFilled;
                }
            }
        }

        return canPlace;
    }

    /// <summary>
    /// Hint cells were empty before being painted, so None puts them back.
    /// </summary>
    private void ResetHintBlock()
    {
        if (hintColorBlocks != null && hintColorBlocks.Count > 0)
        {
            foreach (var tbblock in hintColorBlocks)
            {
                tbblock.SetBlockStatus(TBBlockStatus.None);
            }

            hintColorBlocks.Clear();
        }
    }

    /// <summary>
    /// Runs the same fit test as CheckForEmptyBlocks while collecting the cells, then paints them
    /// Hint in the group's colour. On the first blocked or off-grid cell the partial list is
    /// dropped, so the board never shows a partial shape. The group is read from SelectedObject, so
    /// a group must be picked up.
    /// </summary>
    private bool CheckForHintBlocks(TBBlock BlockToCheck)
    {
        bool isHintShown = false;

        ResetHintBlock();

        if (BlockToCheck != null)
        {
            int rowId = BlockToCheck.blockData.rowId;
            int columnId = BlockToCheck.blockData.columnId;

            if (rowId != -1 && columnId != -1)
            {
                TBBlock currentBlock = TBBlockManager.instance.BlockList.Find(o => o.blockData.rowId == rowId && o.blockData.columnId == columnId);
                if (currentBlock != null && currentBlock.isFilled == false)
                {

                    TBBlockGroup placeBlockGroup = SelectedObject.GetComponent<TBBlockGroup>();

                    List<TBBlockShapeDetails> blockDatas = placeBlockGroup.ObjectDetails.objectBlocksids;

                    bool IsAnyFilled = false;
                    foreach (var blockData in blockDatas)
                    {
                        TBBlock tbBlock = TBBlockManager.instance.BlockList.Find(o => o.blockData.rowId == rowId + blockData.rowID && o.blockData.columnId == columnId + blockData.columnId);
                        if (tbBlock != null && tbBlock.isFilled == false)
                        {
                            hintColorBlocks.Add(tbBlock);
                        }
                        else
                        {
                            hintColorBlocks.Clear();
                            IsAnyFilled = true;
                            break;
                        }
                    }

                    if (!IsAnyFilled && hintColorBlocks != null && hintColorBlocks.Count > 0)
                    {
                        isHintShown = true;

                        foreach (var tbblock in hintColorBlocks)
                        {
                            tbblock.SetBlockStatus(placeBlockGroup.thisBlockColorName, TBBlockStatus.Hint);
                        }
                    }
                }
            }
        }

        return isHintShown;
    }

    private void CompletedOnhelp(string Completed)
    {
    }

    /// <summary>
    /// Cells were filled when selected, so Filled puts them back; the line, touch icon and blink
    /// stop as well.
    /// </summary>
    private void ResetSelectBlock()
    {
        if (itemTargetBlocks != null && itemTargetBlocks.Count > 0)
        {
            foreach (var tbblock in itemTargetBlocks)
            {
                tbblock.SetBlockStatus(TBBlockStatus.Filled);
            }

            itemTargetBlocks.Clear();
        }

        HideTouchIcon();
    }

    /// <summary>
    /// Clears the last selection, puts selectLine and the touch icon at the tapped cell's height
    /// and highlights every filled cell in that row; returns false when the row has no filled cell.
    /// </summary>
    private bool SelectBlock_Row(TBBlock BlockToCheck)
    {
        bool isShown = false;

        ResetSelectBlock();

        if (BlockToCheck != null)
        {
            int rowId = BlockToCheck.blockData.rowId;
            int columnId = BlockToCheck.blockData.columnId;

            ShowTouchIcon(new Vector3(selectLine.transform.position.x, BlockToCheck.transform.position.y, 0f), selectLine, "width");

            List<TBBlock> blocks = TBBlockManager.instance.BlockList.FindAll(o => o.blockData.rowId == rowId);
            foreach (TBBlock b in blocks)
            {
                if (b != null && b.isFilled)
                {
                    itemTargetBlocks.Add(b);
                }
            }

            if (itemTargetBlocks != null && itemTargetBlocks.Count > 0)
            {
                isShown = true;

                foreach (var tbblock in itemTargetBlocks)
                {
                    tbblock.SetBlockStatus(TBBlockStatus.Select);
                }
            }
        }

        return isShown;
    }

    /// <summary>
    /// Same as the row version but for the tapped cell's column, using selectColLine at the cell's
    /// x and the "height" skin.
    /// </summary>
    private bool SelectBlock_Col(TBBlock BlockToCheck)
    {
        bool isShown = false;

        ResetSelectBlock();

        if (BlockToCheck != null)
        {
            int rowId = BlockToCheck.blockData.rowId;
            int columnId = BlockToCheck.blockData.columnId;

            ShowTouchIcon(new Vector3(BlockToCheck.transform.position.x, selectColLine.transform.position.y, 0f), selectColLine, "height");

            List<TBBlock> blocks = TBBlockManager.instance.BlockList.FindAll(o => o.blockData.columnId == columnId);
            foreach (TBBlock b in blocks)
            {
                if (b != null && b.isFilled)
                {
                    itemTargetBlocks.Add(b);
                }
            }

            if (itemTargetBlocks != null && itemTargetBlocks.Count > 0)
            {
                isShown = true;

                foreach (var tbblock in itemTargetBlocks)
                {
                    tbblock.SetBlockStatus(TBBlockStatus.Select);
                }
            }
        }

        return isShown;
    }

    /// <summary>
    /// Highlights every filled cell within ±rowArea rows and ±colArea columns of the tapped cell,
    /// using hammerSelectLine at the cell.
    /// </summary>
    private bool SelectBlock_Area(TBBlock BlockToCheck, int rowArea = 2, int colArea = 2)
    {
        bool isShown = false;

        ResetSelectBlock();

        if (BlockToCheck != null)
        {
            int rowId = BlockToCheck.blockData.rowId;
            int columnId = BlockToCheck.blockData.columnId;

            ShowTouchIcon(BlockToCheck.transform.position, hammerSelectLine, "width");

            List<TBBlock> blocks = TBBlockManager.instance.BlockList.FindAll(o => o.blockData.rowId <= rowId + rowArea && o.blockData.rowId >= rowId - rowArea && o.blockData.columnId <= columnId + colArea && o.blockData.columnId >= columnId - colArea);
            foreach (TBBlock b in blocks)
            {
                if (b != null && b.isFilled)
                {
                    itemTargetBlocks.Add(b);
                }
            }

            if (itemTargetBlocks != null && itemTargetBlocks.Count > 0)
            {
                isShown = true;

                foreach (var tbblock in itemTargetBlocks)
                {
                    tbblock.SetBlockStatus(TBBlockStatus.Select);
                }
            }
        }

        return isShown;
    }

    /// <summary>
    /// Highlights every filled cell of the tapped cell's colour; no line is shown, only the touch
    /// icon.
    /// </summary>
    private bool SelectBlock_Color(TBBlock BlockToCheck)
    {
        bool isShown = false;

        ResetSelectBlock();

        if (BlockToCheck != null)
        {
            TBBlockColorName colorName = BlockToCheck.blockData.colorName;

            ShowTouchIcon(BlockToCheck.transform.position, null, "width");

            List<TBBlock> blocks = TBBlockManager.instance.BlockList.FindAll(o => o.blockData.colorName == colorName);
            foreach (TBBlock b in blocks)
            {
                if (b != null && b.isFilled)
                {
                    itemTargetBlocks.Add(b);
                }
            }

            if (itemTargetBlocks != null && itemTargetBlocks.Count > 0)
            {
                isShown = true;

                foreach (var tbblock in itemTargetBlocks)
                {
                    tbblock.SetBlockStatus(TBBlockStatus.Select);
                }
            }
        }

        return isShown;
    }

    public bool IsSelectItem(TBItemButton item)
    {
        return mSelectItem == item;
    }

    /// <summary>
    /// Accepted only in Idle or ItemSelect. Choosing a different item switches to it and returns
    /// true; choosing the selected item again, or null, cancels the selection and returns false.
    /// </summary>
    public bool SelectTBItem(TBItemButton item)
    {
        if (gameStatus != TBGameStatus.Idle && gameStatus != TBGameStatus.ItemSelect)
        {
            return false;
        }



        if(mSelectItem != item && item != null) // 새로운 아이템 선택
        { // 선택
            mSelectItem = item;
            LastCheckedItemTarget = null;

            ResetSelectBlock();
            HideBombEffect();

            itemHintUI.ShowHint(mSelectItem.itemData);

            if (mSelectItem != null)
            {
                SetGameStatus(TBGameStatus.ItemSelect);
            }

            return true;
        }
        else
        { // 선택 취소

            mSelectItem = null;
            LastCheckedItemTarget = null;
            ResetSelectBlock();
            itemHintUI.HideHint();
            // Only bombs may stop the countdown here; in survival it is the timer's warning.
            if (GamePlayMode == TBGameMode.bomb)
            {
                CheckBombCounter();
            }
            HideBombEffect();
            SetGameStatus(TBGameStatus.Idle);

            return false;
        }
    }

    /// <summary>
    /// ItemUse status stops OnPointerClick from sending more taps while this runs. Each eraser
    /// copies itemTargetBlocks before ResetSelectBlock empties that list and sets the cells back to
    /// Filled, then breaks the copy as a column list, so the break spreads by column distance from
    /// the tapped cell. The clock only slows the tray.
    /// </summary>
    private IEnumerator ItemUse()
    {
        SetGameStatus(TBGameStatus.ItemUse);
        itemHintUI.HideHint();




        switch (mSelectItem.itemType)
        {
            case TBItem.ItemType.Eraser_Col:
                List<TBBlock> columnBlocks = new List<TBBlock>();
                columnBlocks.AddRange(itemTargetBlocks);

                ResetSelectBlock();

                yield return StartCoroutine(DestoryBlock(null, columnBlocks, LastCheckedItemTarget));

                SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.item_block_bomb.ToString()); //060_cat_survival_selectItem_7
                break;

            case TBItem.ItemType.Eraser_Row:
                List<TBBlock> rowBlocks = new List<TBBlock>();
                rowBlocks.AddRange(itemTargetBlocks);

                ResetSelectBlock();

                yield return StartCoroutine(DestoryBlock(null, rowBlocks, LastCheckedItemTarget));

                SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.item_block_bomb.ToString()); //060_cat_survival_selectItem_7
                break;

            case TBItem.ItemType.Paint:

                List<TBBlock> colorBlocks = new List<TBBlock>();
                colorBlocks.AddRange(itemTargetBlocks);

                ResetSelectBlock();

                yield return StartCoroutine(DestoryBlock(null, colorBlocks, LastCheckedItemTarget));

                SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.item_block_bomb.ToString()); //060_cat_survival_selectItem_7
                break;

            case TBItem.ItemType.Clock:
                blockTray.SlowBlock();
                break;
        }

        ItemUseComplete();
    }


    /// <summary>
    /// mSelectItem is cleared before item.ItemUse runs. No line check follows an item; the board is
    /// saved and the status returns to Idle.
    /// </summary>
    void ItemUseComplete()
    {
        TBItemButton item = mSelectItem;
        mSelectItem = null;
        if (item != null)
        {
            item.ItemUse(true);
        }
        SaveBoardData();
        SetGameStatus(TBGameStatus.Idle);
    }

    /// <summary>
    /// Two taps for the erasers and paint: the first tap on a filled cell selects and highlights
    /// its row, column or colour, and a second tap anywhere in that same row, column or colour uses
    /// the item. A tap on an empty cell that does not match is ignored. The clock is used on the
    /// first tap.
    /// </summary>
    public void SelectBlockForItem(TBBlock BlockToCheck)
    {
        if (mSelectItem == null)
        {
            return;
        }





        switch (mSelectItem.itemType)
        {
            case TBItem.ItemType.Eraser_Row:
                if (LastCheckedItemTarget != null && LastCheckedItemTarget.blockData.rowId == BlockToCheck.blockData.rowId)
                    StartCoroutine(ItemUse());
                else if (BlockToCheck.isFilled)
                {
                    SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString()); //060_cat_survival_selectItem_7

                    LastCheckedItemTarget = BlockToCheck;
                    SelectBlock_Row(BlockToCheck);
                }
                break;

            case TBItem.ItemType.Eraser_Col:
                if (LastCheckedItemTarget != null && LastCheckedItemTarget.blockData.columnId == BlockToCheck.blockData.columnId)
                    StartCoroutine(ItemUse());
                else if (BlockToCheck.isFilled)
                {
                    SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString()); //060_cat_survival_selectItem_7

                    LastCheckedItemTarget = BlockToCheck;

                    SelectBlock_Col(BlockToCheck);
                }
                break;

            case TBItem.ItemType.Clock:
                StartCoroutine(ItemUse());
                break;

            case TBItem.ItemType.Paint:
                if (LastCheckedItemTarget != null && LastCheckedItemTarget.blockData.colorName == BlockToCheck.blockData.colorName)
                    StartCoroutine(ItemUse());
                else if (BlockToCheck.isFilled)
                {
                    SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString()); //060_cat_survival_selectItem_7

                    LastCheckedItemTarget = BlockToCheck;

                    SelectBlock_Color(BlockToCheck);
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// The blink is started and stopped by name, since StopCoroutine with a string stops only
    /// coroutines started with the string overload. A null line shows only the touch icon, without
    /// blinking.
    /// </summary>
    public void ShowTouchIcon(Vector3 poisiton, Image selectObj, string skinName)
    {
        StopCoroutine("_Blink");

        if (selectObj != null)
        {

            selectObj.gameObject.SetActive(true);
            selectObj.transform.position = poisiton;

            StartCoroutine("_Blink", selectObj);
        }

        touchIcon.gameObject.SetActive(true);
        touchIcon.transform.position = poisiton;
        touchIcon.Skeleton.SetSkin(skinName);
        touchIcon.AnimationState.SetAnimation(0, "animation", true);
    }

    /// <summary>
    /// Loops until stopped: fades the line out from alpha 1 to 0 over 0.5 s with a sine-in curve,
    /// fades it back in over 0.5 s with a sine-out curve, then holds it fully visible for 0.5 s.
    /// The starting colour's RGB is kept throughout.
    /// </summary>
    private IEnumerator _Blink(Image target)
    {
        float time = 0.5f;
        float timer = 0f;
        bool reverse = false;
        Color color = target.color;
        while (true)
        {
            timer += Time.deltaTime;



            float t = reverse ? Ease.sineOut(Mathf.Clamp01(timer / time)) : Ease.sineIn(Mathf.Clamp01(timer / time));
            if (!reverse)
                color.a = 1f - t;
            else
                color.a = t;

            target.color = color;

            if (t >= 1f)
            {
                reverse = !reverse;
                timer = 0f;

                if(!reverse)
                    yield return new WaitForSeconds(0.5f);
            }

            yield return null;
        }


    }

    public void HideTouchIcon()
    {
        selectLine.gameObject.SetActive(false);
        selectColLine.gameObject.SetActive(false);
        hammerSelectLine.gameObject.SetActive(false);
        touchIcon.gameObject.SetActive(false);

        StopCoroutine("_Blink");
    }

    /// <summary>
    /// Targets in rows 0 to 3 get the effect flipped on y; all others use normal scale.
    /// </summary>
    public void ShowHammerEffect(TBBlock target, string animation, bool isLoop)
    {
        hammerEffect.gameObject.SetActive(true);

        if(target.blockData.rowId < 4)
            hammerEffect.transform.localScale = new Vector3(1f, -1f, 1f);
        else
            hammerEffect.transform.localScale = new Vector3(1f, 1f, 1f);

        hammerEffect.transform.position = target.transform.position;
        hammerEffect.AnimationState.SetAnimation(0, animation, isLoop);
    }

    public void HideHammerEffect()
    {
        hammerEffect.gameObject.SetActive(false);
    }

    public void ShowBombEffect(string animationName, bool isLoop)
    {
        bombEffect.gameObject.SetActive(true);
        bombEffect.AnimationState.SetAnimation(0, animationName, isLoop);
    }

    public void HideBombEffect()
    {
        bombEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same combo cap of 99 and banner rule as a line clear.
    /// </summary>
    public void IncreaseCombo()
    {
        if (Combo < 99)
            Combo++;
        if (Combo > 1)
        {
            comboMessage.ShowMessage(Combo);
        }
    }

    /// <summary>
    /// Drops the current selection to Idle, shakes the board and fills one empty cell with a random
    /// colour, with GRAY replaced by YELLOW. A cell qualifies only if its column and its row each
    /// still have at least two empty cells; if none qualifies nothing is filled. Item selection and
    /// hints are then cleared and the board is saved.
    /// </summary>
    public void SpawnRandomBlock()
    {
        SelectedObject = null;
        SelectTBBlockGroup = null;
        SetGameStatus(TBGameStatus.Idle);

        shakeArea.shakeWithDuration(0.2f);

        TBBlockColorName colorName = (TBBlockColorName)Util.Rand(0, 9);
        if (colorName == TBBlockColorName.GRAY)
            colorName = TBBlockColorName.YELLOW;


        List<TBBlock> possibleList = new List<TBBlock>();
        List<TBBlock> rowBlocksToDestroy = new List<TBBlock>();
        List<TBBlock> colBlocksToDestroy = new List<TBBlock>();
        List<TBBlock> blocks = new List<TBBlock>();

        for (int i = 0; i < TBBlockManager.instance.TotalColumns; i++)
        {
            List<TBBlock> columnListToCheck = TBBlockManager.instance.BlockList.FindAll(o => o.blockData.rowId <= TBBlockManager.instance.TotalRows && o.blockData.columnId == i && o.isFilled == false);
            if (columnListToCheck != null && columnListToCheck.Count >= 2)
            {
                for (int k = 0; k < columnListToCheck.Count; k++)
                {
                    rowBlocksToDestroy.Add(columnListToCheck[k]);

                    if (!blocks.Contains(columnListToCheck[k]))
                        blocks.Add(columnListToCheck[k]);
                }
            }
        }

        for (int i = 0; i < TBBlockManager.instance.TotalRows; i++)
        {
            List<TBBlock> rowListToCheck = TBBlockManager.instance.BlockList.FindAll(o => o.blockData.rowId == i && o.blockData.columnId <= TBBlockManager.instance.TotalColumns && o.isFilled == false);
            if (rowListToCheck != null && rowListToCheck.Count >= 2)
            {
                for (int k = 0; k < rowListToCheck.Count; k++)
                {
                    colBlocksToDestroy.Add(rowListToCheck[k]);

                    if (!blocks.Contains(rowListToCheck[k]))
                        blocks.Add(rowListToCheck[k]);
                }
            }
        }

        for (int i = 0; i < blocks.Count; i++)
        {
            // Keeps cells that appear in both lists, meaning both their column and their row
            // passed the two-empty check.
            if (colBlocksToDestroy.Contains(blocks[i]) && rowBlocksToDestroy.Contains(blocks[i]))
            {
                possibleList.Add(blocks[i]);
            }
        }

        if (possibleList.Count > 0)
        {
            TBBlock block = possibleList.Count > 1 ? possibleList[Util.Rand(0, possibleList.Count - 1)] : possibleList[0];

            block.SetBlockStatus(colorName, TBBlockStatus.Filled);
            TBGameDataManager.instance.createBlockElement(block.blockData.rowId, block.blockData.columnId, colorName);

            respawnEffect.gameObject.SetActive(true);
            respawnEffect.transform.position = block.transform.position;
            respawnEffect.AnimationState.SetAnimation(0, "animation", false);
        }

        mSelectItem = null;
        LastCheckedItemTarget = null;
        ResetSelectBlock();

        itemHintUI.HideHint();
        ResetHintBlock();

        SaveBoardData();
        RefreshItemButton();
    }

    /// <summary>
    /// Breaks every filled cell at once and then calls the callback; the stage-clear window waits
    /// on this.
    /// </summary>
    public void DestoryAllBlock(Action callback)
    {
        StartCoroutine(_DestoryAllBlock(callback));
    }

    private IEnumerator _DestoryAllBlock(Action callback)
    {
        List<TBBlock> blocklist = TBBlockManager.instance.BlockList.FindAll(o => o.isFilled);

        yield return StartCoroutine(DestoryBlock(null, blocklist, null, false));

        if (callback != null)
        {
            callback();
        }
    }


    /// <summary>
    /// Forces the given ending through the same once-only guard as a real game over.
    /// </summary>
    public void DebugLoadGameOver(TBGameOverType gameoverType)
    {
        StartCoroutine(LoadGameOver(gameoverType));
    }
}

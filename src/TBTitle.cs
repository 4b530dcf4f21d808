/*
 * Drives the title screen: it tweens the cat, pit, buttons and title panels between a basic layout
 * and a shop layout, refreshes rank, stage and button state, and handles every title button. Each
 * ApplyUI also starts a one-at-a-time popup chain that may grant timed gold (HotTimeCheck) and
 * then a one-time language gift (JapanCheck), each reward popup carrying the next step as its
 * callback. Default positions are captured in Start, and the localization listener is attached in
 * OnEnable and detached in OnDisable. A share-link reward is granted on acceptance, and its popup
 * appears when the app resumes.
 */
using I2.Loc;
using IgaworksUnityAOS;
using SA.Common.Pattern;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TBTitle : MonoBehaviour
{
    public enum TitleType
    {
        Basic,
        Shop
    }

    public Transform pit;
    public CatModelLoader cat;

    /// <summary>
    /// Shop positions for cat, pit, shopBtn, basicTitle and shopTitle are overwritten in Start from
    /// the default positions; only shopPosition_shopBody keeps its serialized value.
    /// </summary>
    public Vector3 shopPosition_cat;
    public Vector3 shopPosition_pit;

    public GameObject shopBtn;
    public Vector3 shopPosition_shopBtn;
    public GameObject basicTitle;
    public Vector3 shopPosition_basicTitle;
    public GameObject shopTitle;
    public Vector3 shopPosition_shopTitle;
    public GameObject shopBody;
    public Vector3 shopPosition_shopBody;

    public ShopPanel shopPanel;

    public UnityEngine.UI.Text stageText;
    public UnityEngine.UI.Text rankText;

    public GameObject faceBookBtn;
    public ADRewardButton adRewardBtn;
    public MessageButton messageBtn;

    /// <summary>
    /// Time of the last successful server time check; MinValue lets the first HotTimeCheck pass its
    /// one-minute throttle.
    /// </summary>
    public DateTime hotTimeCheckTime = DateTime.MinValue;

    public GameObject rankLockObj;

    /// <summary>
    /// Starts as Basic, the first enum value, so assigning Basic before any change does nothing.
    /// </summary>
    TitleType m_currentType;

    public TitleType currentType
    {
        get
        {
            return m_currentType;
        }
        set
        {
            // Only a real change moves anything; each of the six objects tweens over 0.6 seconds
            // to its default or shop position. The default positions are zero vectors until Start
            // has run.
            if (m_currentType != value)
            {
                switch (value)
                {
                    case TitleType.Basic:
                        cat.gameObject.MoveTo(defaultPosition_cat, 0.6f);
                        pit.gameObject.MoveTo(defaultPosition_pit, 0.6f);
                        shopBtn.MoveTo(defaultPosition_shopBtn, 0.6f);
                        shopTitle.MoveTo(defaultPosition_shopTitle, 0.6f);
                        shopBody.MoveTo(defaultPosition_shopBody, 0.6f);
                        basicTitle.MoveTo(defaultPosition_basicTitle, 0.6f);

                        cat.isSelectModel = false;
                        shopPanel.Hide();
                        // The rank row shows only when the game service is connected and the
                        // player holds a positive global all-time rank; a missing leaderboard
                        // gives a null score through the null-conditional and so hides the row.
                        rankText.transform.parent.gameObject.SetActive(UM_GameServiceManager.Instance.IsConnected);
                        if (UM_GameServiceManager.Instance.IsConnected)
                        {
                            var rankMode = UM_GameServiceManager.Instance.GetLeaderboard("rank_mode_2");
                            var score = rankMode?.GetCurrentPlayerScore(UM_TimeSpan.ALL_TIME, UM_CollectionType.GLOBAL);
                            
                            if(score != null && score.Rank > 0)
                            {
                                rankText.text = string.Format(ScriptLocalization.Get("Title_Rank_Message"), score.Rank);                                
                            }
                            else
                            {
                                rankText.transform.parent.gameObject.SetActive(false);
                            }
                        }
                        break;
                    case TitleType.Shop:
                        cat.gameObject.MoveTo(shopPosition_cat, 0.6f);
                        pit.gameObject.MoveTo(shopPosition_pit, 0.6f);
                        shopBtn.MoveTo(shopPosition_shopBtn, 0.6f);
                        shopTitle.MoveTo(shopPosition_shopTitle, 0.6f);
                        shopBody.MoveTo(shopPosition_shopBody, 0.6f);
                        basicTitle.MoveTo(shopPosition_basicTitle, 0.6f);

                        cat.isSelectModel = true;
                        shopPanel.Show();
                        rankText.transform.parent.gameObject.SetActive(false);
                        break;
                }
                // The cat refreshes after isSelectModel has been switched, and the stored type
                // updates last.
                cat.Refresh();
                m_currentType = value;
            }
        }
    }

    public Vector3 defaultPosition_pit
    {
        get; set;
    }
    public Vector3 defaultPosition_cat
    {
        get; set;
    }
    public Vector3 defaultPosition_shopBtn
    {
        get; set;
    }
    public Vector3 defaultPosition_basicTitle
    {
        get; set;
    }
    public Vector3 defaultPosition_shopTitle
    {
        get; set;
    }
    public Vector3 defaultPosition_shopBody
    {
        get; set;
    }

    bool m_attatched = false;

    private void Awake()
    {
        // Registers this screen with the controller when it is created, before Start runs.
        TBGameController.instance.PushWindow(this.gameObject, false);
    }

    void Start()
    {
        defaultPosition_cat = cat.transform.localPosition;
        shopPosition_cat = defaultPosition_cat;
        // x is set to 4 outright rather than offset, while y moves up 20; e.g. a default of (100,
        // -50) gives a shop position of (4, -30).
        shopPosition_cat.x = 4;
        shopPosition_cat.y += 20;

        defaultPosition_pit = pit.transform.localPosition;
        shopPosition_pit = defaultPosition_pit;
        // When the shop opens, pit slides 600 left, shopBtn 600 right, basicTitle 800 up and
        // shopTitle 278 down from their defaults.
        shopPosition_pit.x += -600;

        defaultPosition_shopBtn = shopBtn.transform.localPosition;
        shopPosition_shopBtn = defaultPosition_shopBtn;
        shopPosition_shopBtn.x += 600;

        defaultPosition_basicTitle = basicTitle.transform.localPosition;
        shopPosition_basicTitle = defaultPosition_basicTitle;
        shopPosition_basicTitle.y += 800;
        
        defaultPosition_shopTitle = shopTitle.transform.localPosition;
        shopPosition_shopTitle = defaultPosition_shopTitle;
        shopPosition_shopTitle.y -= 278;

        // Only the default is recorded; the shop target for shopBody comes from the serialized
        // field.
        defaultPosition_shopBody = shopBody.transform.localPosition;

        // Requests an interstitial only when none is ready, so an existing one is not replaced.
        if (!ADManager.Instance.IsInterstisialsAdReady)
        {
            ADManager.Instance.RequestInterstitial();
        }

        ApplyUI();
    }
    void OnEnable()
    {
        SetEventListener(true);
    }

    /// <summary>
    /// m_attatched records whether the handler is subscribed, so repeated calls with the same value
    /// never add or remove it twice.
    /// </summary>
    public void SetEventListener(bool attatch)
    {
        if (m_attatched != attatch)
        {
            if (attatch)
            {
                LocalizationManager.OnLocalizeEvent += LocalizationManager_OnLocalizeEvent;
            }
            else
            {
                LocalizationManager.OnLocalizeEvent -= LocalizationManager_OnLocalizeEvent;
            }

            m_attatched = attatch;
        }
    }

    private void LocalizationManager_OnLocalizeEvent()
    {
        // ApplyUI is scheduled by name 0.01 seconds later instead of running inside the event, so
        // renaming ApplyUI silently stops this refresh.
        Invoke("ApplyUI", 0.01f);
    }

    void OnDisable()
    {
        SetEventListener(false);
        // Every platform other than Android, including the editor, takes the LiveOpsPluginIOS
        // branch.
        if (Application.platform == RuntimePlatform.Android)
        {
            IgaworksUnityPluginAOS.LiveOps.destroyAllPopups();
        }
        else
        {
            LiveOpsPluginIOS.LiveOpsPopupDestroyAllPopups();
        }
    }

    /// <summary>
    /// True while a HotTimeCheck-to-JapanCheck chain is running; cleared only by the chain's final
    /// callback, which stops overlapping chains when ApplyUI fires repeatedly.
    /// </summary>
    bool m_ShowPopup = false;

    /// <summary>
    /// Set when the player accepts the share link; OnApplicationPause reads it on resume to show
    /// the reward popup once.
    /// </summary>
    public bool PaymentsFBReward = false;

    public void CheckShowPopup()
    {
        if (!m_ShowPopup)
        {
            m_ShowPopup = true;
            // Each step either runs the next directly or hands it to a reward popup, so the flag
            // clears only after any popups in the chain have passed their callback on.
            HotTimeCheck(() =>
            {
                JapanCheck(() =>
                    m_ShowPopup = false
                );
            });

        }
    }

    public void ApplyUI()
    {
        Singleton<ADManager>.Instance.HideBanner();
        adRewardBtn.ApplyUI();
        messageBtn.ApplyUI();
        // Starts the reward popup chain on every refresh; m_ShowPopup keeps only one running.
        CheckShowPopup();
        rankLockObj.SetActive(TBVariable.IsLockRankMode);
        if (currentType == TitleType.Shop)
        {
            shopPanel.Refresh();
        }

        if (faceBookBtn != null)
        {
            // Once the share link has been accepted, the button stays hidden.
            faceBookBtn.SetActive(!TBVariable.isClickFaceBookClick);
        }

        rankText.transform.parent.gameObject.SetActive(UM_GameServiceManager.Instance.IsConnected);
        if (UM_GameServiceManager.Instance.IsConnected)
        {
            var rankMode = UM_GameServiceManager.Instance.GetLeaderboard("rank_mode_2");
            var score = rankMode?.GetCurrentPlayerScore(UM_TimeSpan.ALL_TIME, UM_CollectionType.GLOBAL);
            if (score != null && score.Rank > 0)
            {
                rankText.text = string.Format(ScriptLocalization.Get("Title_Rank_Message"), score.Rank);
            }
            else
            {
                rankText.transform.parent.gameObject.SetActive(false);
            }
        }
        // Shows the completion message when all stages are done, otherwise the current stage ID
        // formatted into the localized text.
        stageText.text = StageTable.StageComplete() ?
            ScriptLocalization.Get("Stage_Complete_Message") :
            string.Format(ScriptLocalization.Get("Stage_Message"), StageTable.currentStageID);
    }

    public void HotTimeCheck(Action callback = null)
    {
        // Queries server time only when connected and at least a minute after the last successful
        // check; otherwise the callback runs at once.
        if (UM_GameServiceManager.Instance.IsConnected 
            && hotTimeCheckTime.AddMinutes(1) <= Timef.time)
        {
            RalvarenWebRequest.GetCurrentTime((success, currentTime)=>
            {
                if (success)
                {
                    // Three hour windows, inclusive: 13–15, 19–21 and 6–8, so 15:59 still counts
                    // for the first. Each grants once per calendar day, judged by month and day of
                    // its stored time; e.g. at 14:30 on the 5th with needHTRewardTime_1 on the
                    // 4th, gold is given and the stamp moves to the 5th.
                    if (currentTime.Hour >= 13 && currentTime.Hour <= 15)
                    {
                        if (TBVariable.needHTRewardTime_1.Month != currentTime.Month || TBVariable.needHTRewardTime_1.Day != currentTime.Day)
                        {
                            NeedHotTimeGold(callback);
                            TBVariable.needHTRewardTime_1 = currentTime;
                            TBGameController.instance.ExportDataToServer(false, false);
                            // The callback now belongs to the popup, so it is cleared to stop the
                            // direct call below from running it a second time.
                            callback = null;
                        }
                    }
                    else if(currentTime.Hour >= 19 && currentTime.Hour <= 21)
                    {
                        if (TBVariable.needHTRewardTime_2.Month != currentTime.Month || TBVariable.needHTRewardTime_2.Day != currentTime.Day)
                        {
                            NeedHotTimeGold(callback);
                            TBVariable.needHTRewardTime_2 = currentTime;
                            TBGameController.instance.ExportDataToServer(false, false);
                            callback = null;
                        }
                    }
                    else if(currentTime.Hour >= 6 && currentTime.Hour <= 8)
                    {
                        if (TBVariable.needHTRewardTime_3.Month != currentTime.Month || TBVariable.needHTRewardTime_3.Day != currentTime.Day)
                        {
                            NeedHotTimeGold(callback);
                            TBVariable.needHTRewardTime_3 = currentTime;
                            TBGameController.instance.ExportDataToServer(false, false);
                            callback = null;
                        }
                    }
                    // Updated only on success, so a failed request lets the next ApplyUI retry
                    // immediately.
                    hotTimeCheckTime = Timef.time;
                }

                // Runs when no reward was granted or the request failed, keeping the chain moving.
                if (callback != null)
                {
                    callback();
                }
            });
        }
        else if (callback != null)
        {
            callback();
        }

    }
    /// <summary>
    /// Adds 500 gold at once and shows an OK popup that carries the chain's callback.
    /// </summary>
    public void NeedHotTimeGold(Action callback = null)
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_buy.ToString());
        TBVariable.hasGold += 500;
        var okPopup = TBGameController.instance.SpawnUIScreen(TBWindowType.OkPopup, true).GetComponent<TBYesNoPopup>();
        okPopup.SetData(ScriptLocalization.Get("HotTime_Need"), string.Empty, string.Empty);
        okPopup.SetCallback(callback);
    }
    public void JapanCheck(Action callback = null)
    {
        // For any system language but Japanese the gift is skipped and the chain continues
        // immediately.
        if (Application.systemLanguage != SystemLanguage.Japanese)
        {
            if (callback != null)
            {
                callback();
            }

            return;
        }
        
        
        if (UM_GameServiceManager.Instance.IsConnected)
        {
            // Granted once: IsGetJapan is set and exported right after the 20000 gold, and the
            // callback goes to the popup instead of running below.
            if (!TBVariable.IsGetJapan)
            {
                NeedJapanGold(callback);
                callback = null;
                TBVariable.IsGetJapan = true;
                TBGameController.instance.ExportDataToServer(false, false);
            }
        }
        
        if(callback != null)
        {
            callback();
        }
    }
    public void NeedJapanGold(Action callback = null)
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_buy.ToString());
        TBVariable.hasGold += 20000;
        var okPopup = TBGameController.instance.SpawnUIScreen(TBWindowType.OkPopup, true).GetComponent<TBYesNoPopup>();
        okPopup.SetData(ScriptLocalization.Get("Japan_Need"), string.Empty, string.Empty);
        okPopup.SetCallback(callback);
    }
    public void OnPlayNormalButtonPressed()
    {
        // canInput(0.1f) gates every button handler; a false result drops the press with no sound
        // or effect.
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }

        // While rank mode is locked the press is ignored; ApplyUI shows rankLockObj in that state.
        if (TBVariable.IsLockRankMode)
        {
            return;
        }

        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
        TBGamePlay.GamePlayMode = TBGameMode.normal;
        TBGameController.instance.FadeInOutScreen(() =>
        {
            TBGameController.instance.ChangeMainUI(TBWindowType.GamePlay);
        });
        // Play counters rise immediately, before the fade finishes and the play screen opens.
        TBVariable.playCount_Normal++;
        TBVariable.playCount++;
    }
    public void OnPlayStageButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }
        // When every stage is done, the completion screen opens instead of starting play.
        if (StageTable.StageComplete())
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
            TBGameController.instance.SpawnUIScreen(TBWindowType.StageComplete, true);
            return;
        }
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
        TBGamePlay.GamePlayMode = TBGameMode.stage;
        // The stage to start is copied from StageTable at press time.
        TBGamePlay.startStageId = StageTable.currentStageID;
        TBGameController.instance.FadeInOutScreen(() =>
        {
            TBGameController.instance.ChangeMainUI(TBWindowType.GamePlay);
        });
        TBVariable.playCount_Stage++;
        TBVariable.playCount++;
    }

    public void OnLeaderBoardButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }

        
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

        // A disconnected press only starts connecting; the leaderboard needs another press once
        // connected.
        if (UM_GameServiceManager.Instance.IsConnected)
        {
            UM_GameServiceManager.Instance.ShowLeaderBoardUI("rank_mode_2");
        }
        else
        {
            UM_GameServiceManager.Instance.Connect();
        }
        
    }

    public void OnMoreGamePressed()
    {
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
        Application.OpenURL("http://games.example/games.html");
    }

    public void OnStoreButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
        TBGameController.instance.CloseAllPopup();
        TBGameController.instance.SpawnUIScreen(TBWindowType.StorePopup, true);
    }

    public void OnCatShopButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }

        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
        // The currentType setter does the layout tween and panel switch; a press while already in
        // the shop does nothing.
        currentType = TitleType.Shop;
    }

    public void OnBasicButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }

        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
        currentType = TitleType.Basic;
    }

    public void OnSettingButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
        TBGameController.instance.CloseAllPopup();
        TBGameController.instance.SpawnUIScreen(TBWindowType.SettingPopup, true);
    }

    public void OnRateButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }

        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
        // Platforms other than Android and iPhone play the sound and open nothing.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                Application.OpenURL(TBVariable.PlayStoreURL);
                break;
            case RuntimePlatform.IPhonePlayer:
                Application.OpenURL(TBVariable.AppStoreURL);
                break;
        }
    }

    public void OnClickFaceBookLink()
    {
        if (TBInputManager.instance.canInput(0.1f) == false)
        {
            return;
        }
        
        // Offered only until the first acceptance; declining leaves it available.
        if (!TBVariable.isClickFaceBookClick)
        {
            var yesNoPopup = TBGameController.instance.SpawnUIScreen(TBWindowType.YesNoPopup, true).GetComponent<TBYesNoPopup>();
            yesNoPopup.SetData(ScriptLocalization.Get("FacebookLinkMessage"), ScriptLocalization.Get("FacebookLink_OK"), ScriptLocalization.Get("FacebookLink_NO"));
            yesNoPopup.SetCallback(() =>
            {
                // Gold and the clicked flag are set as soon as the player accepts, before the link
                // opens; the reward popup itself waits for OnApplicationPause.
                PaymentsFBReward = true;
                TBVariable.isClickFaceBookClick = true;
                TBVariable.hasGold += 2000;
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());
                // The share link is chosen by system language, with one default for every language
                // but Korean and Japanese.
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Korean:
                        Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u=https://www.facebook.com/ExampleStudio/videos/1775667932527251");
                        break;
                    case SystemLanguage.Japanese:
                        Application.OpenURL("https://twitter.com/intent/tweet?text=[Catris リリース！http://onelink.to/j4h9e7 <<iOS,Android Free]&hashtags=Catris&url=https://twitter.com/i/status/1024861644705357824&original_referer=");
                        break;
                    default: 
                        Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u=https://www.facebook.com/ExampleStudio/videos/1832952183465492");
                        break;
                }
            });
        }

    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            // On resume after the share link, the flag is cleared first so the popup shows once;
            // the ApplyUI refresh then hides faceBookBtn, and the data is exported.
            if (PaymentsFBReward)
            {
                PaymentsFBReward = false;
                ApplyUI();
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, "btn_buy");
                TBGameController.instance.SpawnUIScreen(TBWindowType.FaceBookRewardPopup, true);
                TBGameController.instance.ExportDataToServer(false, false);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The start of the game and its window stack. The bottom window is the main one (Title or
/// GamePlay); popups are stacked over it and closed from the top.
/// </summary>
public class TBGameController : MonoBehaviour
{
    public static TBGameController instance;

    /// <summary>
    /// Windows are created under this; the boot scene sets it to its Canvas. Empty means this
    /// object.
    /// </summary>
    public Transform uiRoot;

    public Stack<GameObject> WindowStack = new Stack<GameObject>();

    private Dictionary<GameObject, TBWindowType> m_windowTypes = new Dictionary<GameObject, TBWindowType>();

    private GameObject m_mainWindow = null;

    void Awake()
    {
        instance = this;

        if (uiRoot == null)
        {
            uiRoot = transform;
        }
    }

    /// <summary>
    /// Boot: tables, billing (with the recheck of saved receipts), analytics and the launch count;
    /// the consent popup until it has been accepted once; then the saved round, or else the title.
    /// </summary>
    void Start()
    {
        CatTable.LoadTable();
        TBItemTable.LoadTable();
        ProductTable.LoadTable();
        StageTable.LoadTable();
        BlockProbabilityTable.LoadTable();
        ADProductTable.LoadTable();

        BillingManager.LoadStore();
        Singleton<BillingManager>.Instance.PurchaseCheck(null);

        Singleton<AnalyticsManager>.Instance.Init();

        TBVariable.lounchCount++;

        UM_GameServiceManager.OnPlayerConnected += OnPlayerConnected;

        if (!TBVariable.IsShowGDPR)
        {
            GDPRPopup popup = SpawnWindow("GDPRPopup", true).GetComponent<GDPRPopup>();
            popup.SetCallback(() =>
            {
                TBVariable.IsShowGDPR = true;
                ShowFirstWindow();
            });
        }
        else
        {
            ShowFirstWindow();
        }
    }

    void OnDestroy()
    {
        UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnected;
    }

    private void ShowFirstWindow()
    {
        TBGameDataManager.instance.CheckForLastStatus();

        if (!TBGameDataManager.instance.ActivingLastSession)
        {
            ChangeMainUI(TBWindowType.Title);
        }
    }

    #region Window
    /// <summary>
    /// animate: play the window's open animation. TBTitle pushes itself without it, being a main
    /// window; a window already on the stack is not pushed again.
    /// </summary>
    public void PushWindow(GameObject window, bool animate)
    {
        if (!WindowStack.Contains(window))
        {
            WindowStack.Push(window);

            if (animate)
            {
                window.OnWindowLoad();
            }
        }
    }

    /// <summary>
    /// Takes the top window off the stack only; the window removes itself (GDPRPopup).
    /// </summary>
    public void PopWindow()
    {
        if (WindowStack.Count > 0)
        {
            m_windowTypes.Remove(WindowStack.Pop());
        }
    }

    public GameObject PeekWindow()
    {
        return WindowStack.Count > 0 ? WindowStack.Peek() : null;
    }

    /// <summary>
    /// The open window of that type, or null.
    /// </summary>
    public GameObject FindWindow(TBWindowType type)
    {
        foreach (GameObject window in WindowStack)
        {
            TBWindowType windowType;
            if (window != null && m_windowTypes.TryGetValue(window, out windowType) && windowType == type)
            {
                return window;
            }
        }
        return null;
    }

    /// <summary>
    /// Creates the window of that type on top of the others. animate: play its open animation;
    /// every popup has it, ChangeMainUI opens the main window without it.
    /// </summary>
    public GameObject SpawnUIScreen(TBWindowType type, bool animate = true)
    {
        GameObject window = SpawnWindow(type.ToString(), animate);
        m_windowTypes[window] = type;
        return window;
    }

    private GameObject SpawnWindow(string path, bool animate)
    {
        GameObject window = Instantiate(ResourcesManager.LoadAsset<GameObject>(path), uiRoot);
        PushWindow(window, animate);
        return window;
    }

    /// <summary>
    /// Replaces every window with the new main window. keepGameData: continue the round in
    /// TBGameDataManager (the resume path); otherwise the game data is reset first, so a new
    /// round starts clean. Old windows go at once, so the new window's Awake finds no old
    /// TBGamePlay or TBBlockManager instance.
    /// </summary>
    public void ChangeMainUI(TBWindowType type, bool keepGameData = false)
    {
        while (WindowStack.Count > 0)
        {
            GameObject window = WindowStack.Pop();
            m_windowTypes.Remove(window);

            if (window != null)
            {
                DestroyImmediate(window);
            }
        }

        if (!keepGameData)
        {
            TBGameDataManager.instance.ResetGameData();
        }

        m_mainWindow = SpawnUIScreen(type, false);
    }

    /// <summary>
    /// There is no fade layer: the screen changes in onMiddle, then onEnd runs.
    /// </summary>
    public void FadeInOutScreen(Action onMiddle, Action onEnd = null)
    {
        if (onMiddle != null)
        {
            onMiddle();
        }

        if (onEnd != null)
        {
            onEnd();
        }
    }

    public void OnCloseButtonPressed()
    {
        ClosePopup();
    }

    public void OnBackButtonPressed()
    {
        ClosePopup();
    }

    public void CloseAllPopup()
    {
        while (ClosePopup())
        {
        }
    }

    /// <summary>
    /// Closes the top window unless it is the main (bottom) one. The window is destroyed at the
    /// end of the frame, so the handler that closed it still runs to its end.
    /// </summary>
    private bool ClosePopup()
    {
        if (WindowStack.Count == 0 || WindowStack.Peek() == m_mainWindow)
        {
            return false;
        }

        GameObject window = WindowStack.Pop();
        m_windowTypes.Remove(window);

        if (window != null && !window.OnWindowRemove())
        {
            Destroy(window);
        }
        return true;
    }
    #endregion

    public void RestartGamePlay()
    {
        CloseAllPopup();

        TBBlockManager.instance.ReInitializeBlocks();
        TBGamePlay.instance.ResetGame();
    }

    /// <summary>
    /// Asked once per install; yes opens the store page of the platform.
    /// </summary>
    public void ShowReviewPopup()
    {
        if (TBVariable.IsReviewWrite == 0)
        {
            TBVariable.IsReviewWrite = 1;

            TBYesNoPopup popup = SpawnUIScreen(TBWindowType.YesNoPopup, true).GetComponent<TBYesNoPopup>();
            popup.SetData(ScriptLocalization.Get("Review_Message"));
            popup.SetCallback(() =>
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        Application.OpenURL(TBVariable.PlayStoreURL);
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        Application.OpenURL(TBVariable.AppStoreURL);
                        break;
                }
            });
        }
    }

    #region Server backup
    /// <summary>
    /// Backs the player's data up on the server under TBVariable.userId, stamped with the current
    /// play time, when signed in. saveGameData: save the running round into the data first
    /// (purchases pass it, as the store can open over a round). The second flag is false in every
    /// call, so nothing here depends on it.
    /// </summary>
    public void ExportDataToServer(bool saveGameData = false, bool unused = false)
    {
        if (!UM_GameServiceManager.Instance.IsConnected)
        {
            return;
        }

        if (saveGameData && WindowStack.Count > 0)
        {
            TBGameDataManager.instance.SaveData();
        }

        TBVariable.playTime = Timef.time;

        Dictionary<string, object> datas = new Dictionary<string, object>();
        datas.Add("TBVariable", TBVariable.ExportData());
        datas.Add("CatTable", CatTable.ExportData());
        datas.Add("TBGameDataManager", TBGameDataManager.instance.ExportData());

        RalvarenWebRequest.ExportUserData(new JSONObject(datas).ToString());
    }

    /// <summary>
    /// On sign-in the server backup replaces the local data when it was played later.
    /// </summary>
    private void OnPlayerConnected()
    {
        RalvarenWebRequest.ImportUserData((success, info, detail) =>
        {
            if (success && !string.IsNullOrEmpty(detail))
            {
                JSONObject data = new JSONObject(detail);
                JSONObject variable = data.GetJSONObject("TBVariable");

                TBVariable.SetSeverPlayTime(variable);

                if (TBVariable.severPlayTime > TBVariable.playTime)
                {
                    TBVariable.ImportData(variable);
                    CatTable.ImportData(data.GetJSONObject("CatTable"));
                    TBGameDataManager.instance.ImportData(data.GetJSONObject("TBGameDataManager"));
                }
            }

            // The title shows what signing in changes: the rank line, the mail badge, hot time.
            GameObject title = FindWindow(TBWindowType.Title);
            if (title != null)
            {
                title.GetComponent<TBTitle>().ApplyUI();
            }
        });
    }
    #endregion
}

/*
 * A scene-wide singleton that builds window prefabs under the MainUI Panel, keeps a list of open
 * windows and controls a shared curtain and the input layers the UI camera accepts. Adding a
 * window hides the others and appends it, and removing one shows the new last entry. Curtain
 * requests are counted: the first creates the curtain, and it is destroyed only when the count is
 * back to zero and no window is open. lastLayer holds the layers to restore when the loading
 * window hides. Each Show method instantiates a prefab and usually hands its arguments to that
 * window controller's Load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindowsManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one every caller reaches.
    /// </summary>
    public static WindowsManager instance {get; private set;}
    /// <summary>
    /// Ordered oldest to newest; the last entry is the one ShowLastOpened brings back.
    /// </summary>
    private readonly List<WindowController> openedWindows = new List<WindowController>();
    public List<WindowController> OpenedWindows{
        get {return openedWindows;}
    }
    private GameObject curtain;
    /// <summary>
    /// Counts CloseTheCurtain calls not yet matched by OpenTheCurtain, floored at zero; dropping
    /// entries from the list also lowers it.
    /// </summary>
    public int curtainCounter = 0;
    [SerializeField] private GameObject curtainPrefab;

    private LoadingWindowController loading;

    /// <summary>
    /// Cleared by the first ShowAdditionalMoves call; nothing in this class sets it back.
    /// </summary>
    public bool canShowAdditionalMovesWindow = true;

    /// <summary>
    /// The layers HideLoadingCorountine restores after the loading window; updated by
    /// SetDefaultInputLayers and by both curtain methods.
    /// </summary>
    private string[] lastLayer = new string[] { "UI", "Windows" };

    void Awake()
    {
        instance = this;
    }

    public void SetDefaultInputLayers()
    {
        string[] layers = { "UI", "Windows" };
        LockForLayers(layers);
        this.lastLayer = layers;
    }

    public void AddOpenedWindow(WindowController window)
    {
        // Destroyed entries are pruned and every remaining window is hidden before the new one is
        // appended, so only the newest stays visible.
        RemoveNullWindow();
        HideAllOpened();
        openedWindows.Add(window);
    }

    public void RemoveNullWindow()
    {
        for (int i = 0; i < openedWindows.Count; i++)
        {
            // Unity's overloaded == reports destroyed objects as null. The i-- after RemoveAt
            // rechecks the entry that slid into slot i, and each removed entry also takes one off
            // curtainCounter.
            if (openedWindows[i] == null)
            {
                openedWindows.RemoveAt(i);
                i--;
                if (curtainCounter > 0)
                {
                    curtainCounter--;
                }
            }
        }
    }

    /// <summary>
    /// Forgets every window without closing or destroying it and clears the quit-confirm flag.
    /// </summary>
    public void RemoveAllWindow()
    {
        Main.instance.shownQuitConfirm = false;
        for (int i = 0; i < openedWindows.Count; i++)
        {
            // With i starting at 0, RemoveAt followed by i-- removes slot 0 on every pass until
            // the list is empty; each entry lowers curtainCounter by one, down to zero.
            openedWindows.RemoveAt(i);
            i--;
            if (curtainCounter > 0)
            {
                curtainCounter--;
            }
        }
    }

    public void HideAllOpened()
    {
        foreach(WindowController openedWindow in openedWindows)
        {
            openedWindow.Hide();
        }
    }

    public void CloseAllOpened()
    {
        // The pass count is fixed at the starting Count, and each pass closes whatever is first in
        // the list at that moment.
        for(int i = openedWindows.Count; i > 0; i--)
        {
            var tempWindow = openedWindows[0];
            tempWindow.Close(true);
        }
    }

    public void RemoveOpenedWindow(WindowController window)
    {
        // After the removal the new last window is shown, or the curtain count is cleared if none
        // remain.
        openedWindows.Remove(window);
        ShowLastOpened();
    }

    public void ShowLastOpened()
    {
        RemoveNullWindow();
        if(openedWindows.Count > 0)
        {
            WindowController windowController = openedWindows[openedWindows.Count - 1];
            windowController.Show();
        }
        else
        {
            // With no windows left, pending curtain requests are dropped, so the next
            // OpenTheCurtain can destroy the curtain.
            curtainCounter = 0;
        }
    }

    public void CloseTheCurtain(GameObject parent)
    {
        // The count rises even when the curtain already exists, so every call needs its own
        // OpenTheCurtain.
        curtainCounter++;

        if (curtain != null)
        {
            return;
        }

        // The curtain sits at z -15 and is scaled by 1000 to cover the parent. It goes on the
        // Windows layer, and input is then limited to that layer so the UI underneath stops
        // receiving events.
        curtain = PrefabHelper.InstantiatePrefab(curtainPrefab, parent, false);
        curtain.transform.localPosition = new Vector3(0, 0, -15);
        curtain.transform.localScale = new Vector3(1000, 1000, 1);
        curtain.layer = LayerMask.NameToLayer("Windows");
        LockForLayers(new string[] { "Windows" });

        this.lastLayer = new string[] { "Windows" };
    }

    /// <summary>
    /// Example: two CloseTheCurtain calls make the count 2. The first OpenTheCurtain drops it to 1
    /// and returns. The second drops it to 0 and, if no window is open, destroys the curtain and
    /// limits input to the UI layer.
    /// </summary>
    public void OpenTheCurtain()
    {
        if (curtainCounter > 0)
        {
            curtainCounter--;
        }

        if (curtainCounter > 0)
        {
            return;
        }

        if (openedWindows.Count > 0)
        {
            return;
        }

        if (curtain != null)
        {
            Destroy(curtain);
            curtain = null;
            // Only "UI" is restored here, not the pair "UI" and "Windows" that
            // SetDefaultInputLayers sets.
            LockForLayers(new string[] { "UI" });

            this.lastLayer = new string[] { "UI" };
        }
    }

    /// <summary>
    /// A null array is logged and ignored. Otherwise the layer names are logged, and the event mask
    /// of the UICamera under the object named "Camera" is set to those layers only.
    /// </summary>
    public void LockForLayers(string[] layers)
    {
        if (layers == null)
        {
            Debug.Log("Layers array is null!!");
            return;
        }
        string s = "Layer for input: ";

        foreach (string layer in layers)
        {
            s += layer + "; ";
        }

        Debug.Log(s);

        UICamera uiCamera = GameObject.Find("Camera")
            .GetComponentInChildren<UICamera>();

        uiCamera.eventReceiverMask = LayerMaskExtensions.Create(layers);
    }

    /// <summary>
    /// Instantiates the prefab at the given path under the MainUI Panel; returns null when MainUI
    /// has no child named Panel.
    /// </summary>
    private GameObject ShowWindow(string windowPrefabPath)
    {
        GameObject mainUI = GameObject.FindGameObjectWithTag("MainUI");

        if (mainUI.transform.Find("Panel"))
        {
            GameObject rootUITransform = mainUI.transform.Find("Panel").gameObject;
            GameObject windowObject = PrefabHelper.InstantiatePrefab(windowPrefabPath, rootUITransform, false);
            return windowObject;
        }
        return null;
    }

    /// <summary>
    /// Like ShowWindow, but the path comes from GetWindowPath. For example, "LevelWin" becomes
    /// "Windows/WindowLevelWin" and "Bank/WindowBank" becomes "Windows/WindowBank/WindowBank".
    /// </summary>
    private GameObject ShowWindowNew(string windowName)
    {
        GameObject mainUI = GameObject.FindGameObjectWithTag("MainUI");

        if (mainUI.transform.Find("Panel"))
        {
            GameObject rootUITransform = mainUI.transform.Find("Panel").gameObject;
            string windowPrefabPath = GetWindowPath(windowName);
            GameObject windowObject = PrefabHelper.InstantiatePrefab(windowPrefabPath, rootUITransform, false);
            return windowObject;
        }
        return null;
    }

    public void ShowBulbulyator()
    {
        ShowWindow("Windows/WindowBulbulyator");
    }

    public void ShowBank()
    {
        ShowWindowNew("Bank/WindowBank");
    }

    public void ShowLevelWin(LevelData levelData, LevelLibItem nextLevel, bool firstWin)
    {
        GameObject windowObject = ShowWindowNew("LevelWin");
        LevelWinWindowController windowController =
            windowObject.GetComponent<LevelWinWindowController>();
        windowController.Load(levelData, nextLevel, firstWin);
    }

    public void ShowDailyTaskLevelWin(LevelData levelData, int taskNum)
    {
        GameObject windowObject = ShowWindowNew("DailyTaskLevelWin");
        DailyTaskLevelWinWindowController windowController =
            windowObject.GetComponent<DailyTaskLevelWinWindowController>();
        windowController.Load(levelData, taskNum);
    }

    public void ShowLevelFail(LevelData levelData)
    {
        GameObject windowObject = ShowWindowNew("LevelLost");
        LevelFailWindowController windowController = windowObject.GetComponent<LevelFailWindowController>();

        // A prefab without this controller is logged as an error, and neither Load nor the
        // daily-quest mode is applied.
        if (windowController == null)
        {
            Debug.LogError("There is no window controller!");
            return;
        }

        windowController.Load(levelData);

        if (DailyBonus.Instance.IsLoadedLevelForDailyTask)
        {
            windowController.SetDailyQuestMode(DailyBonus.Instance.currentTaskNumber);
        }
    }

    public void ShowAdditionalMoves(LevelData levelData, BoostLibItem boost = null, Action action = null)
    {
        // Only the first call builds the window; later calls do nothing until the public flag is
        // set back to true from outside.
        if (canShowAdditionalMovesWindow)
        {
            canShowAdditionalMovesWindow = false;
            GameObject windowObject = ShowWindow("Windows/WindowAdditionalMoves");
            AdditionalMovesWindowController windowController =
                windowObject.GetComponent<AdditionalMovesWindowController>();
            windowController.Load(levelData, boost, action);
        }
    }

    public void ShowHelpScene()
    {
        ShowWindow("Windows/HelpPanel");
    }

    public void ShowTutorialHelp(int scenarioId, Action callback)
    {
        GameObject windowObject = ShowWindowNew("TutorialHelp");
        windowObject.GetComponent<TutorialHelpWindowController>().Load(scenarioId, callback);
    }

    public void ShowDailyBonus()
    {
        ShowWindow("Windows/WindowDailyBonus");
    }

    public void ShowRateApp(Action onRateDoneCallback = null)
    {
        ShowWindow("Windows/WindowRateApp")
            .GetComponent<RateAppWindowController>().Load(onRateDoneCallback);
    }

    public void ShowWeeklyInvite(Action inviteCallback)
    {
        GameObject windowObject = ShowWindowNew("WeeklyInvite");
        var windowController = windowObject.GetComponent<WeeklyInviteWindowController>();

        windowController.Load(inviteCallback);
        windowController.Open(true);
    }

    public void ShowBonusReceived(Drops drops, Action confirmCallback)
    {
        GameObject windowObject = ShowWindowNew("BonusReceived");
        var windowController = windowObject.GetComponent<BonusReceivedWindowController>();

        windowController.Load(drops, confirmCallback);
        windowController.Open(true);
    }

    public void ShowNoLives()
    {
        // With full lives an alert replaces the no-lives window.
        if(UserData.instance.life.isFull)
        {
            ShowAlert(
                LocaleManager.instance.GetItem("live-full-alert-title"),
                LocaleManager.instance.GetItem("live-full-alert-msg"),
                true);
            return;
        }

        GameObject windowObject = ShowWindow("Windows/WindowNoLives");
        NoLivesWindowController windowController = windowObject.GetComponent<NoLivesWindowController>();
        windowController.Load();
    }

    public void ShowOpenTale( int tale )
    {
        GameObject windowObject = ShowWindowNew ("OpenTale" );
        var windowController = windowObject.GetComponent<OpenTaleController> ();
        windowController.Load (tale);
        windowController.Open (true);
    }

    public void ShowAlert(string title, string text, bool fullLifes = false, Action callback = null)
    {
        GameObject windowObject = ShowWindowNew("Alert");
        AlertWindowController windowController = windowObject.GetComponent<AlertWindowController>();
        windowController.Load(title, text, fullLifes, callback);
        windowController.Open(true);
    }

    /// <summary>
    /// windowName picks the prefab, "Confirm" by default giving "Windows/WindowConfirm", and that
    /// prefab must carry a ConfirmWindowController.
    /// </summary>
    public void ShowConfirm(string title, string text, Action okCallback = null, Action cancelCallback = null, string windowName = "Confirm")
    {
        GameObject windowObject = ShowWindowNew(windowName);
        ConfirmWindowController windowController = windowObject.GetComponent<ConfirmWindowController>();
        windowController.Load(title, text, okCallback, cancelCallback);
        windowController.Open(true);
    }

    public void ShowWindowBoostBuy(int boostId, Action okCallBack, Action cancelCallBack)
    {
        GameObject windowObject = ShowWindowNew("LevelBuyBoost");
        LevelBuyBoostController windowController = windowObject.GetComponent<LevelBuyBoostController>();
        windowController.Load(boostId, okCallBack, cancelCallBack);
    }

    public void ShowFreeMoves(LevelData levelData, bool isTurn, Action action)
    {
        GameObject windowObject = ShowWindowNew("FreeMoves");
        FreeMovesWindowController windowController =
            windowObject.GetComponent<FreeMovesWindowController>();
        windowController.Load(levelData, isTurn, action);
    }

    public void ShowSettings()
    {
        ShowWindow("Windows/WindowSettings");
    }

    public void ShowMarket(int boostId = 0, Action callBack = null)
    {
        GameObject windowObject = ShowWindow("Windows/Market/WindowMarket");
        MarketController windowController = windowObject.GetComponent<MarketController>();

        windowController.Load(boostId, callBack);
        windowController.Open(true);
    }

    public void ShowNotification()
    {
        ShowWindow("Windows/WindowNotification");
    }

    public void ShowNotificationWindow(Action okCallback, Action cancelCallback = null)
    {
        GameObject windowObject = ShowWindow("Windows/NotificationWindow");
        ConfirmWindowController windowController = windowObject.GetComponent<ConfirmWindowController>();
        windowController.Load(LocaleManager.instance.GetItem("notification-window-title"),
            LocaleManager.instance.GetItem("notification-window-desc"), 
            okCallback, cancelCallback);
        windowController.Open(true);
    }

    public void ShowAuth(Action<bool, string> successCallback = null, Action<bool> failCallback = null, Action cancelCallback = null)
    {
        GameObject windowObject = ShowWindowNew("Auth");
        AuthWindowController windowController = windowObject.GetComponent<AuthWindowController>();
        windowController.Load(successCallback, failCallback, cancelCallback);
        windowController.Open(true);
    }

    public void ShowAuth2(Action successCallback = null, Action failCallback = null, Action cancelCallback = null)
        {
            GameObject windowObject = ShowWindowNew("Auth2");
            Auth2WindowController windowController = windowObject.GetComponent<Auth2WindowController>();
            windowController.Load(successCallback, failCallback, cancelCallback);
            windowController.Open(true);
        }

    /// <summary>
    /// Uses the same AuthWindowController and callback shapes as ShowAuth, with the Auth3 prefab.
    /// </summary>
    public void ShowAuth3(Action<bool, string> successCallback = null, Action<bool> failCallback = null, Action cancelCallback = null)
        {
            GameObject windowObject = ShowWindowNew("Auth3");
            AuthWindowController windowController = windowObject.GetComponent<AuthWindowController>();
            windowController.Load(successCallback, failCallback, cancelCallback);
            windowController.Open(true);
        }

    /// <summary>
    /// There is no Open call here: WindowSpecialOfferController opens itself from Start, and Load
    /// only stores the callback before that.
    /// </summary>
    public void ShowOffer(Action<bool> callback)
    {
        GameObject windowObject = ShowWindow("Windows/WindowSpecialOffer");
        WindowSpecialOfferController windowController = windowObject.GetComponent<WindowSpecialOfferController>();
        windowController.Load(callback);
    }

    public void ShowNews(string newsUrl)
    {
        GameObject windowObject = ShowWindowNew("News");
        NewsWindowController windowController = windowObject.GetComponent<NewsWindowController>();
        windowController.Load(newsUrl);
    }

    public void ShowError(string title, string text, Action callback = null)
    {
        GameObject windowObject = ShowWindow("Windows/ErrorWindow");
        ErrorWindowController windowController = windowObject.GetComponent<ErrorWindowController>();
        windowController.Load(title, text, callback);
        windowController.Open(true);
    }

    public void ShowAbortLevel()
    {
        ShowWindow("Windows/WindowLevelAbort");
    }

    public void ShowLevelLost()
    {
        ShowWindow("Windows/WindowLevelLost");
    }

    public void ShowNoMoves()
    {
        ShowWindow("Windows/WindowNoMoves");
    }

    public void ShowInvite(Action successCallback = null, Action failCallback = null, Action cancelCallback = null)
    {
        GameObject windowObject = ShowWindowNew("Invite");
        InviteWindowController windowController = windowObject.GetComponent<InviteWindowController>();
        windowController.Load(successCallback, failCallback, cancelCallback);
    }

    public void ShowSpell(BoostLibItem boost, Action confirmCallback = null)
    {
        GameObject windowObject = ShowWindowNew("Spell");
        SpellWindowController windowController = windowObject.GetComponent<SpellWindowController>();
        windowController.Load(boost, confirmCallback);
    }

    public void ShowPurchase()
    {
        ShowWindow("Windows/PurchaseWindow");
    }

    /// <summary>
    /// The landscape flag picks between two promo prefabs.
    /// </summary>
    public void ShowPromo(bool landscape)
    {
        ShowWindow(landscape ? "Windows/WindowPromoLandscape" : "Windows/WindowPromoPortrait");
    }

    public void ShowTest()
    {
        GameObject windowObject = ShowWindowNew("Test");
        PromoWindowController windowController = windowObject.GetComponent<PromoWindowController>();

        if (windowController == null)
        {
            Debug.Log("@@@@@@@@@@@@@@@ NULL");
            return;
        }

        windowController.Load("TITLE", "TEXT");
    }

    public void ShowVKBanner()
    {
        ShowWindow("Windows/WindowVKBanner");
    }

    public void ShowPresents()
    {
        ShowWindow("Windows/WindowPresents");
    }

    public void ShowFrineds()
    {
        ShowWindow("Windows/WindowFriends");
    }

    public void ShowAllFrineds()
    {
        ShowWindow("Windows/WindowAllFriends");
    }

    public void ShowDiary()
    {
        ShowWindow("Windows/WindowDiary");
    }

    public void ShowPrestartLevel(LevelData data, Action callback = null)
    {
        GameObject windowObject = ShowWindowNew("LevelConditions");
        PrestartLevelWindowController windowController = windowObject.GetComponent<PrestartLevelWindowController>();
        windowController.Load(data, callback);
    }

    public void ShowAskBoost(BoostItemController boostItem)
    {
        GameObject windowObject = ShowWindow("Windows/WindowAskBoost");
        AskBoostWindowController windowController = windowObject.GetComponent<AskBoostWindowController>();
        windowController.Load(boostItem);
    }

    public void ShowJoinGroup()
    {
        ShowWindow("Windows/WindowJoinGroups");
    }

    /// <summary>
    /// The loading controller is created once and reused. Input is limited to the Loading layer,
    /// and lastLayer is left alone so HideLoading can restore the earlier layers.
    /// </summary>
    public void ShowLoading()
    {
        if (this.loading == null)
        {
            this.loading = ShowWindow("Windows/WindowLoading").GetComponent<LoadingWindowController>();
        }
        LockForLayers(new string[] { "Loading" });
    }

    public void HideLoading(bool forced = true)
    {
        // The caller's forced value is always passed, so the coroutine's own default of false
        // never applies through here.
        StartCoroutine(HideLoadingCorountine(forced));
    }

    private IEnumerator HideLoadingCorountine(bool forced = false)
    {
        // Closing waits for the end of the current frame.
        yield return new WaitForEndOfFrame();

        if (this.loading != null)
        {
            this.loading.Close(forced);
        }
        // lastLayer is restored even when no loading window exists.
        LockForLayers(this.lastLayer);
    }

    public void ShowAuthorize()
    {
        ShowWindow("Windows/WindowAuthorize");
    }

    public void ShowFriends(Action onCloseCallback, Action<string, FriendsWindowController> onClickCallback)
    {
        GameObject windowObject = ShowWindow("Windows/WindowFriends");
        FriendsWindowController windowController = windowObject.GetComponent<FriendsWindowController>();
        windowController.Load(onCloseCallback, onClickCallback);
    }

    public void ShowPopup(string text)
    {
        GameObject windowObject = ShowWindow("Windows/WindowPopup");
        WindowPopupController windowController = windowObject.GetComponent<WindowPopupController>();
        windowController.Load(text);
    }

    public void ShowReturnFriend()
    {
        ShowWindow("Windows/WindowReturnFriend");
    }

    public void ShowCloudProgress(string[] localArgs, string[] cloudArgs)
    {
        GameObject windowObject = ShowWindow("Windows/WindowCloud");
        CloudWindowController windowController = windowObject.GetComponent<CloudWindowController>();
        windowController.Load(localArgs, cloudArgs);
    }

    /// <summary>
    /// Joins the fixed "Windows/Window" prefix with the name, with no separator added.
    /// </summary>
    private static string GetWindowPath(string windowName)
    {
        const string windowPrefix = "Windows/Window";

        return windowPrefix + windowName;
    }

    public void ShowSupersaleOffer(Action onClose)
    {
        GameObject windowObject = ShowWindow("Windows/WindowSupersaleOffer");
        WindowSupersaleOfferController windowController = windowObject.GetComponent<WindowSupersaleOfferController>();
        // Show both stores the callback and opens the window, so no separate Open call is needed.
        windowController.Show(onClose);
    }

    public void ShowIntegrationWindow(string integrationTextId)
    {
        GameObject windowObject = ShowWindow("Windows/WindowIntegration");
        WindowIntegrationController windowController = windowObject.GetComponent<WindowIntegrationController>();
        // The text id is loaded before Show so the window has its content when it appears.
        windowController.Load(integrationTextId);
        windowController.Show();
    }

    public void ShowIntegrationRewardWindow()
    {
        GameObject windowObject = ShowWindow("Windows/WindowIntegrationReward");
        IntegrationRewardController windowController = windowObject.GetComponent<IntegrationRewardController>();
        // Passes whatever integration IntegrationsManager holds as current at this moment.
        windowController.Load(IntegrationsManager.Instance.currentIntegration);
        Debug.Log("show integration reward window");
        windowController.Show();
    }
}

/*
 * Drives the help scene's header: settings, back, bank and lives buttons, money and life labels
 * bound to UserData events, and a life-timer label. Each orientation update hides the previous
 * layout root, activates the portrait or landscape root, and has that root's HelpPanel restore the
 * saved page. Back shows the splash, clears isShowHelp, re-enables TouchZoom and TouchMove,
 * destroys this object and hides the splash.
 */
using UnityEngine;

public class HelpUI : BaseUI 
{
    [SerializeField] GameObject landscapeUI, portraitUI;
    HelpPanel helpPanel;
    GameObject currentUI;

    [SerializeField] GameObject settingsBtn;
    [SerializeField] GameObject backBtn;
    [SerializeField] GameObject moneyBtn;
    [SerializeField] GameObject livesBtn;
    [SerializeField] UILabel moneyCountLabel;
    [SerializeField] UILabel lifeCountLabel;
    [SerializeField] UILabel lifeTimeLabel;

    protected override void Awake()
    {
        base.Awake();
        UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
        UIEventListener.Get(backBtn).onClick += OnBackClick;
        UIEventListener.Get(moneyBtn).onClick += OnMoneyClick;
        UIEventListener.Get(livesBtn).onClick += OnLivesClick;
        // Runs in Awake so that a layout root and its HelpPanel are active before Start.
        UpdateOrientation(Screen.orientation);
    }

    protected override void Start()
    {
        base.Start();

        UserData.instance.money.onMoneyChange += OnMoneyChange;
        OnMoneyChange();

        UserData.instance.life.onLifesChange += OnLifesChange;
        OnLifesChange();

        UpdateLifeTime();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UserData.instance.money.onMoneyChange -= OnMoneyChange;
        UserData.instance.life.onLifesChange -= OnLifesChange;
    }

    protected override void UpdateOrientation(ScreenOrientation newOrientation)
    {
        if (currentUI != null)
        {
            // Only one root stays active; both panels share the static page x, so the page carries
            // over between them.
            currentUI.SetActive(false);
        }

        GameObject newUI;
        if (Screen.orientation == ScreenOrientation.Portrait  || 
            Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            newUI = portraitUI;
        }
        else
        {
            newUI = landscapeUI;
        }
        newUI.SetActive(true);
        helpPanel = newUI.GetComponent<HelpPanel>();
        // Moves the newly active panel to the last snapped page.
        helpPanel.UpdateOrientation();

        currentUI = newUI;
    }

    void OnSettingsClick(GameObject btn)
    {
        WindowsManager.instance.ShowSettings();
    }

    void OnBackClick(GameObject btn)
    {
        SceneManager.instance.ShowSplash();
        HelpUI.isShowHelp = false;
        TouchZoom.touchAvailable = true;
        TouchMove.touchAvailable = true;
        // Deactivated first so it disappears at once, since Destroy takes effect later in the
        // frame.
        gameObject.SetActive(false);
        Destroy(gameObject);
        SceneManager.instance.HideSplash();

    }

    void OnMoneyClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank);
    }

    void OnLivesClick(GameObject btn)
    {
        WindowsManager.instance.ShowNoLives();
    }

    void OnLifesChange()
    {
        lifeCountLabel.text = UserData.instance.life.count + "/" + UserData.instance.life.maxCount;
    }

    void OnMoneyChange()
    {
        var currencyLibItem = CurrencyLibrary.instance.GetItem(2);
        moneyCountLabel.text = UserData.instance.money.GetCount(currencyLibItem).ToString();
    }

    void UpdateLifeTime()
    {
        // While lives are not full, it slides the label's parent toward (100, 0, 0), shows the
        // time to the next life, and repeats through this.Invoke. Once lives are full, it tweens
        // to (100, 70, 0), shows the "lives-are-full" text, and stops repeating.
        if (!UserData.instance.life.isFull)
        {
            var tween = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();
            tween.to = new Vector3(100,0,0);
            tween.PlayForward();
            int time = UserData.instance.life.GetTimeToNextAutoIncrement();
            lifeTimeLabel.text = ZalmeNex.PFExtension.SecondsToTime(time, false, true, true);
            this.Invoke(1, UpdateLifeTime);
        }else
        {
            var tween = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();
            tween.to = new Vector3(100,70,0);
            tween.PlayForward();
            lifeTimeLabel.text = LocaleManager.instance.GetItem("lives-are-full");
            
        }
    }
    /// <summary>
    /// Static so it can be read without an instance; OnBackClick clears it.
    /// </summary>
    public static bool isShowHelp = false;
}

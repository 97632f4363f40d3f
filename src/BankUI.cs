/*
 * Runs the bank screen. It builds one item view per entry from BankLibrary's usual list. It shows
 * gold and life counts, which refresh through UserData change events, and a countdown to the next
 * life that ticks until lives are full. Buttons lead to the map, the bank window (only when the
 * network is up) and the no-lives window. Start adds the event handlers and OnDestroy removes
 * them.
 */
using System;

using UnityEngine;

using ZalmeNex;

public class BankUI : BaseUI
{
    [SerializeField] private UITexture back;
    [SerializeField] private GameObject settingsBtn;
    [SerializeField] private GameObject backBtn;
    [SerializeField] private GameObject moneyBtn;
    [SerializeField] private GameObject livesBtn;

    [SerializeField] private UILabel moneyCountLabel;
    [SerializeField] private UILabel lifeCountLabel;

    [SerializeField] private UILabel lifeTimeLabel;

    [SerializeField] private UIGrid grid;

    [SerializeField] private GameObject itemPrefab;

    protected override void Awake()
    {
        base.Awake();

        UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
        UIEventListener.Get(backBtn).onClick += OnBackClick;
        UIEventListener.Get(moneyBtn).onClick += OnMoneyClick;
        UIEventListener.Get(livesBtn).onClick += OnLivesClick;

        UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
    }

    protected override void Start()
    {
        base.Start();

        Load();

        UserData.instance.money.onMoneyChange += OnMoneyChange;
        // Called directly so the label shows the current amount at once, not only after the first
        // change event.
        OnMoneyChange();
        
        UserData.instance.life.onLifesChange += OnLifesChange;
        OnLifesChange();

        UpdateLifeTime();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removing the handlers stops the UserData events from calling into this screen after it
        // is destroyed.
        UserData.instance.money.onMoneyChange -= OnMoneyChange;
        UserData.instance.life.onLifesChange -= OnLifesChange;
    }

    protected override void UpdateOrientation(ScreenOrientation newOrientation)
    {
        base.UpdateOrientation(newOrientation);

        Resize();
    }

    private void Resize()
    {
        FitBack();
    }

    /// <summary>
    /// Makes the background cover the screen. ratio turns pixels into UI units, and the larger of
    /// the two factors is used, so both sides are filled and one may be cropped. E.g. a 1000x500
    /// texture on a screen of 1200x900 units gives 1.2 and 1.8, so 1.8 is used.
    /// </summary>
    private void FitBack()
    {
    	float xScale = (Screen.width * ratio) / back.width;
        float yScale = (Screen.height * ratio) / back.height;

        // Reset first so the factor applies to unit scale rather than piling onto the previous
        // resize.
        back.transform.localScale = Vector3.one;
        back.transform.localScale *= Math.Max(xScale, yScale);
    }

    private void Load()
    {
        foreach (var bankItem in BankLibrary.instance.GetUsual())
        {
            var go = PrefabHelper.InstantiatePrefab(itemPrefab, grid.gameObject, true);
            var goScript = go.GetComponent<BankItemController>();
        }
    }

    private void OnSettingsClick(GameObject btn)
    {

    }

    private void OnBackClick(GameObject btn)
    {
		SceneManager.instance.ShowMap();
    }

    private void OnMoneyClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank);
    }

    private void OnLivesClick(GameObject btn)
    {
        WindowsManager.instance.ShowNoLives();
    }

    private void OnLifesChange()
    {
        lifeCountLabel.text = UserData.instance.life.count + "/" + UserData.instance.life.maxCount;
    }

    private void OnMoneyChange()
    {
        var currencyLibItem = CurrencyLibrary.instance.GetItem(CurrencyType.GOLD);
        moneyCountLabel.text = UserData.instance.money.GetCount(currencyLibItem).ToString();
    }

    private void OnSettingsClick()
    {
        WindowsManager.instance.ShowSettings();
    }

    /// <summary>
    /// While lives are not full, it shows the time to the next life and calls itself again one
    /// second later, which makes the label tick. Once lives are full the chain stops, the localized
    /// full text is shown and the parent is tweened to a different spot.
    /// </summary>
    private void UpdateLifeTime()
    {
        if (!UserData.instance.life.isFull)
        {
            var tween = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();
            tween.to = new Vector3(100, 0, 0);
            tween.PlayForward();

            int lifeTimeSec = UserData.instance.life.GetTimeToNextAutoIncrement();
            lifeTimeLabel.text = lifeTimeSec.SecondsToTime(false, true, true);

            this.Invoke(1f, UpdateLifeTime);
        }
        else
        {
            var tween = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();
            tween.to = new Vector3(100, 70, 0);
            tween.PlayForward();
            lifeTimeLabel.text = LocaleManager.instance.GetItem("lives-are-full");
        }
    }
}

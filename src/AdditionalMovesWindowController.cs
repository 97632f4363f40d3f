/*
 * Offered when a level runs out: the player can buy extra moves, or a timer or bomb boost, with
 * coins, or earn it by watching a rewarded video. Load resolves the boost and its price, checks
 * whether an ad is ready, and opens the window two frames later. Start then shows only one of the
 * buy and video buttons. Both paths end in OnReward, which applies the boost or runs the caller's
 * action, then resumes play. Prices rise with each use on the same level. The counts for this are
 * kept in static fields, so they outlive any single window.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using Assets.Game.Scripts.SocialNetworking;
using System;
using Garmerel.Native.Crossplatform;

public class AdditionalMovesWindowController : WindowController
{
    /// <summary>
    /// dotID of the level whose counts countBoostApply currently holds; NewBoost compares against
    /// it to reset counts on a new level.
    /// </summary>
    public static int levelId = 0;
    /// <summary>
    /// Boost id to number of times that boost was applied on the current level; LoadMarketItem
    /// multiplies it into the price.
    /// </summary>
    public static Dictionary<int, int> countBoostApply;

    [SerializeField] private GameObject closeBtn;
    [SerializeField] private GameObject advBtn;
    [SerializeField] private GameObject buyBtn;
    [SerializeField] private GameObject buyIconMoves;
    [SerializeField] private UILabel buyLabel;
    [SerializeField] private UILabel buyCountLabel;
    [SerializeField] private UILabel title;
    [SerializeField] private UILabel description;
    [SerializeField] private UnityEngine.UI.Text timer;

    private bool isTurn = true;
    private int marketItemPrice;
    private BoostLibItem boostItem;
    private LevelData levelData;
    private System.Action action;
    private int time;
    private bool stopTimer;
    private const int AFTER_INVITE_BOOSTS_COUNT = 3;
    Color initialTimerColor;

    /// <summary>
    /// True when an ad was ready and none was shown yet on this level. OnReward then grants a fixed
    /// 3, and the label shows +3, instead of effectCounter. This happens whichever button pays.
    /// </summary>
    private bool _useAdvBoostReward;

    /// <summary>
    /// Set only in Load from the ad manager's ready flag; Start reads it, so the button choice
    /// depends on Load having run first.
    /// </summary>
    private bool hasMediator;
    protected override void Start()
    {
        base.Start();
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(advBtn).onPress += OnVideoClick;
        UIEventListener.Get(buyBtn).onPress += OnBuyClick;

        // Reduces to !hasMediator || IsAdvShowedOnLevel. Without a ready ad, or once an ad was
        // shown on this level, only the buy button stays. Otherwise only the video button stays.
        if (!hasMediator || (hasMediator && LevelScene.IsAdvShowedOnLevel))
        {
            advBtn.SetActive(false);
        }
        else
        {
            buyBtn.SetActive(false);
        }
    }

    public void Load(LevelData levelData, BoostLibItem boost, System.Action action)
    {
        hasMediator = AdvertisementManager.Instance.CheckReadyFlag();
        if (hasMediator && !LevelScene.IsAdvShowedOnLevel)
        {
            _useAdvBoostReward = true;
        }

        boostItem = boost;
        this.action = action;
        this.isCenter = true;
        this.levelData = levelData;

        // A null boost means extra moves; LoadMarketItem then picks the library item flagged for
        // turns after a loss, or the timer skip on a time level.
        isTurn = boostItem == null;

        // A real boost swaps the moves icon for the bomb icon under the buy button.
        if (boostItem != null)
        {
            buyIconMoves.transform.Find("Bomb").gameObject.SetActive(true);
            buyIconMoves.transform.Find("Turn").gameObject.SetActive(false);
        }
        LoadMarketItem();

        if (boost == null)
        {
            title.text = LocaleManager.instance.GetItem("window-additional-moves-title");
            description.text = LocaleManager.instance.GetItem("window-additional-moves-desc");
        }
        else
        {
            title.text = LocaleManager.instance.GetItem("window-additional-timer-bomb-title");
            description.text = LocaleManager.instance.GetItem("window-additional-timer-bomb-desc");
        }
        // Open is delayed by two end-of-frame yields after the labels are filled.
        StartCoroutine(LoadCoroutine());

    }

    IEnumerator LoadCoroutine()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Open();
    }

    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        // onPress fires on both press and release; acting only on the press keeps each click from
        // running twice.
        if (!isPressed)
        {
            return;
        }
        Close();

        // A friend-asked boost on this level sends the player straight to level fail. Otherwise,
        // the free-moves window is offered only when online, synchronized and not on the Facebook
        // platform. In every other case the level fails.
        if (LevelScene.levelData.boostAsked)
        {
            WindowsManager.instance.ShowLevelFail(levelData);
        }
        else if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable() && SettingsManager.IsSynchronized && PlatformCurrent.GetName() != PlatformFB.name)
        {
            stopTimer = true;
            WindowsManager.instance.ShowFreeMoves(levelData, isTurn, action);
        }
        else
        {
            WindowsManager.instance.ShowLevelFail(levelData);
        }
    }

    private void OnBuyClick(GameObject btn, bool isPressed)
    {
        if (!isPressed)
        {
            return;
        }

        Price price = new Price();
        // Price is built from the name of currency library item 2 and the computed
        // marketItemPrice.
        price.SetManual(CurrencyLibrary.instance.GetItem(2).name, marketItemPrice);
        // If the player's money doesn't cover the price, the bank opens and this window stays
        // open; nothing is charged.
        if (!UserData.instance.money.TestCovers(price))
        {
            stopTimer = true;
            WindowsManager.instance.ShowBank();
        }
        else
        {
            // The purchase is logged to both sinks before the money is subtracted and the boost
            // granted.
            LogTable.AddTransactionBuy(LevelScene.levelLib.id, LogTable.TransactionType.BOOST, boostItem.id, price.count);
            FacebookEventManager.LogMoneySpent(LogTable.TransactionType.BOOST, boostItem.id, price.count);

            UserData.instance.money.SubtractMoney(price);
            OnReward();
        }
    }

    private void OnVideoClick(GameObject btn, bool isPressed)
    {
        DebugLogger.StepTracking("Level", $"OnVideoClick btn {btn} press {isPressed}");
        if (!isPressed)
        {
            return;
        }
        if (hasMediator)
        {
            // Runs only after NetworkChecker confirms a connection. The ad is marked as shown
            // before it plays, so later windows on this level hide the video button. OnReward and
            // VideoFiled are registered as the ad's result callbacks.
            Action check = delegate
            {
                LevelScene.IsAdvShowedOnLevel = true;
                AdvertisementManager.Instance.OnReward = OnReward;
                AdvertisementManager.Instance.OnFiled = VideoFiled;
                AdvertisementManager.Instance.ShowAdvertisement();
            };
            NetworkChecker.CheckConnection(check);
        }
        else
        {
            Debug.Log("#@ShowAdvertisement fail");
        }
    }

    private void VideoFiled()
    {
        WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("error-unity-ads-title"), LocaleManager.instance.GetItem("error-unity-ads"), false, null);
    }

    /// <summary>
    /// Shared end of the buy and video paths. It raises the use count so the next offer on this
    /// level costs more. A null action applies the boost as a restriction boost with 3 or
    /// effectCounter; otherwise the caller's action runs instead.
    /// </summary>
    private void OnReward()
    {
        levelData.useTurns = true;
        if (countBoostApply.ContainsKey(boostItem.id))
        {
            countBoostApply[boostItem.id]++;
        }
        if (action == null)
        {
            levelData.ApplyRestrictionBoost(boostItem, _useAdvBoostReward ? 3 : boostItem.effectCounter);
        }
        else
        {
            action();
        }
        Close();
        // Play resumes only after the window is closed and the primary play loop flag is cleared.
        PlayPanel.instance.isPrimaryPlayLoop = false;
        PlayPanel.instance.ResumeGame();
    }

    protected override void OnClosed()
    {
        base.OnClosed();
        // Lets WindowsManager show this window again once it has closed.
        WindowsManager.instance.canShowAdditionalMovesWindow = true;
    }

    private void LoadMarketItem()
    {
        if (boostItem == null)
        {
            foreach (var item in BoostLibrary.instance.items)
            {
                // With no boost given, the first library item matching the level wins.
                // Turn-limited levels look for isAdditionalTurnsAfterLose; other levels look for
                // isTimerSkip.
                if (levelData.levelLib.restriction.isTurnType ? item.isAdditionalTurnsAfterLose : item.isTimerSkip)
                {
                    boostItem = item;
                    break;
                }
            }
        }
        // NewBoost must run before the price line so countBoostApply has an entry for this boost
        // id.
        NewBoost();
        // Price = base + priceProgress × uses, raised to at least minPrice. For example, base 10,
        // progress 5 and 2 uses give 20; with minPrice 25 the price becomes 25.
        marketItemPrice = boostItem.price.count + (boostItem.priceProgress * countBoostApply[boostItem.id]);
        if (marketItemPrice < boostItem.minPrice)
        {
            marketItemPrice = boostItem.minPrice;
        }
        buyLabel.text = marketItemPrice.ToString();
        buyCountLabel.text = "+" + (_useAdvBoostReward ? 3 : boostItem.effectCounter);

    }

    private void NewBoost()
    {
        // A different level replaces the dictionary with only this boost at 0 uses. On the same
        // level, a missing id is added at 0 and existing counts are kept.
        if (levelId != levelData.levelLib.dotID)
        {
            levelId = levelData.levelLib.dotID;
            Dictionary<int, int> dict = new Dictionary<int, int>();
            dict.Add(boostItem.id, 0);
            countBoostApply = dict;
        }
        else if (!countBoostApply.ContainsKey(boostItem.id))
        {
            countBoostApply.Add(boostItem.id, 0);
        }
    }
}

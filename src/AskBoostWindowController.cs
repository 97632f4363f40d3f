/*
 * Offers a boost during a level in two ways: buying it or asking a friend for it through a social
 * invite. Load resolves the boost and market items. If the level has no friend ready to invite, it
 * shows loading and fetches friends first. Views and button handlers are set up only after that. A
 * successful ask grants one boost and triggers it. A failed ask drops that friend and offers the
 * next one.
 */
using UnityEngine;

using System.Collections.Generic;
using Assets.Game.Scripts.SocialNetworking;
using Garmerel.Native.Crossplatform;

public class AskBoostWindowController : WindowController
{
    [SerializeField] private AskBoostWindowView view;

    private BoostLibItem boostLib;
    private MarketLibItem marketLib;
    private BoostItemController boostItem;

    protected override void Start()
    {
        base.Start();
        Open();
    }

    public void Load(BoostItemController boost)
    {
        this.boostItem = boost;
        LoadLibs(boostItem.boostData.id);
        if (!LevelScene.levelData.HasFriendsForInvite)
        {
            WindowsManager.instance.ShowLoading();
            // LoadAppearence runs once the friend fetch completes and hides the loading indicator
            // itself.
            FriendsManager.Get(true, LoadAppearence);
        }
        else
        {
            LoadViews();
            SetButtons();
        }
    }

    public void LoadAppearence()
    {

        // The invite list is rebuilt only if it is still empty after the fetch; a random friend is
        // then picked for the ask panel.
        if (!LevelScene.levelData.HasFriendsForInvite)
        {
            LevelScene.levelData.LoadFrendsForInvite();
            LevelScene.levelData.TryLoadRandomFriendForInvite();
        }
        LoadViews();
        SetButtons();
        WindowsManager.instance.HideLoading();
    }

    private void LoadLibs(int boostId)
    {
        this.boostLib = BoostLibrary.instance.GetItem(boostId);
        // The market item may come from a market action, and its price and drops drive the buy
        // panel.
        this.marketLib = MarketLibrary.instance.GetItemByBoostIncludingMarketAction(boostId);
    }

    private void LoadViews()
    {
        view.LoadBoostInfo(this.boostLib, this.marketLib);
        this.view.BuyPanel.Load(this.marketLib.price.count.ToString());
        this.view.AskPanel.TryLoad();
    }

    /// <summary>
    /// Handlers are added with +=, so each call to SetButtons adds another listener to each button.
    /// </summary>
    private void SetButtons()
    {
        UIEventListener.Get(view.CloseBtn).onClick += OnCloseClick;
        UIEventListener.Get(view.BuyPanel.ButtonObject).onClick += OnBuyClick;
        UIEventListener.Get(view.AskPanel.ButtonObject).onClick += OnAskClick;
    }

    private void OnBuyClick(GameObject btn)
    {
        // Without enough money, there are two cases. If offline, an internet alert is shown and
        // the method stops. If online, the bank opens. Either way, the window stays open.
        if (!UserData.instance.money.TestCovers(this.marketLib.price))
        {
            if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
            {
                WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("window-error-internet-alert-title"), LocaleManager.instance.GetItem("window-error-internet-alert"), false);
                return;
            }
            WindowsManager.instance.ShowBank();
        }
        else
        {
            // Money is subtracted and drops granted first. Then the spend is logged, the amount is
            // added to the level's spent total, and PlayPanel is told the boost was clicked. The
            // window closes last.
            UserData.instance.money.SubtractMoney(this.marketLib.price);
            UserData.instance.ApplyDrops(this.marketLib.drops);
            FacebookEventManager.LogMoneySpent(LogTable.TransactionType.BOOST, boostLib.id, this.marketLib.price.count);
            LevelScene.LevelSpent += this.marketLib.price.count;
            PlayPanel.instance.OnBoostClick(boostItem);
            this.Close();
        }
    }

    private void OnAskClick(GameObject btn)
    {
        // Runs only after NetworkChecker confirms a connection.
        System.Action action = () =>
        {
            // Unsynchronized players are sent to sign-in instead. This window closes first. When
            // sign-in reports back, the level's reauthorize logic runs.
            if (!SettingsManager.IsSynchronized)
            {
                OnCloseClick(null);
                // The dotID is captured now, so the sign-in callback uses this level's id.
                int currentLvlDotId = LevelScene.levelLib.dotID;
                var synced = new System.Action<bool, string>((bool a, string b) =>
                {
                    LevelScene.OnLevelReauthorizeLogic(currentLvlDotId);
                });
                WindowsManager.instance.ShowAuth3(synced);
                return;
            }
            // At or above the daily request limit, the ask stops with an alert.
            if (UserData.instance.sendRequestCount >= Controls.instance.sendRequestLimit)
            {
                WindowsManager.instance.ShowAlert(
                    LocaleManager.instance.GetItem("daily-virality-limited-title"),
                    LocaleManager.instance.GetItem("daily-virality-limited-desc"),
                    false);
                return;
            }
            //Get friends to ask
            if (!LevelScene.levelData.HasFriendsForInvite)
            {
                WindowsManager.instance.ShowLoading();
                FriendsManager.Get(true, TryLoadInviteFriend);
            }
            else
            {
                TryLoadInviteFriend();
            }
        };
        NetworkChecker.CheckConnection(action);
    }

    /// <summary>
    /// Mirrors LoadAppearence's list loading, then either sends the invite or alerts that no
    /// friends are available.
    /// </summary>
    private void TryLoadInviteFriend()
    {
        if (!LevelScene.levelData.HasFriendsForInvite)
        {
            LevelScene.levelData.LoadFrendsForInvite();
            LevelScene.levelData.TryLoadRandomFriendForInvite();
        }
        WindowsManager.instance.HideLoading();
        if (LevelScene.levelData.HasFriendsForInvite)
        {
            this.InviteFriend();
        }
        else
        {
            WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("no-friends-alert-title"), LocaleManager.instance.GetItem("no-friends-alert-description"), false);

        }
    }

    private void InviteFriend()
    {
        WindowsManager.instance.ShowLoading();

        // The invite message is the wall message of the virality item with type 11.
        ViralityLibItem vilality = ViralityLibrary.instance.GetByType(11);
        BaseFriendData friend = LevelScene.levelData.friendForInvite;

        // Only the first response in the list decides the outcome.
        PlatformCurrent.Invite(vilality.wallMessage, new string[] { friend.SocialId }, (List<SocialResponse> responseList) =>
        {
            if (responseList.Count != 0)
            {
                switch (responseList[0].state)
                {
                    // The friend is removed from the queue and boostAsked is set, which
                    // AdditionalMovesWindowController checks on close. One boost is added and
                    // triggered, the send is logged, and the window closes.
                    case SocialResponseState.Success:
                        {
                            LevelScene.levelData.RemoveCurrentFriendForInvite();
                            LevelScene.levelData.boostAsked = true;
                            UserData.instance.AddBoost(boostLib.id, 1);
                            PlayPanel.instance.OnBoostClick(boostItem);
                            LogTable.AddTransactionVirality(vilality.id, false, UserData.instance.socialID, friend.SocialId, "send");
                            WindowsManager.instance.HideLoading();
                            this.Close();
                        }
                        break;
                    case SocialResponseState.Fail:
                        {
                            // "{friend_name}" in the localized text is replaced by the friend's
                            // first and last name.
                            string friendName = friend.FirstName + " " + friend.LastName;
                            string localStr = LocaleManager.instance.GetItem("friend-disabled-notifications-description");
                            string message = localStr.Replace("{friend_name}", friendName);
                            WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("invite-alert-title"), message, false);

                            // The friend is dropped and the ask panel reloads, so the next attempt
                            // targets another friend while the window stays open.
                            LevelScene.levelData.RemoveCurrentFriendForInvite();
                            this.view.AskPanel.TryLoad();
                            WindowsManager.instance.HideLoading();
                        }
                        break;
                    default:
                        WindowsManager.instance.HideLoading();
                        break;
                }

            }
            else
            {
                WindowsManager.instance.HideLoading();
            }
            responseList.Clear();
        });
    }

    private void OnCloseClick(GameObject btn)
    {
        // Closing also deactivates the first BoostsPanelController found in the scene.
        FindObjectOfType<BoostsPanelController>().UnactiveAll();
        this.Close();
    }
}

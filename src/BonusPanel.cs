/*
 * Runs a bonus panel with three task buttons (sign-in, rate the app, invite a friend) and a reward
 * button. The reward button unlocks only when all three task colliders are off and
 * UserData.instance.bulbulyatorActive is true. Start wires the press handlers, loads goal item 1
 * for the reward drops and the virality item, then CheckTick sets the button states from the saved
 * flags. The invite flow either asks the player to sign in or fetches friends, then FriendsInvite
 * picks random friends until one can be sent a request, and CallBackFriendInvite records the
 * outcome. Pressing the reward grants and logs the drops, saves, and disables the button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class BonusPanel : MonoBehaviour
{

    [SerializeField] GameObject   _authBtn;
    [SerializeField] GameObject   _rateBtn;
    [SerializeField] GameObject   _shareFriends;
    [SerializeField] GameObject   _rewardBtn;
    [SerializeField] UILabel      _coins;

    GameObject _mapUi;

    /// <summary>
    /// Goal library item 1; its drops give the number shown in _coins and are what the reward press
    /// grants.
    /// </summary>
    GoalLibItem _libItem;
    /// <summary>
    /// True only while a sign-in started from the invite button is pending, so that a success also
    /// credits the share task; OnAuthClick and OnSignInFail reset it.
    /// </summary>
    bool _authFromShare = false;

    ViralityLibItem _virLibItem;

    /// <summary>
    /// Limits each share attempt to one fallback request for the full friend list; GetFriends
    /// treats a second exhaustion as an error.
    /// </summary>
    bool _isGetFriends = false;
    /// <summary>
    /// While false on the "ok" platform, requests go through Notification rather than Invite; it is
    /// reset to false at every entry point of the invite flow.
    /// </summary>
    bool _inviteFriend = false;
    /// <summary>
    /// Holds the one friend id of the current request; the success log reads _pids[0].
    /// </summary>
    string[] _pids = new string[]{};
    /// <summary>
    /// Remaining candidates; each picked friend is removed, so recursion through FriendsInvite ends
    /// once the list is empty.
    /// </summary>
    List<JToken> _friends = new List<JToken>();

    void Start() 
    {
        DebugLogger.StartTracking("Bulbulator");

        UIEventListener.Get(_authBtn).onPress        += OnAuthClick;
        UIEventListener.Get(_rateBtn).onPress        += OnRateClick;
        UIEventListener.Get(_shareFriends).onPress   += OnShareFriends;
        UIEventListener.Get(_rewardBtn).onPress      += OnRewardClick;

        _mapUi = GameObject.Find("UI Root");
        _libItem = GoalLibrary.instance.GetItem(1);
        _coins.text = _libItem.drops.GetCurrency2Count().ToString();

        _virLibItem = ViralityLibrary.instance.GetByType(SocialRequestType.horse_bulbulyator);
        // Runs last because it reads the buttons' colliders and the saved flags; tasks already
        // done start disabled with their tick.
        CheckTick();
    }

    /// <summary>
    /// A task counts as done when its collider is off, so a button disabled by DisableButton counts
    /// even before its flag is saved. The reward is enabled only if all three task colliders are
    /// off and bulbulyatorActive is true; otherwise it is greyed out and made unclickable.
    /// </summary>
    void CheckTick()
    {
        if (SettingsManager.IsSynchronized)
        {
            DisableButton(_authBtn);
        }
        if (UserData.instance.appRateDone)
        {
            DisableButton(_rateBtn);
        }
        if (UserData.instance.shareFriendsDone)
        {
            DisableButton(_shareFriends);
        }

        if (
            _shareFriends.GetComponent<Collider>().enabled == false &&
            _rateBtn.GetComponent<Collider>().enabled == false &&
            _authBtn.GetComponent<Collider>().enabled == false &&
            UserData.instance.bulbulyatorActive == true
        )
        {
            EnableButton(_rewardBtn);
        }else
        {
            // The reward is disabled without showing a Tick child, unlike DisableButton.
            _rewardBtn.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, true);
            _rewardBtn.GetComponent<Collider>().enabled = false;
        }
    }

    void OnAuthClick(GameObject btn, bool isPressed)
    {
        // A direct sign-in press clears _authFromShare, so a later success does not also credit
        // the share task.
        if (isPressed) { _authFromShare = false; OnAuth(); }
    }

    void OnSignInSuccess(bool profileChange, string platform)
    {
        DebugLogger.StepTracking("Bulbulator", string.Format("OnSignInSuccess change {0} platform {1}", profileChange, platform));

        // A sign-in started from the invite confirm also completes the share task.
        if (_authFromShare)
        {
            DisableButton(_shareFriends);
            UserData.instance.shareFriendsDone = true;
        }

        DisableButton(_authBtn);
        CheckTick();
        UserData.instance.Save(false);
        SceneManager.instance.ShowMap();
    }

    void OnSignInFail(bool isSyncError)
    {
        DebugLogger.StepTracking("Bulbulator", string.Format("OnSignInFail {0}", isSyncError));
        _authFromShare = false;
    }

    void OnRateClick(GameObject btn, bool isPressed)
    {
        DebugLogger.StepTracking("Bulbulator", string.Format("OnRateClick {0}", isPressed));

        if (isPressed)
        {
            // This callback runs after the rate window finishes; it disables the rate button
            // locally, and CheckTick may then unlock the reward.
            WindowsManager.instance.ShowRateApp(delegate{
                DisableButton(_rateBtn);
                CheckTick();
            });
        }
    }

    void OnShareFriends(GameObject btn, bool isPressed)
    {
        // Reset on every press event, including release.
        _inviteFriend = false;
        DebugLogger.StepTracking("Bulbulator", string.Format("OnShareFriends {0}", isPressed));
        if (isPressed)
        {
            // The rest of the flow runs only when the connection check invokes this delegate.
            NetworkChecker.CheckConnection(delegate()
            {
                // если пользователь не авторизован
                if (!SettingsManager.IsSynchronized)
                {
                    _authFromShare = true;
                    WindowsManager.instance.ShowConfirm(
                        LocaleManager.instance.GetItem("window-auth-title"),
                        LocaleManager.instance.GetItem("window-auth-description"),
                        OnAuth,
                        null,
                        "Confirm"
                    );
                }else{
                    // Allows GetFriends one fallback to the full friend list during this attempt.
                    _isGetFriends = false;
                    WindowsManager.instance.ShowLoading();
                    // The loading window stays open until CallBackFriendInvite or the error branch
                    // of GetFriends hides it.
                    PlatformCurrent.GetFriendsInvite(FriendsInvite);
                }
            });
        }
    }

    /// <summary>
    /// Greys the button out, shows its child named "Tick" (which must exist, or Find returns null),
    /// and turns off the collider; CheckTick reads that collider state as "done".
    /// </summary>
    void DisableButton(GameObject button)
    {
        button.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, true);
        button.transform.Find("Tick").gameObject.SetActive(true);
        button.GetComponent<Collider>().enabled = false;
    }

    /// <summary>
    /// Sets isEnabled as well as the visual state, so the button works again after SetState.
    /// </summary>
    void EnableButton(GameObject button)
    {
        button.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, true);
        button.GetComponent<UIButton>().isEnabled = true;
        button.GetComponent<Collider>().enabled = true;
    }

    void OnRewardClick(GameObject btn, bool isPressed)
    {
        DebugLogger.StepTracking("Bulbulator", string.Format("OnRewardClick {0}", isPressed));
        if (isPressed)
        {
            // Cleared first so that a later CheckTick can no longer re-enable the reward.
            UserData.instance.bulbulyatorActive = false;
            UserData.instance.ApplyDrops(_libItem.drops);

            // Logs one gift transaction per boost item, plus one for the second currency when its
            // count is above zero, with 0 as its item id.
            foreach (BoostDropItem dropItem in _libItem.drops.GetBoostItems())
            {
                LogTable.AddTransactionGifts(LogTable.TransactionType.BULBULATOR, dropItem.libItem, dropItem.count);
            }
            if (_libItem.drops.GetCurrency2Count() > 0)
            {
                LogTable.AddTransactionGifts(LogTable.TransactionType.BULBULATOR, 0, _libItem.drops.GetCurrency2Count());
            }

            UserData.instance.Save(true);
            // With DontRequireReceiver, Unity raises no error when nothing on "UI Root" handles
            // CheckBulbylator.
            _mapUi.SendMessage("CheckBulbylator", SendMessageOptions.DontRequireReceiver);

            string platform = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
            string id = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
            TALTETRA.RequestSync.Default(platform, id);

            // Disabled at once so that repeated presses cannot grant the drops again while the
            // alert is open.
            _rewardBtn.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, true);
            _rewardBtn.GetComponent<Collider>().enabled = false;

            // This alert appears on press only, after the reward is granted.
            WindowsManager.instance.ShowAlert(
                LocaleManager.instance.GetItem("scene-bonus-title"),
                LocaleManager.instance.GetItem("bulbulator-reward-alert"),
                false,
                SceneManager.instance.ShowMap
            );
        }
    }

    void OnAuth()
    {
        DebugLogger.StepTracking("Bulbulator", "OnAuth");
        WindowsManager.instance.ShowAuth3(OnSignInSuccess, OnSignInFail);
    }

    /// <summary>
    /// Picks a random friend, removes them from the list, and sends a request unless that friend
    /// was notified recently; otherwise it recurses on what remains. Example: three candidates, all
    /// notified recently, give three recursive calls and then GetFriends. Because _friends aliases
    /// the argument, RemoveAt also shrinks the caller's list.
    /// </summary>
    void FriendsInvite(List<JToken> friends)
    {
        DebugLogger.StepTracking("Bulbulator", string.Format("FriendsInvite {0}", friends.Count));
        _friends = friends;

        if (_friends.Count > 0)
        {
            // The int overload of Random.Range excludes the maximum, so the index is always valid.
            int indFriend = UnityEngine.Random.Range(0, _friends.Count);
            string friendId = (!SettingsManager.IsPlatform("ok")) ? 
                (string)friends[indFriend]["id"] : (string)friends[indFriend]["uid"];
            string firendName = (string)friends[indFriend]["first_name"] + " " + (string)friends[indFriend]["last_name"];

            _friends.RemoveAt(indFriend);

            // если не отправлялось ранее
            if (
                SettingsManager.IsPlatform(PlatformFB.name) && !IsNotificationFriend(firendName)
                ||
                !SettingsManager.IsPlatform(PlatformFB.name) && !IsNotificationFriend(friendId)
            )
            {
                // Reached only when the friend has no notification within viralityLifetime; on the
                // FB platform the lookup key is the full name, elsewhere the id ("uid" on "ok").
                _pids = new string[]{friendId};

                // Both paths report back through CallBackFriendInvite.
                if (SettingsManager.IsPlatform("ok") == true && !_inviteFriend)
                    PlatformCurrent.Notification(_virLibItem.wallMessage, _pids, CallBackFriendInvite);
                else
                    PlatformCurrent.Invite(_virLibItem.wallMessage, _pids, CallBackFriendInvite);
            }else
            if (_friends.Count > 0)
            {
                FriendsInvite(_friends);
            }else
            {
                // Every candidate was skipped, so fall back to the full friend list.
                _inviteFriend = false;
                GetFriends();
            }
        }else
        {
            _inviteFriend = false;
            GetFriends();
        }
    }

    /// <summary>
    /// The first call in a share attempt requests all friends and feeds them to FriendsInvite. A
    /// second call means that list was also exhausted, so it shows an error instead, which ends the
    /// recursion.
    /// </summary>
    void GetFriends()
    {
        DebugLogger.StepTracking("Bulbulator", string.Format("GetFriends {0}", _isGetFriends));
        if (!_isGetFriends)
        {
            _isGetFriends = true;
            PlatformCurrent.GetFriends(FriendsInvite);
        }else
        {
            WindowsManager.instance.HideLoading();
            WindowsManager.instance.ShowAlert(
                LocaleManager.instance.GetItem("window-error-title"),
                LocaleManager.instance.GetItem("free-moves-not-friends-desc")
            );
        }
    }

    /// <summary>
    /// Returns true when the key has a stored timestamp and the time since it is at most
    /// viralityLifetime. Example: stored 1000, now 1500, lifetime 600 gives 500 ≤ 600, so true. A
    /// key with no entry returns false.
    /// </summary>
    bool IsNotificationFriend(string friendId)
    {
        if (UserData.instance.friendsRequestLife.ContainsKey(friendId))
        {
            int ts = Convert.ToInt32(UserData.instance.friendsRequestLife[friendId]);

            if (ZalmeNex.PFExtension.GetTimestamp() - ts <= Controls.instance.viralityLifetime)
            {
                return true;
            }
        }
        return false;
    }

    // извещения отправлены
    void CallBackFriendInvite(List<SocialResponse> socialResponse)
    {
        // An empty response only hides the loading window. On Success the share task is marked
        // done and saved, the friend is recorded, the button is ticked and the send is logged. On
        // Fail the friend is recorded so they are skipped later, and the next candidate is tried.
        DebugLogger.StepTracking("Bulbulator", string.Format("CallBackFriendInvite {0}", socialResponse.Count));
        if (socialResponse.Count == 0)
        {
            WindowsManager.instance.HideLoading();
        }
        foreach (SocialResponse response in socialResponse)
        {
            switch (response.state)
            {
                // отправлено
                case SocialResponseState.Success:
                UserData.instance.shareFriendsDone = true;
                UserData.instance.Save(true);
                UserData.instance.AddFriendsRequestLife(response.friendId);
                DisableButton(_shareFriends);
                CheckTick();
                LogTable.AddTransactionVirality(_virLibItem.id, false, _pids[0], UserData.instance.socialID, "send");
                WindowsManager.instance.HideLoading();
                    break;
                // отправлять не будет
                case SocialResponseState.Fail:
                UserData.instance.AddFriendsRequestLife(response.friendId);
                FriendsInvite(_friends);
                    break;
                default:
                    WindowsManager.instance.HideLoading();
                    break;
            }
        }
        // Clears the caller's list once every response has been handled.
        socialResponse.Clear();
    }

    void OnDestroy()
    {
        // Closes the tracking session opened in Start.
        DebugLogger.FinishTracking("Bulbulator");
    }
}

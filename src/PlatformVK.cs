/*
 * Connects the game to VK by wrapping the static VKSDK API behind the PlatformBase overrides.
 * Almost every operation first initializes the SDK if needed and, where it checks, logs in before
 * sending its request. Results come back through VKSDK events: a handler is subscribed just before
 * each call and removes itself when it first runs, then passes the result to a callback kept in a
 * field. Because callbacks and parameters live in fields, starting a second call of the same kind
 * before the first finishes replaces the stored callback. Notifications go out one friend at a
 * time, and their results are gathered into a single list.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;

namespace Assets.Game.Scripts.SocialNetworking.VK;

public class PlatformVK : PlatformBase {

    /// <summary>
    /// Platform key that GetName returns and that ChangeProfile stores as the platform setting.
    /// </summary>
    public static string name = "vk";
    /// <summary>
    /// Backing field for the lazily created singleton; it stays null until instance is first read.
    /// </summary>
    private static PlatformVK _instance;
    /// <summary>
    /// The pending callbacks below are kept between the request and the VKSDK event handler that
    /// later consumes them.
    /// </summary>
    private System.Action loginSuccessCallback = null;
    private System.Action loginFailCallback = null;
    private System.Action<List<JToken>> getFriendsCallback = null;
    private System.Action<List<JToken>> inviteFriends = null;
    private List<SocialResponse> _socialResponse = new List<SocialResponse>();
    /// <summary>
    /// Holds the arguments of the notification currently being sent, so it can be resent after a
    /// login finishes.
    /// </summary>
    private string[] notificationParams;
    private System.Action<List<SocialResponse>> notificationCallback = null;
    private string[] wallpostParams = null;
    private System.Action wallPostCallback = null;
    private System.Action<bool> _groupIsMemberCallback = null;

    private System.Action<bool> _joinGroupCallback = null;

    private string _notificationMessage;
    private string[] _friendsId;

    /// <summary>
    /// Index into _friendsId of the friend whose notification is in flight.
    /// </summary>
    private int _id;

    private string appId = "VK_APP_ID";

    //--------------------

    public static PlatformVK instance {
        get{
            // The instance is created on first access and reused after that.
            if (_instance == null) {
                _instance = new PlatformVK();
            }
            return _instance;
        }
    }

    public static PlatformVK Instance => instance;

    //======================================================================================================
    // BASE FUNCTION
    //======================================================================================================

	public override void Init(System.Action callback = null) {
        // Init runs the SDK initialization at most once and then calls callback right away,
        // without waiting for any response.
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        Debug.Log("START LOAD: finish Social VK init");
        if (callback != null) {
            callback();
        }
	}

	protected override void LogIn(System.Action successCallback = null, System.Action failCallback = null) {
        DebugLogger.StepTracking("Authorization", "LogIn VK");
        Debug.Log("VKSDK LogIn");
        loginSuccessCallback = successCallback;
        loginFailCallback = failCallback;

        // The handler is subscribed before Login starts, so the login result is not missed.
        VKSDK.onLoginDone += OnVKLogin;
        if (VKSDK.isInit) {
            // An existing session is logged out first, so Login(true) always starts a new
            // authorization; the other paths call Login(false) and only when not logged in.
            if (VKSDK.IsLogged()) {
                VKSDK.Logout();
            }
            VKSDK.Login(true);
        } else {
            VKSDK.Initialize(appId);
            VKSDK.Login(true);
        }
	}

    private void OnVKLogin(VKSDK.ResponseStatus status) {
        DebugLogger.StepTracking("Authorization", string.Format("OnVKLogin {0}", status));
        // Removing the handler first makes it run once per LogIn, so a later login does not repeat
        // this callback.
        VKSDK.onLoginDone -= OnVKLogin;
        if (status == VKSDK.ResponseStatus.USER_AUTHORIZED) {
            // The settings are updated to VK and this user's id before the success callback runs,
            // so the caller already sees the new profile.
            ChangeProfile();
            if (loginSuccessCallback != null) {
                loginSuccessCallback();
            }
            // Clearing the callback keeps it from firing again on a later login result.
            loginSuccessCallback = null;
        } else {
            if (loginFailCallback != null) {
                loginFailCallback();
            }
            loginFailCallback = null;
        }
    }

	public override void LogOut() {
        DebugLogger.StepTracking("Authorization", "LogOut VK");
		base.LogOut();
		// The SDK is initialized if needed before Logout, as the other entry points do before
		// their SDK calls.
		if (!VKSDK.isInit) {
			VKSDK.Initialize(appId);
		}
		VKSDK.Logout();
	}

	public override string GetName() {
		//--------------------------
		return PlatformVK.name;
		//--------------------------
	}

	public override string GetUserId() {
        // When the SDK has no id yet (null or empty, for example before login), the id saved in
        // settings is returned.
        return string.IsNullOrEmpty(VKSDK.id) ? SettingsManager.GetId() : VKSDK.id;
	}

	public override void ChangeProfile() {
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.platform, GetName());
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.id, GetUserId());
    }

    /// <summary>
    /// Chain: optional login, then OnVKLoginGetMe, then VKSDK.GetMe, then OnGetMe, which fills
    /// UserData and finally calls TryGetFriends.
    /// </summary>
    public override void GetMe() {
        DebugLogger.StepTracking("Authorization", "GetMe VK");
        //-------------------
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        //-------------------
        if (!VKSDK.IsLogged()) {
            VKSDK.onLoginDone += OnVKLoginGetMe;
            VKSDK.Login(false);
        } else {
            VKSDK.onGetMeDone += OnGetMe;
            VKSDK.GetMe();
        }
        //-----------
    }

    private void OnVKLoginGetMe(VKSDK.ResponseStatus status) {
        DebugLogger.StepTracking("Authorization", string.Format("OnVKLoginGetMe {0}", status));
        VKSDK.onLoginDone -= OnVKLoginGetMe;
        if (status == VKSDK.ResponseStatus.USER_AUTHORIZED) {
            VKSDK.onGetMeDone += OnGetMe;
            VKSDK.GetMe();
        } else {
            // When login fails, the profile step is skipped and the base friends handler receives
            // an empty list.
            OnGetAppFriendsDone(new List<JToken>());
        }
    }

    private void OnGetMe(JToken me) {
        DebugLogger.StepTracking("Authorization", "OnGetMe VK");
        VKSDK.onGetMeDone -= OnGetMe;
        // A null token makes the user data load from save and ends the chain without a friends
        // request.
        if (me == null) {
            Debug.Log("LOGIN getMeDone token==null");
            UserData.instance.LoadFromSave(false);
        } else {
            Debug.Log("LOGIN getMeDone token: " + me);
            // The payload is expected as {"response":[{...}]}, with the user in the first element.
            var response = me["response"][0];
            Debug.Log("GET ME DONE SOCIAL ID = " + (string)response["id"]);
			UserData.instance.socialID = (string)response["id"];
			// ChangeProfile is called only when the saved id differs from the fetched one, such as
			// after switching accounts.
			if (SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id) != UserData.instance.socialID) {
				ChangeProfile();
			}
			UserData.instance.firstName = (string)response["first_name"];
            UserData.instance.lastName = (string)response["last_name"];
            UserData.instance.bdate = (string)response["bdate"];
            UserData.instance.sex = (string)response["sex"];
            UserData.instance.avatar = (string)response["photo_50"];
            // The country object may be absent; then "0" is stored instead of a title.
            if (response["country"] != null) {
                UserData.instance.country = (string)response["country"]["title"];
            } else {
                UserData.instance.country = "0";
            }
            Debug.Log("VKSDK TryGetFriends");
            TryGetFriends();
        }
    }

    public override void GetFriends() {
        // Same login-then-request pattern as GetMe, but the result goes to the base
        // OnGetAppFriendsDone instead of a caller callback.
        DebugLogger.StepTracking("Authorization", "OnGetMe VK");
        //-------------------
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        //-------------------
        if (!VKSDK.IsLogged()) {
            VKSDK.onLoginDone += OnVKLoginGetFriends;
            VKSDK.Login(false);
        } else {
			VKSDK.onGetFriendsListDone += VKGetAppFriendsDone;
			// Requests the "request" friend list with the same arguments as the other GetFriends
			// overload; GetFriendsInvite asks for "invite" instead.
			VKSDK.GetFriendsList("request", true, 1000, 0, 1, "name, photo_50, has_mobile");
        }
        //-----------
    }

    private void OnVKLoginGetFriends(VKSDK.ResponseStatus status) {
        DebugLogger.StepTracking("Authorization", string.Format("OnVKLoginGetFriends {0}", status));
        VKSDK.onLoginDone -= OnVKLoginGetFriends;
        if (status == VKSDK.ResponseStatus.USER_AUTHORIZED) {
            VKSDK.onGetFriendsListDone += VKGetAppFriendsDone;
			VKSDK.GetFriendsList("request", true, 1000, 0, 1, "name, photo_50, has_mobile");
        } else {
            OnGetAppFriendsDone(new List<JToken>());
        }
    }

    private void VKGetAppFriendsDone(List<JToken> friends) {
        Debug.Log("VKSDK getAppFriendsDone: " + friends.Count);
        // The handler is removed before the list is forwarded, so one GetFriends call delivers a
        // single result.
        VKSDK.onGetFriendsListDone -= VKGetAppFriendsDone;
        OnGetAppFriendsDone(friends);
    }

    //======================================================================================================
    // METHOD SOCIAL
    //======================================================================================================

    public override void GetFriends(System.Action<List<JToken>> callback) {
        // Stored before any login, because the login handler and the list handler both read it
        // later.
        getFriendsCallback = callback;
        //-------------------
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        //-------------------
        if (!VKSDK.IsLogged()) {
            VKSDK.onLoginDone += OnVKLoginGetFriendsWithCallback;
            VKSDK.Login(false);
        } else {
			VKSDK.onGetFriendsListDone += VKGetAppFriendsDoneWithCallback;
			VKSDK.GetFriendsList("request", true, 1000, 0, 1, "name, photo_50, has_mobile");
        }
        //-----------
    }

    private void OnVKLoginGetFriendsWithCallback(VKSDK.ResponseStatus status) {
        VKSDK.onLoginDone -= OnVKLoginGetFriendsWithCallback;
        if (status == VKSDK.ResponseStatus.USER_AUTHORIZED) {
            VKSDK.onGetFriendsListDone += VKGetAppFriendsDoneWithCallback;
			VKSDK.GetFriendsList("request", true, 1000, 0, 1, "name, photo_50, has_mobile");
        } else {
            // A failed login still calls back, with an empty list, so the caller always gets an
            // answer.
            if (getFriendsCallback != null) {
                getFriendsCallback(new List<JToken>());
            }
            getFriendsCallback = null;
        }
    }

    /// <summary>
    /// Passes the friend list to the stored callback once and then clears it.
    /// </summary>
    private void VKGetAppFriendsDoneWithCallback(List<JToken> friends) {
        VKSDK.onGetFriendsListDone -= VKGetAppFriendsDoneWithCallback;
        if (getFriendsCallback != null) {
            getFriendsCallback(friends);
        }
        getFriendsCallback = null;
    }

    /// <summary>
    /// Unlike GetFriends, this never checks the login state; it requests the "invite" list straight
    /// away.
    /// </summary>
    public override void GetFriendsInvite(System.Action<List<JToken>> getFriends) {
        //-------------------
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        //-------------------
        inviteFriends = getFriends;
        VKSDK.onGetFriendsListDone += OnGetInviteFriends;
		VKSDK.GetFriendsList("invite", true, 1000, 0, 1, "name, photo_50, has_mobile");
    }

    private void OnGetInviteFriends(List<JToken> friends) {
        VKSDK.onGetFriendsListDone -= OnGetInviteFriends;
        Debug.Log("OnGetInviteFriends: " + friends.Count);
        // inviteFriends is not cleared here; the next GetFriendsInvite call replaces it.
        if (inviteFriends != null) {
            inviteFriends(friends);
        }
    }

    public override FriendData GetFriendData(JToken data) {
        // The raw friend token is wrapped unchanged in FriendData.
        return new FriendData(data);
    }

    /// <summary>
    /// Starts a sequential send: the state fields are reset and the first friend is sent;
    /// OnNotificationDone then sends the rest in order.
    /// </summary>
    public override void Notification(string message, string[] friendsId, System.Action<List<SocialResponse>> callBack) {
        //-------------------
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        //-------------------
        _id = 0;
        Debug.Log(string.Format("VKSDK Notification message: {0}", message));
        
        notificationCallback = null;
        notificationCallback = callBack;
        // A fresh list, so results from an earlier batch never mix into this one.
        _socialResponse = new List<SocialResponse>();
        _notificationMessage = message;
        _friendsId = friendsId;
        // friendsId needs at least one element, since index 0 is read without a check.
        SendNotification(_friendsId[_id]);
    }

    private void SendNotification(string friendId) {
        var path = "invite";
        // The path is "request" for a friend found in appFriendsList and "invite" for anyone else,
        // since "invite" is already the default.
        if (FriendsManager.appFriendsList.Contains(FriendsManager.appFriendsList.Find(f => f.SocialId == friendId))) {
            path = "request";
        } else if (FriendsManager.nonAppFriendsList.Contains(FriendsManager.appFriendsList.Find(f => f.SocialId == friendId))) {
            path = "invite";
        }
        // The arguments are saved so OnVkLoginNotification can send the same notification once
        // login succeeds.
        notificationParams = new string[]{_notificationMessage, friendId, path, string.Empty};
        if (!VKSDK.IsLogged()) {
            VKSDK.onLoginDone += OnVkLoginNotification;
            VKSDK.Login(false);
        } else {
            VKSDK.onNotificationDone += OnNotificationDone;
            VKSDK.SendAppNotification(_notificationMessage, friendId, path, string.Empty);
        }
    }

    private void OnVkLoginNotification(VKSDK.ResponseStatus status) {
        VKSDK.onLoginDone -= OnVkLoginNotification;
        if (status == VKSDK.ResponseStatus.USER_AUTHORIZED) {
            VKSDK.onNotificationDone += OnNotificationDone;
            VKSDK.SendAppNotification(notificationParams[0], notificationParams[1], notificationParams[2], notificationParams[3]);
        } else {
            // A failed login ends the batch: the callback gets one Fail entry with an empty
            // friendId, the remaining friends are not sent, and earlier results are dropped.
            if (notificationCallback != null) {
                List<SocialResponse> sResponse = new List<SocialResponse>();
                SocialResponse cancelResponse = new SocialResponse {friendId = string.Empty, state = SocialResponseState.Fail};
                sResponse.Add(cancelResponse);
                notificationCallback(sResponse);
            }
            notificationCallback = null;
        }
    }

    /// <summary>
    /// A response without "ERROR" counts as Success for its UserId; error codes -102 and -105 count
    /// as Cancel, and any other code as Fail.
    /// </summary>
    private void OnNotificationDone(string response) {
        VKSDK.onNotificationDone -= OnNotificationDone;
        if (notificationCallback != null) {
            var jobject = JObject.Parse(response);
            if (jobject["ERROR"] == null) {
                _socialResponse.Add(new SocialResponse { friendId = jobject["UserId"].ToString(), state = SocialResponseState.Success });
            } else {
                string error = jobject["ERROR"]["ErrorCode"].ToString();
                string userID = jobject["ERROR"]["UserId"].ToString();
                if (error == "-102" || error == "-105") {
                    _socialResponse.Add(new SocialResponse { friendId = userID, state = SocialResponseState.Cancel });
                } else {
                    _socialResponse.Add(new SocialResponse { friendId = userID, state = SocialResponseState.Fail });
                }
            }
            
        }
        // Moves on after each response, even with no callback set. Example: with three ids, sends
        // happen at _id 0, 1 and 2; after the third response _id is 3, which equals Length, so the
        // callback gets three entries.
        _id++;
        if (_id < _friendsId.Length) {
            SendNotification(_friendsId[_id]);
        } else if (notificationCallback != null) {
            notificationCallback(_socialResponse);
        }
    }

    /// <summary>
    /// param needs at least four elements, passed in order to VKSDK.WallPost; the callback takes no
    /// arguments, so success and failure both look the same to the caller.
    /// </summary>
    public override void WallPost(string[] param, System.Action callback = null) {
        //-------------------
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        //-------------------
        wallpostParams = param;
        wallPostCallback = callback;
        if (!VKSDK.IsLogged()) {
            VKSDK.onLoginDone += OnVKLoginWallpost;
            VKSDK.Login(false);
        } else {
            VKSDK.onWallPostDone += WallPostDone;
            VKSDK.WallPost(param[0], param[1],param[2],param[3]);
        }
    }

    private void OnVKLoginWallpost(VKSDK.ResponseStatus status) {
        VKSDK.onLoginDone -= OnVKLoginWallpost;
        if (status == VKSDK.ResponseStatus.USER_AUTHORIZED) {
            VKSDK.onWallPostDone += WallPostDone;
            // Sends the parameters saved before login, since the original param is no longer in
            // scope.
            VKSDK.WallPost(wallpostParams[0], wallpostParams[1], wallpostParams[2], wallpostParams[3]);
        } else {
            if (wallPostCallback != null) {
                wallPostCallback();
            }
            wallPostCallback = null;
        }
    }

    /// <summary>
    /// The response text is ignored; only completion is reported.
    /// </summary>
    private void WallPostDone(string response) {
        VKSDK.onWallPostDone -= WallPostDone;
        if (wallPostCallback != null) {
            wallPostCallback();
        }
        wallPostCallback = null;
    }

    public override void Invite(string message, string[] friendsId, System.Action<List<SocialResponse>> callback) {
        //-------------------
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        //-------------------
        Notification(message, friendsId, (List<SocialResponse> sResponse) => {
            if (callback != null) {
                callback(sResponse);
            }
        });
    }

    public override void IsMemberGroup(string groupId, string userId, System.Action<bool> callback) {
        //-------------------
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        //-------------------
        _groupIsMemberCallback = callback;
		VKSDK.onRequestDone += OnIsMemeberGroupDone;
        // The request parameters are a flat array of alternating names and values.
        VKSDK.CallVKRequest("groups.isMember", new string[] {"group_id", groupId, "user_id", userId, "extended", "1"});
    }

    //--------------------

    /// <summary>
    /// response {"response":{"member":0,"can_invite":1,"request_sent":0,"can_recall":0}}
    /// </summary>
    /// <param name="response"></param>
    private void OnIsMemeberGroupDone(string response) {
        VKSDK.onRequestDone -= OnIsMemeberGroupDone;
        Debug.Log("OnIsMemeberGroupDone response: " + response);
        var request = JToken.Parse(response);
        // Only the text "1" counts as membership; with the documented response, member 0 gives
        // false.
        bool member = (string)request["response"]["member"] == "1" ? true : false;
        // The callback is not cleared, so it stays until the next IsMemberGroup call replaces it.
        if (_groupIsMemberCallback != null) {
            _groupIsMemberCallback(member);
        }
    }

    //--------------------

    public override void JoinGroup(string groupId, System.Action<bool> callback) {
        //-------------------
        if (!VKSDK.isInit) {
            VKSDK.Initialize(appId);
        }
        //-------------------
        _joinGroupCallback = callback;
		// JoinGroup listens on the same onRequestDone event as IsMemberGroup and removes its
		// handler on the first event it receives.
		VKSDK.onRequestDone += OnJoinGroupDone;
        VKSDK.CallVKRequest("groups.join", new string[] { "group_id", groupId });
    }

    private void OnJoinGroupDone(string response) {
        VKSDK.onRequestDone -= OnJoinGroupDone;
        Debug.Log("OnJoinGroupDone response: " + response);
        var request = JToken.Parse(response);
        if (_joinGroupCallback != null) {
            // The whole "response" value is compared as text with "1"; any other value reports
            // false.
            var re = request["response"].ToString() == "1" ? true : false;
            _joinGroupCallback(re);
        }
    }
}

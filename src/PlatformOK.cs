/*
 * Connects the game's shared social-platform layer to the OK SDK through one lazily created
 * instance. Each public request records its callback or arguments in fields, subscribes a private
 * handler to an OKSDK event and then starts the SDK call. The handler unsubscribes itself and
 * forwards the result. Friends, notification and wall-post requests first run a silent login when
 * the SDK reports no session, then repeat the call from the login handler with the stored
 * arguments. Because each request kind keeps a single stored callback, a second request of the
 * same kind before the first answers replaces the earlier callback.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.OK;

public class PlatformOK : PlatformBase
{
    public static bool isInit;

    #region Platform Singletone

    /// <summary>
    /// Value returned by GetName and written to the platform setting by ChangeProfile; NAME below
    /// holds the same text as a compile-time constant.
    /// </summary>
    public static string name = "ok";
    public const string NAME = "ok";
    private static PlatformOK _instance;

    /// <summary>
    /// Created on first access; Instance is an alias for the same object.
    /// </summary>
    public static PlatformOK instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PlatformOK();
            }
            return _instance;
        }
    }


    public static PlatformOK Instance => instance;

    #endregion
    #region inherited Method

    /// <summary>
    /// Initialises the SDK only if it is not already initialised, then invokes the callback
    /// straight away without waiting for any SDK event.
    /// </summary>
    public override void Init(Action callback)
    {
        DebugLogger.StepTracking("Authorization", "Initialize OK");
        if (!OKSDK.isInit)
        {
            OKSDK.Initialize();
        }
        Debug.Log("START LOAD: finish Social OK init");
        if (callback != null)
        {
            callback();
        }
    }

    private Action loginSuccessCallback;
    private Action loginFailCallback;

    /// <summary>
    /// The handler is attached before Login is called so that the login result can reach it. An
    /// existing session is logged out first, so the user always goes through a fresh interactive
    /// login.
    /// </summary>
    protected override void LogIn(Action successCallback = null, Action failCallback = null)
    {
        DebugLogger.StepTracking("Authorization", "LogIn OK");
        Debug.Log("OKSDK LogIn");
        loginSuccessCallback = successCallback;
        loginFailCallback = failCallback;
        OKSDK.onLoginDone += OnOKLogin;
        if (OKSDK.isInit)
        {
            if (OKSDK.IsLogged())
            {
                OKSDK.Logout();
            }
            OKSDK.Login(true, null);
        }
        else
        {
            OKSDK.Initialize();
            OKSDK.Login(true, null);
        }
    }

    /// <summary>
    /// Removes itself from onLoginDone so that repeated LogIn calls do not stack handlers. On
    /// success the profile settings are written before the success callback runs. Only the callback
    /// for the branch that ran is cleared.
    /// </summary>
    private void OnOKLogin(OKSDK.ResponseStatus status)
    {
        DebugLogger.StepTracking("Authorization", "OnOKLogin");
        OKSDK.onLoginDone -= OnOKLogin;
        if (status == OKSDK.ResponseStatus.OK)
        {
            ChangeProfile();
            if(loginSuccessCallback!=null)
                loginSuccessCallback();
            loginSuccessCallback = null;
        }
        else
        {
            if(loginFailCallback!=null)
                loginFailCallback();
            loginFailCallback = null;
        }
    }
    
    /// <summary>
    /// Resets meChange after the base logout and then ends the SDK session.
    /// </summary>
    public override void LogOut()
    {
        base.LogOut();
        meChange = false;
        OKSDK.Logout();
    }

    public override string GetName()
    {
        return name;
    }

    /// <summary>
    /// Prefers the id the SDK holds for the current session and falls back to the id stored in
    /// settings when the SDK id is null or empty.
    /// </summary>
    public override string GetUserId()
    {
        return !string.IsNullOrEmpty(OKSDK.id) ? OKSDK.id : SettingsManager.GetId();
    }

    /// <summary>
    /// Stores the platform name and the current user id in settings; it runs after a successful
    /// login and again once GetMe has filled socialID.
    /// </summary>
    public override void ChangeProfile()
    {
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.platform, GetName());
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.id, GetUserId());
    }

    public override void GetMe()
    {
        OKSDK.onGetMeDone += OnGetMeDone;
        OKSDK.GetMe();
    }
    
    /// <summary>
    /// A null token only removes the handler. Otherwise the profile fields are copied into
    /// UserData, and then the friends request is started through TryGetFriends.
    /// </summary>
    private void OnGetMeDone(JToken meToken)
    {
        Debug.Log("LOGIN getMeDone");
        OKSDK.onGetMeDone -= OnGetMeDone;
        if(meToken != null)
        {
            Debug.Log("LOGIN getMeDone token!=null");
            Debug.Log("GET ME DONE SOCIAL ID = " + (string) meToken["uid"]);
            UserData.instance.socialID   = (string)meToken["uid"];
            ChangeProfile();
            UserData.instance.firstName  = (string)meToken["first_name"];
            UserData.instance.lastName   = (string)meToken["last_name"];
            UserData.instance.bdate      = (string)meToken["birthday"];
            UserData.instance.sex        = (string)meToken["gender"];
            UserData.instance.avatar     = (string)meToken["pic_1"];
            // When the location object is absent, both country and city are set to "0" instead of
            // being left unchanged.
            if(meToken["location"] != null) {
                UserData.instance.country    = (string)meToken["location"]["countryCode"];
            }
            else {
                UserData.instance.country    = "0";
            }
            if (meToken["location"] != null) {
                UserData.instance.city = (string)meToken["location"]["city"];
            }else {
                UserData.instance.city       = "0";
            }
            TryGetFriends();
        }
        
    }

    /// <summary>
    /// Both paths end in OnGetAppFriendsDone. The logged-in path goes through FriendsListDone, and
    /// the login path goes through OnOKLoginGetFriends and then OKGetAppFriendsDone.
    /// </summary>
    public override void GetFriends()
    {
        
        if (!OKSDK.isInit)
        {
            OKSDK.Initialize();
        }
        bool logged = OKSDK.IsLogged();
        if (!logged)
        {
            OKSDK.onLoginDone += OnOKLoginGetFriends;
            // The login here passes false, whereas LogIn passes true, and it does not log out an
            // existing session because it only runs when none exists.
            OKSDK.Login(false, null);
            
           
        }
        else
        {
            OKSDK.onGetFriendsListDone += FriendsListDone;
            OKSDK.GetFriendsList("getAppUsers", true, 1000, 0, 1, "last_name, first_name, gender, birthday, pic_1, location");
        }

    }

    /// <summary>
    /// A failed login still completes the flow with an empty list, so the code waiting on
    /// OnGetAppFriendsDone is always answered.
    /// </summary>
    private void OnOKLoginGetFriends(OKSDK.ResponseStatus status)
    {
        OKSDK.onLoginDone -= OnOKLoginGetFriends;
        if (status == OKSDK.ResponseStatus.OK)
        {
            OKSDK.onGetFriendsListDone += OKGetAppFriendsDone;
            OKSDK.GetFriendsList("getAppUsers", true, 1000, 0, 1, "last_name, first_name, gender, birthday, pic_1, location");
        }
        else
        {
            OnGetAppFriendsDone(new List<JToken>());
        }
    }

    private void OKGetAppFriendsDone(List<JToken> friends)
    {
        Debug.Log("OKSDK getAppFriendsDone: " + friends.Count);
        OKSDK.onGetFriendsListDone -= OKGetAppFriendsDone;
        OnGetAppFriendsDone(friends);
    }

    public override FriendData GetFriendData(JToken data)
    {
        return null;
    }

    private Action<List<JToken>> getFriendsCallback;
    /// <summary>
    /// Stores the callback before any SDK call, because both the direct path and the login path
    /// read it later. It is called exactly once per successful completion and then cleared.
    /// </summary>
    public override void GetFriends(Action<List<JToken>> callback)
    {
        getFriendsCallback = callback;
        if (!OKSDK.isInit)
        {
            OKSDK.Initialize();
        }
        bool logged = OKSDK.IsLogged();
        if (!logged)
        {
            OKSDK.onLoginDone += OnOKLoginGetFriendsWithCallback;
            OKSDK.Login(false, null);
        }
        else
        {
            OKSDK.onGetFriendsListDone += OKGetAppFriendsDoneWithCallback;
            OKSDK.GetFriendsList("getAppUsers", true, 1000, 0, 1, "last_name, first_name, gender, birthday, pic_1, location");
        }
    }

    /// <summary>
    /// On login failure the caller gets an empty list, not null.
    /// </summary>
    private void OnOKLoginGetFriendsWithCallback(OKSDK.ResponseStatus status)
    {
        OKSDK.onLoginDone -= OnOKLoginGetFriendsWithCallback;
        if (status == OKSDK.ResponseStatus.OK)
        {
            OKSDK.onGetFriendsListDone += OKGetAppFriendsDoneWithCallback;
            OKSDK.GetFriendsList("getAppUsers", true, 1000, 0, 1, "last_name, first_name, gender, birthday, pic_1, location");
        }
        else
        {
            if(getFriendsCallback!=null)
                getFriendsCallback(new List<JToken>());
            getFriendsCallback = null;
        }
    }

    private void OKGetAppFriendsDoneWithCallback(List<JToken> friends)
    {
        OKSDK.onGetFriendsListDone -= OKGetAppFriendsDoneWithCallback;
        if (getFriendsCallback != null)
            getFriendsCallback(friends);
        getFriendsCallback = null;
    }

    private Action<List<JToken>> inviteFriends;
    /// <summary>
    /// Requests "getNotAppUsers", unlike the other friends requests, which ask for "getAppUsers".
    /// No login check is made here. The stored callback is not cleared after use.
    /// </summary>
    public override void GetFriendsInvite(Action<List<JToken>> callback)
    {
        if (!OKSDK.isInit)
        {
            OKSDK.Initialize();
        }
        inviteFriends = callback;
        OKSDK.onGetFriendsListDone += OnGetInviteFriends;
        OKSDK.GetFriendsList("getNotAppUsers", true, 1000, 0, 1, "last_name, first_name, gender, birthday, pic_1, location");
        
    }
    
    private void FriendsListDone (List<JToken> listFriend)
    {
        OKSDK.onGetFriendsListDone -= FriendsListDone;
        OnGetAppFriendsDone(listFriend);
    }

    /// <summary>
    /// With no change-profile callback set, the list goes to the base handling. Otherwise it is
    /// kept in FriendsManager.appFriendsForSync, user data is saved, and the static callback is
    /// invoked. The callback stays set for later calls.
    /// </summary>
    public override void OnGetAppFriendsDone(List<JToken> friends)
    {
        if (callbackChangeProfile == null)
        {
            base.OnGetAppFriendsDone(friends);
        }
        else
        {
            FriendsManager.appFriendsForSync = friends;
            UserData.instance.Save(false);
            callbackChangeProfile();
        }
    }


    private void OnGetInviteFriends(List<JToken> friends)
    {
        OKSDK.onGetFriendsListDone -= OnGetInviteFriends;
        Debug.Log("OnGetInviteFriends: " + friends.Count);
        if (inviteFriends != null)
            inviteFriends(friends);
    }

    /// <summary>
    /// The recipient list and message are saved here because, when a login is needed, the send
    /// happens later in OnOKLoginNotification.
    /// </summary>
    private string[] notificationParams;
    private Action<List<SocialResponse>> notificationCallback;
    
    /// <summary>
    /// The handler is assigned rather than added, so it replaces whatever handler onInviteDone held
    /// before. Friend ids are joined with commas; for example, {"12","34"} becomes "12,34".
    /// </summary>
    public override void Invite(string message, string[] friendsId, Action<List<SocialResponse>> callback)
    {
        if (!OKSDK.isInit) {
            OKSDK.Initialize();
        }
        inviteCallback = callback;
        OKSDK.onInviteDone = InviteDone;
        string uids = string.Join(",", friendsId);
        ViralityLibItem bodyItem = ViralityLibrary.instance.GetItem(11);
        OKSDK.InviteFriends(uids, message, "IOS,ANDROID,WEB");
    }

    /// <summary>
    /// Any response containing "ERROR" produces a single entry with an empty friend id: Cancel if
    /// the text also contains "cancel", otherwise Fail. Other responses are parsed as JSON. When
    /// code is "OK", each id in "selected" becomes a Success entry. When code is anything else, the
    /// callback receives an empty list.
    /// </summary>
    private void InviteDone(string response)
    {
        if (inviteCallback != null)
        {
            List<SocialResponse> listResult = new List<SocialResponse>();
            Debug.Log("InviteDone response: " + response);
            if (!response.Contains("ERROR"))
            {
                JToken json = JToken.Parse(response);
                if (json["code"].ToString() == "OK")
                {
                    JArray arrayId = JArray.Parse(json["selected"].ToString());
                    List<string> usersId = new List<string>();
                    foreach (JToken id in arrayId)
                    {
                        // Square brackets are stripped from both ends of each id, and empty
                        // results are skipped; for example, "[123]" becomes "123" and "[]" is
                        // dropped.
                        string cString = id.ToString().Trim(new Char[] { '[', ']' });
                        if (!string.IsNullOrEmpty(cString))
                        {
                            usersId.Add(cString);
                        }
                    }
                    
                    for (int i = 0; i < usersId.Count; i++)
                    {
                        Debug.LogWarning("array uid " + usersId[i]);
                        SocialResponse sr = new SocialResponse()
                        {
                            friendId = usersId[i],
                            state = SocialResponseState.Success
                        };
                        listResult.Add(sr);
                    }
                }
            }
            else
            {
                if (response.Contains("cancel"))
                {
                    SocialResponse sr = new SocialResponse()
                    {
                        friendId = string.Empty,
                        state = SocialResponseState.Cancel
                    };
                    listResult.Add(sr);
                }
                else
                {
                    SocialResponse sr = new SocialResponse()
                    {
                        friendId = string.Empty,
                        state = SocialResponseState.Fail
                    };
                    listResult.Add(sr);
                }
                
            }
            // The invite callback is not cleared afterwards and remains in place for the next
            // InviteDone.
            inviteCallback(listResult);
        }
    }

    //===Notification===
    public override void Notification(string message, string[] friendsId, Action<List<SocialResponse>> callBack)
    {
        if (!OKSDK.isInit)
        {
            OKSDK.Initialize();
        }
        // Index 0 holds the comma-joined recipient ids and index 1 holds the message, which is the
        // argument order SendAppNotification receives.
        notificationParams = new string[]
        {
            string.Join(",", friendsId), message
        };
        notificationCallback = callBack;
        bool logged = OKSDK.IsLogged();
        if (!logged)
        {
            OKSDK.onLoginDone += OnOKLoginNotification;
            OKSDK.Login(false, null);
        }
        else
        {
            OKSDK.onNotificationDone += OnNotificationDone;
            OKSDK.SendAppNotification(notificationParams[0], notificationParams[1]);
        }
    }

    /// <summary>
    /// A failed login reports one Fail entry with an empty friend id, so the caller always receives
    /// a non-empty list on this path.
    /// </summary>
    private void OnOKLoginNotification(OKSDK.ResponseStatus status)
    {
        OKSDK.onLoginDone -= OnOKLoginNotification;
        if (status == OKSDK.ResponseStatus.OK)
        {
            OKSDK.onNotificationDone += OnNotificationDone;
            OKSDK.SendAppNotification(notificationParams[0], notificationParams[1]);
        }
        else
        {
            if (notificationCallback != null)
            {
                List<SocialResponse> listResult = new List<SocialResponse>();
                SocialResponse sr = new SocialResponse()
                {
                    friendId = string.Empty,
                    state = SocialResponseState.Fail
                };
                listResult.Add(sr);
                notificationCallback(listResult);
            }
            notificationCallback = null;
        }
    }

    /// <summary>
    /// Follows the same parsing as InviteDone for "ERROR" responses and for the "OK" code, and
    /// clears the callback once it has run. For example, a response with code "OK" and selected
    /// ["5","7"] yields two Success entries with ids "5" and "7".
    /// </summary>
    private void OnNotificationDone(string response)
    {
        OKSDK.onNotificationDone -= OnNotificationDone;
        if (notificationCallback != null)
        {
            List<SocialResponse> listResult = new List<SocialResponse>();
            if (!response.Contains("ERROR"))
            {
                JToken json = JToken.Parse(response);
                if (json["code"].ToString() == "OK")
                {
                    JArray arrayId = JArray.Parse(json["selected"].ToString());
                    List<string> usersId = new List<string>();
                    foreach (JToken id in arrayId)
                    {
                        string cString = id.ToString().Trim(new Char[] { '[', ']' });
                        if (!string.IsNullOrEmpty(cString))
                        {
                            usersId.Add(cString);
                        }
                    }
                    
                    for (int i = 0; i < usersId.Count; i++)
                    {
                        Debug.LogWarning("array uid " + usersId[i]);
                        SocialResponse sr = new SocialResponse()
                        {
                            friendId = usersId[i],
                            state = SocialResponseState.Success
                        };
                        listResult.Add(sr);
                    }
                }
                else
                {
                    if (!response.Contains("cancel"))
                    {
                        SocialResponse sr = new SocialResponse()
                        {
                            friendId = string.Empty,
                            state = SocialResponseState.Cancel
                        };
                        listResult.Add(sr);
                    }
                }
            }
            else
            {
                if (response.Contains("cancel"))
                {
                    SocialResponse sr = new SocialResponse()
                    {
                        friendId = string.Empty,
                        state = SocialResponseState.Cancel
                    };
                    listResult.Add(sr);
                }
                else
                {
                    SocialResponse sr = new SocialResponse()
                    {
                        friendId = string.Empty,
                        state = SocialResponseState.Fail
                    };
                    listResult.Add(sr);
                }
            }
            notificationCallback(listResult);
        }

        notificationCallback = null;
    }

    private string[] wallpostParams;
    private Action wallPostCallback;
    private Action<List<SocialResponse>> inviteCallback;
    
    /// <summary>
    /// param must hold at least four strings, passed in the order title, image, description and
    /// url, both here and from the login path.
    /// </summary>
    public override void WallPost(string[] param, Action callback)
    {
        if (!OKSDK.isInit) {
            OKSDK.Initialize();
        }
        // Stored because the post is built from these values later, inside OnOKLoginWallpost, when
        // a login comes first.
        wallpostParams = param;
        wallPostCallback = callback;
        bool logged = OKSDK.IsLogged();
        if (!logged)
        {
            OKSDK.onLoginDone += OnOKLoginWallpost;
            OKSDK.Login(false, null);
        }
        else
        {
            OKSDK.onWallPostDone += WallPostDone;
            OKSDK.WallPost(CreateJObject(param[0], param[1], param[2], param[3]));

        }
    }
    
    /// <summary>
    /// The wall-post callback takes no arguments, so login failure and a completed post both appear
    /// the same to the caller.
    /// </summary>
    private void OnOKLoginWallpost(OKSDK.ResponseStatus status)
    {
        OKSDK.onLoginDone -= OnOKLoginWallpost;
        if (status == OKSDK.ResponseStatus.OK)
        {
            OKSDK.onWallPostDone += WallPostDone;
            OKSDK.WallPost(CreateJObject(wallpostParams[0], wallpostParams[1], wallpostParams[2], wallpostParams[3]));
        }
        else
        {
            if(wallPostCallback != null)
                wallPostCallback();
            wallPostCallback = null;
        }
    }
    
    /// <summary>
    /// The response text is not examined; any completion invokes the callback once and clears it.
    /// </summary>
    private void WallPostDone(string response)
    {
        OKSDK.onWallPostDone -= WallPostDone;
        if(wallPostCallback != null)
            wallPostCallback();
        wallPostCallback = null;
    }

    /// <summary>
    /// Returns the post as a JSON string with a "media" array. Its first element is
    /// {"type":"text","text":desc}. Its second element is
    /// {"type":"app","text":title,"images":[{"url":image,"mark":"","title":title}]}, which uses the
    /// title twice.
    /// </summary>
    private string CreateJObject(string title, string image, string desc, string url)
    {
        JObject jObject = new JObject { { "type", "text" }, { "text", desc } };
        JObject childrenObject = new JObject { { "type", "app" }, { "text", title } };
        JObject obj = new JObject { { "url", image }, { "mark", string.Empty }, { "title", title } };
        JArray arrayImages = new JArray {obj};
        childrenObject.Add("images", arrayImages);
        JArray childrenArray = new JArray {jObject, childrenObject};
        JObject jmain = new JObject { { "media", childrenArray } };
        var result = jmain;
        string url1 = result.ToString();
        return url1;
    }
    
    /// <summary>
    /// Sends a GET request for group.getUserGroupsByIds, with the parameters passed as alternating
    /// name and value strings: group_id then the group, uids then the user.
    /// </summary>
    public override void IsMemberGroup(string groupId, string userId, Action<bool> callback)
    {
        if (!OKSDK.isInit) {
            OKSDK.Initialize();
        }
        _groupIsMemberCallback = callback;
        OKSDK.onRequestDone += OnIsMemberGroupDone;
        OKSDK.CallOKRequest("group.getUserGroupsByIds", "GET", new string[] { "group_id", groupId, "uids", userId });
    }

    /// <summary>
    /// The response must be a JSON array. The callback runs once per element, passing true when
    /// that element's status is ACTIVE, ADMIN or MODERATOR. For example, [{"status":"ADMIN"}]
    /// yields one call with true, and an empty array yields no call.
    /// </summary>
    private void OnIsMemberGroupDone(string response)
    {
        OKSDK.onRequestDone -= OnIsMemberGroupDone;
        JArray jArray = JArray.Parse(response);
        foreach (JToken item in jArray)
        {
            string status = item["status"].ToString();
            _groupIsMemberCallback(status == "ACTIVE" || status == "ADMIN" || status == "MODERATOR");
        }
    }
    
    public override void JoinGroup(string groupId, Action<bool> callback)
    {
        if (!OKSDK.isInit) {
            OKSDK.Initialize();
        }
        Debug.Log("Join Group Id " + groupId);
    }

    /// <summary>
    /// Static, so one value is shared by every caller. When it is set, OnGetAppFriendsDone sends
    /// the friends list into the sync and save path instead of the base handling.
    /// </summary>
    public static Action callbackChangeProfile;

    #endregion

    /// <summary>
    /// Set by IsMemberGroup and read by OnIsMemberGroupDone.
    /// </summary>
    private Action<bool> _groupIsMemberCallback;
    private Action<bool> _joinGroupCallback;

}

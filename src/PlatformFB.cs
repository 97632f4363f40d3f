/*
 * Wraps the Facebook Unity SDK behind PlatformBase through a lazily created singleton that
 * initializes the SDK, logs the user in, reads the profile and friend lists with Graph API calls,
 * and writes results into UserData and SettingsManager. Most public operations share one shape:
 * store the caller's callback in a field, build a closure that logs in with read permissions when
 * no session exists, issue FB.API, and let a private handler parse the JSON and call the stored
 * callback. Each callback and the group id sit in a single field, so a second overlapping request
 * of the same kind replaces the earlier caller's callback. App requests and invites share one
 * response list, which is cleared when each result arrives and filled by a chain of per-recipient
 * lookups before the caller is notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PlatformFB : PlatformBase
{
    /// <summary>
    /// Scopes passed to every read-permission login in this class.
    /// </summary>
    public readonly List<string> READ_PERMISSIONS = new List<string>() {"email", "public_profile", "user_friends"};
    public readonly List<string> WRITE_PERMISSIONS = new List<string>() {"publish_actions"};
    /// <summary>
    /// Static flag checked before logins and Graph calls to decide whether FB.Init must run first;
    /// it is synced from FB.IsInitialized in Init and set true inside the init delegates.
    /// </summary>
    public static bool isInit = false;
    /// <summary>
    /// Filled by Notification and GetInfo and handed to callers as the same list instance, so a
    /// caller holding it sees it cleared by the next request's result.
    /// </summary>
    private List<SocialResponse> _socialResponse = new List<SocialResponse>();
    /// <summary>
    /// A null value here makes FacebookGetAppFriendsCallback route results to OnGetAppFriendsDone
    /// instead.
    /// </summary>
    private Action<List<JToken>> _getFriendsCallback;
    private Action<List<JToken>> _inviteFriends;
    private Action<bool> _groupIsMemberCallback;
    /// <summary>
    /// Id that FacebookIsMemberGroupCallback compares against the liked page ids.
    /// </summary>
    private string _groupId;
    private Action<bool> _joinGroupCallback;
    private static PlatformFB _instance;
    public static string name = "fb";

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public static PlatformFB instance => _instance ?? (_instance = new PlatformFB());

    public override void Init(Action callback)
    {
        DebugLogger.StepTracking("Authorization", "Initialize FB");
        // Reading the SDK's own state lets an SDK initialized elsewhere skip FB.Init and run the
        // callback straight away.
        PlatformFB.isInit = Facebook.Unity.FB.IsInitialized;
        if (!PlatformFB.isInit)
        {
            Facebook.Unity.FB.Init(
                delegate
                {
                    Debug.Log("START LOAD: finish Social FB init");
                    PlatformFB.isInit = true;
                    // The caller's callback runs only after the app-activation event has been
                    // sent.
                    FacebookEventManager.ActivateApp();
                    if (callback != null)
                        callback();
                }
            );
        }
        else
        {
            if (callback != null)
                callback();
        }
    }

    protected override void LogIn(Action successCallback = null, Action failCallback = null)
    {
        // Routes to the two-stage login.
        AndroidLogIn(successCallback, failCallback);
    }

    private void AndroidLogIn(Action successCallback = null, Action failCallback = null)
    {
        DebugLogger.StepTracking("Authorization", "LogIn FB");
        // Second stage: after the read-permission login, a live session updates the stored
        // platform and id before success is reported.
        var onLoginWithReadDone = new FacebookDelegate<ILoginResult>(result =>
        {
            if (FB.IsLoggedIn)
            {
                Debug.LogWarning("Second login success " + AccessToken.CurrentAccessToken);
                ChangeProfile();
                if (successCallback != null)
                    successCallback();
            }
            else
            {
                Debug.LogWarning("Second login fail " + AccessToken.CurrentAccessToken);
                if (failCallback != null)
                    failCallback();
            }
        });
        // First stage: a successful login here only starts the read-permission login; failure ends
        // the flow with failCallback.
        var onInitWithReadDone = new FacebookDelegate<ILoginResult>(result =>
        {
            if (FB.IsLoggedIn)
            {
                Debug.LogWarning("ACCESS TOKEN: " + AccessToken.CurrentAccessToken);
                FB.LogInWithReadPermissions(READ_PERMISSIONS, onLoginWithReadDone);
            }
            else
            {
                Debug.LogWarning("First login fail " + AccessToken.CurrentAccessToken);
                if (failCallback != null)
                    failCallback();
            }
        });
        // Used when the SDK is not ready: initialize, then re-enter LogIn, which comes back here
        // with isInit now true.
        InitDelegate init = delegate
        {
            isInit = true;
            LogIn(successCallback, failCallback);
        };
        if (isInit)
        {
            if (FB.IsLoggedIn)
            {
                // Ends an existing session so the login below starts a fresh one.
                FB.LogOut();
            }

            // Passes a null permission list for the first stage; read scopes are requested in the
            // second.
            FB.LogInWithPublishPermissions(null, onInitWithReadDone);
        }
        else
        {
            FB.Init(init);
        }
    }

    /// <summary>
    /// Single-stage variant: one read-permission login, then the same profile update and callbacks.
    /// </summary>
    private void IosLogIn(Action successCallback = null, Action failCallback = null)
    {
        DebugLogger.StepTracking("Authorization", "LogIn FB");
        var onLoginWithReadDone = new FacebookDelegate<ILoginResult>(result =>
        {
            if (FB.IsLoggedIn)
            {
                Debug.Log("ACCESS TOKEN: " + AccessToken.CurrentAccessToken);
                ChangeProfile();
                if (successCallback != null)
                    successCallback();
            }
            else if (failCallback != null)
                failCallback();
        });
        InitDelegate init = delegate
        {
            isInit = true;
            LogIn(successCallback, failCallback);
        };
        if (isInit)
        {
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
            }

            FB.LogInWithReadPermissions(READ_PERMISSIONS, onLoginWithReadDone);
        }
        else
        {
            FB.Init(init);
        }
    }

    public override string GetName()
    {
        return "fb";
    }

    public override string GetUserId()
    {
        // While logged in the id comes from the current token; otherwise it is the id saved by an
        // earlier ChangeProfile.
        if (FB.IsLoggedIn)
        {
            return AccessToken.CurrentAccessToken.UserId;
        }
        else
        {
            return SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
        }
    }

    public override void ChangeProfile()
    {
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.platform, GetName());
        // Runs after a successful login, so GetUserId reads the fresh token and the saved id
        // follows the current user.
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.id, GetUserId());
    }

    public override void GetMe()
    {
        if (!FB.IsLoggedIn)
        {
            // The profile request is sent whatever the login result is; a missing session then
            // surfaces as an error in FacebookGetMeCallback.
            FB.LogInWithReadPermissions(READ_PERMISSIONS,
                delegate(ILoginResult res)
                {
                    FB.API("/me?fields=id,first_name,last_name,name,picture.height(50).width(50),gender,location",
                        HttpMethod.GET,
                        FacebookGetMeCallback, null);
                });
        }
        else
        {
            FB.API("/me?fields=id,first_name,last_name,name,picture.height(50).width(50),gender,location",
                HttpMethod.GET,
                FacebookGetMeCallback, null);
        }
    }

    //если юзер не авторезовался, токен == null при отправке запроса отдается ошибка

    private void FacebookGetMeCallback(IGraphResult result)
    {
        // On error the user data is restored from the save, and friends are reported as an empty
        // list so the friend flow still completes.
        if (result.Error != null)
        {
            Debug.Log("LOGIN getMeDone token==null");
            UserData.instance.LoadFromSave(false);
            OnGetAppFriendsDone(new List<JToken>());
        }
        else
        {
            Debug.Log("LOGIN getMeDone token!=null");
            JToken token = JToken.Parse(result.RawResult);
            Debug.Log("GET ME DONE SOCIAL ID = " + (string)token["id"]);
            UserData.instance.socialID = (string)token["id"];
            UserData.instance.firstName = (string)token["first_name"];
            string city = String.Empty;
            string country = string.Empty;
            // Example: a location name "Berlin, Germany" splits into "Berlin" and "Germany",
            // giving country "Germany"; a name with no comma leaves country empty.
            if (token["location"] != null)
            {
                string fbLocation = (string)token["location"]["name"];
                string[] spitedLocation = fbLocation.Split(',');
                city = spitedLocation[0].Trim();
                if (spitedLocation.Length > 1)
                {
                    country = spitedLocation[1].Trim();
                }
            }

            Debug.Log("FB country is " + country);
            UserData.instance.lastName = (string)token["last_name"];
            UserData.instance.sex = (string)token["gender"];
            // Reads the URL of the 50x50 picture requested in the field list.
            UserData.instance.avatar = (string)token["picture"]["data"]["url"];
            UserData.instance.country = country;
            // The profile is stored before the friend lookup begins.
            TryGetFriends();
        }
    }


    public override void GetFriends()
    {
        // A null callback makes the result go to OnGetAppFriendsDone.
        GetFriends(null);
    }

    public override void GetFriends(Action<List<JToken>> callback)
    {
        _getFriendsCallback = callback;
        Action action = delegate
        {
            if (!FB.IsLoggedIn)
            {
                FB.LogInWithReadPermissions(READ_PERMISSIONS,
                    delegate(ILoginResult res)
                    {
                        // limit=500 sets the size of the single page requested; the handler reads
                        // only its data array.
                        FB.API(
                            "/me/friends?limit=500&fields=id,first_name,last_name,name,picture.height(50).width(50),gender,installed,devices",
                            HttpMethod.GET,
                            FacebookGetAppFriendsCallback, null);
                    });
            }
            else
            {
                FB.API(
                    "/me/friends?limit=500&fields=id,first_name,last_name,name,picture.height(50).width(50),gender,installed,devices",
                    HttpMethod.GET,
                    FacebookGetAppFriendsCallback, null);
            }
        };
        // Init takes the action as its completion callback, so the request starts once the SDK is
        // ready.
        if (!isInit)
        {
            Init(action);
        }
        else
        {
            action();
        }
    }

    private void FacebookGetAppFriendsCallback(IGraphResult result)
    {
        Debug.Log("FB on friends get: " + result.RawResult);
        // A response without a data array yields an empty list rather than an error.
        var testoObject = JToken.Parse(result.RawResult);
        List<JToken> temp = new List<JToken>();
        var dataObject = testoObject["data"];
        if (dataObject != null)
        {
            foreach (var item in dataObject)
            {
                temp.Add(item);
            }
        }

        Debug.Log("APP FRIENDS COUNT = " + temp.Count);
        // A stored callback takes priority; otherwise results go to the base class handler.
        if (_getFriendsCallback != null)
        {
            _getFriendsCallback(temp);
        }
        else
        {
            OnGetAppFriendsDone(temp);
        }
    }

    public override void GetFriendsInvite(Action<List<JToken>> getFriends)
    {
        // Kept in a field because FacebookGetInviteFriendsCallback has no other way to reach the
        // caller.
        _inviteFriends = getFriends;
        Action action = delegate
        {
            if (!FB.IsLoggedIn)
            {
                FB.LogInWithReadPermissions(READ_PERMISSIONS,
                    delegate(ILoginResult res)
                    {
                        // Same login-then-request shape as GetFriends, against the invitable
                        // friends edge with fewer fields.
                        FB.API(
                            "/me/invitable_friends?limit=500&fields=id,first_name,last_name,name,picture.height(50).width(50)",
                            HttpMethod.GET,
                            FacebookGetInviteFriendsCallback, null);
                    });
            }
            else
            {
                FB.API(
                    "/me/invitable_friends?limit=500&fields=id,first_name,last_name,name,picture.height(50).width(50)",
                    HttpMethod.GET,
                    FacebookGetInviteFriendsCallback, null);
            }
        };
        if (!isInit)
        {
            Init(action);
        }
        else
        {
            action();
        }
    }

    private void FacebookGetInviteFriendsCallback(IGraphResult result)
    {
        Debug.Log("FB on friends get: " + result.RawResult);
        var testoObject = JToken.Parse(result.RawResult);
        var temp = new List<JToken>();
        var dataObject = testoObject["data"];
        if (dataObject != null)
        {
            foreach (var item in dataObject)
            {
                temp.Add(item);
            }
        }

        Debug.Log("INVITE FRIENDS COUNT = " + temp.Count);
        // Invoked without a null check, so GetFriendsInvite must be given a callback.
        _inviteFriends(temp);
    }


    public override void Notification(string message, string[] friendsId, Action<List<SocialResponse>> callBack)
    {
        // Arguments after the recipients: no filters, no excluded ids, at most 50 recipients, and
        // empty data and title.
        FB.AppRequest(message, friendsId, null, null, 50, string.Empty, string.Empty, appResult =>
        {
            // Cleared per result, so the list given to callBack holds only this request's entries.
            _socialResponse.Clear();
            Debug.Log($"Callback result: {appResult.RawResult}");
            if (appResult.Error == null)
            {
                var obj = JToken.Parse(appResult.RawResult);
                // Cancellation is detected by the substring "cancel" anywhere in the serialized
                // JSON.
                if (!obj.ToString().Contains("cancel"))
                {
                    string[] array = null;
                    // Example: a "to" value of "111,222" splits into the ids "111" and "222", each
                    // looked up in turn by GetInfo.
                    array = obj["to"].ToString().Split(',');
                    // Omits isInvite, so GetInfo reports each recipient's id rather than name.
                    GetInfo(array, () => { callBack(_socialResponse); });
                }
                else
                {
                    var response = new SocialResponse {friendId = string.Empty, state = SocialResponseState.Cancel};
                    _socialResponse.Add(response);
                    callBack(_socialResponse);
                }
            }
            else
            {
                Debug.Log(appResult.Error);

                // Failure and cancel each add one entry with an empty friend id so the caller
                // still receives a non-empty list.
                var response = new SocialResponse {friendId = string.Empty, state = SocialResponseState.Fail};
                _socialResponse.Add(response);
                callBack(_socialResponse);
            }
        });
    }
    
    /// <summary>
    /// Same flow as the override, with isInvite passed to GetInfo to pick names or ids in the
    /// results.
    /// </summary>
    public void Notification(string message, string[] friendsId, Action<List<SocialResponse>> callBack, bool isInvite)
    {
        FB.AppRequest(message, friendsId, null, null, 50, string.Empty, string.Empty, appResult =>
        {
            _socialResponse.Clear();
            Debug.Log($"Callback result: {appResult.RawResult}");
            if (appResult.Error == null)
            {
                var obj = JToken.Parse(appResult.RawResult);
                if (!obj.ToString().Contains("cancel"))
                {
                    string[] array = null;
                    array = obj["to"].ToString().Split(',');
                    GetInfo(array, () => { callBack(_socialResponse); }, 0, isInvite);
                }
                else
                {
                    var response = new SocialResponse {friendId = string.Empty, state = SocialResponseState.Cancel};
                    _socialResponse.Add(response);
                    callBack(_socialResponse);
                }
            }
            else
            {
                Debug.Log(appResult.Error);

                var response = new SocialResponse {friendId = string.Empty, state = SocialResponseState.Fail};
                _socialResponse.Add(response);
                callBack(_socialResponse);
            }
        });
    }

    public override void Invite(string message, string[] friendsId, Action<List<SocialResponse>> callBack)
    {
        Debug.Log("Platform Facebook Invite id: ");
        // An invite is an app request whose results carry recipient names.
        Notification(message, friendsId, callBack, true);
    }

    /// <summary>
    /// Looks up recipients one at a time: each Graph callback appends a response, then either
    /// requests array[i+1] or calls callBack after the last, so callBack runs once with every entry
    /// added. Example with ["111","222"]: lookup 111, append, i becomes 1, lookup 222, append, i
    /// becomes 2, callBack. string.Split returns at least one element, so array[0] exists on the
    /// first call.
    /// </summary>
    private void GetInfo(string[] array, Action callBack, int i = 0, bool isInvite = false)
    {
        FB.API("/" + array[i] + "?fields=id,first_name,last_name,name",
            HttpMethod.GET, resultInfo =>
            {
                // The request already reached this friend; a failed lookup keeps the id that was sent to.
                var failed = resultInfo.Error != null || string.IsNullOrEmpty(resultInfo.RawResult);
                var jsoneObj = failed ? null : JToken.Parse(resultInfo.RawResult);
                // The friend id field holds the name for invites and the id otherwise; state is
                // Success in both cases.
                var response = new SocialResponse
                {
                    friendId = failed ? array[i] : isInvite ?
                        $"{jsoneObj["name"]}" :
                        $"{jsoneObj["id"]}",
                    state = SocialResponseState.Success
                };
                _socialResponse.Add(response);
                i++;
                if (i < array.Length)
                {
                    GetInfo(array, callBack, i, isInvite);
                }
                else
                {
                    callBack();
                }
            });
    }

    public override FriendData GetFriendData(JToken data)
    {
        // Building the friend object is left entirely to FriendData.
        var friend = new FriendData(data);
        return friend;
    }

    public override void WallPost(string[] param, Action callback)
    {
        // Expects at least six entries: object name, Graph path, then title, image, description
        // and URL for the object.
        JObject fbJObject = CreateFBJObject(param[2], param[3], param[4], param[5]);
        WallPost(param[0], param[1], fbJObject.ToString(), callback);
    }

    private JObject CreateFBJObject(string title, string image, string desc, string url)
    {
        // Open Graph keys describing the shared object.
        var fbObject = new JObject
        {
            {"og:title", title},
            {"og:image", image},
            {"og:description", desc},
            {"og:url", url}
        };
        return fbObject;
    }

    private void WallPost(string nameObj, string query, string data, Action callback)
    {
        var param = new Dictionary<string, string>();
        string explicitShared = nameObj == "friend"
            ? "false"
            : "true"; //(false or true) website will be shared in a News Feed Story, only works with og actions on app restart
        param["fb:explicitly_shared"] = explicitShared;
        // The object JSON is posted under a key named by nameObj, so the caller's object name
        // becomes a request field.
        param[nameObj] = data;
        JObject privacy = new JObject
        {
            {"value", "EVERYONE"}
        };
        // Posted as the serialized JSON object {"value":"EVERYONE"}.
        param["privacy"] = privacy.ToString();
        Debug.Log("#@data: " + data);
        Debug.Log("#@query: " + query);
        // The callback runs whether or not the post returned an error; the result is only logged.
        FB.API(query, HttpMethod.POST,
            delegate(IGraphResult result)
            {
                Debug.Log("#@result: " + result.RawResult);
                if (callback != null)
                {
                    callback();
                }
            }, param);
    }

    public override void IsMemberGroup(string groupId, string userId, Action<bool> callback)
    {
        Debug.Log("IsMemberGroup");
        // Stored in fields for FacebookIsMemberGroupCallback, which receives only the Graph
        // result.
        _groupIsMemberCallback = callback;
        _groupId = groupId;
        Action action = delegate
        {
            if (!FB.IsLoggedIn)
            {
                FB.LogInWithReadPermissions(READ_PERMISSIONS,
                    delegate(ILoginResult res)
                    {
                        // Membership is inferred from the user's liked pages; userId is not used
                        // in the request.
                        FB.API(
                            "/me/likes?fields=id",
                            HttpMethod.GET,
                            FacebookIsMemberGroupCallback, null);
                    });
            }
            else
            {
                FB.API(
                    "/me/likes?fields=id",
                    HttpMethod.GET,
                    FacebookIsMemberGroupCallback, null);
            }
        };
        if (!isInit)
        {
            Init(action);
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Facebook groups are joined on their page, which settings opens; nothing is done here and the
    /// callback is not called.
    /// </summary>
    public override void JoinGroup(string groupId, Action<bool> callback)
    {
    }

    private void FacebookIsMemberGroupCallback(IGraphResult result)
    {
        Debug.Log("result: " + result.RawResult);
        if (result.Error != null)
        {
            // Any Graph error is reported as not a member.
            _groupIsMemberCallback(false);
            return;
        }

        var json = JToken.Parse(result.RawResult);
        // Re-parses the string form of data as an array so each liked entry can be searched.
        var arrayPages = JArray.Parse($"{json["data"]}");
        // Ids are compared as strings: with _groupId "123", an entry {"id":"123"} matches and the
        // callback gets true.
        var item = arrayPages.ToList().Find(t => $"{t["id"]}" == _groupId);
        Debug.Log("id: " + item);
        _groupIsMemberCallback(item != null);
    }
}

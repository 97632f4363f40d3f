/*
 * Implements the Facebook variant of PlatformBase on the Facebook SDK's static FB API, reached
 * through a lazily created singleton. LogIn initialises the SDK on first use, ends any open
 * session and then logs in with a fixed permission set. On success, the platform name and user id
 * are stored in settings. GetMe loads profile fields into UserData and then calls TryGetFriends.
 * GetFriends collects friend ids and passes them to OnGetAppFriendsDone. A profile error falls
 * back to saved user data and an empty friend list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Facebook;
using Newtonsoft.Json.Linq;

public class PlatformFacebook : PlatformBase
{
    public const string PERMISSIONS = "publish_actions, email, public_profile, user_friends";
    /// <summary>
    /// Set only by the init callback in LogIn. Because it is static, once it is true every later
    /// LogIn skips FB.Init.
    /// </summary>
    public static bool isInit = false;

    private static PlatformFacebook _instance;
    /// <summary>
    /// Creates the instance on first access and returns the same one afterwards.
    /// </summary>
    public static PlatformFacebook instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PlatformFacebook();
            }
            return _instance;
        }
    }

    protected override void LogIn(Action successCallback = null, Action failCallback = null)
    {
        FacebookDelegate loginCallback = delegate(FBResult res) {
            if (FB.IsLoggedIn)
            {
                Debug.Log("ACCESS TOKEN: " + FB.AccessToken);
                // Writes the platform and user id into settings before the success callback runs.
                ChangeProfile();

                if (successCallback != null)
                {
                    successCallback();
                }
            }
            else
            {
                if (failCallback != null)
                {
                    failCallback();
                }
            }
        };

        // After FB.Init finishes, this marks the SDK ready and re-enters LogIn with the same
        // callbacks, which then takes the login branch.
        InitDelegate initCallback = delegate() {
            isInit = true;
            LogIn(successCallback, failCallback);
        };

        if (isInit)
        {
            if (FB.IsLoggedIn)
            {
                // Ends the current session first, so each LogIn call starts a new login instead of
                // keeping the old one.
                FB.Logout();
            }
            
            FB.Login(PERMISSIONS, loginCallback);
        }
        else
        {
            FB.Init(initCallback);
        }
    }

    public override string GetName()
    {
        return "fb";
    }

    public override string GetUserId()
    {
        if (FB.IsLoggedIn)
        {
            return FB.UserId;
        }
        // When not logged in, this returns the id saved earlier by ChangeProfile.
        return SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
    }

    public override void ChangeProfile()
    {
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.platform, GetName());
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.id, GetUserId());
    }

    public override void GetMe()
    {
        if (!FB.IsLoggedIn)
        {
            // The login result is not checked, so the /me request is sent whether or not login
            // succeeded.
            FB.Login(PERMISSIONS, delegate(FBResult res) {
                FB.API("/me?fields=id,first_name,last_name,picture.height(50).width(50),gender", HttpMethod.GET, FacebookGetMeCallback);
            });
        }
        else
        {
            FB.API("/me?fields=id,first_name,last_name,picture.height(50).width(50),gender", HttpMethod.GET, FacebookGetMeCallback);
        }
    }

    private void FacebookGetMeCallback(FBResult result)
    {
        if (result.Error != null)
        {
            Debug.Log("LOGIN getMeDone token==null");
            // On error, the profile is restored from saved data and an empty friend list is
            // reported, so friend handling still gets a callback.
            UserData.instance.LoadFromSave();

            OnGetAppFriendsDone(new List<string>());
        }
        else
        {
            Debug.Log("LOGIN getMeDone token!=null");
            JToken tokenJSON = JToken.Parse(result.Text);

            Debug.Log("GET ME DONE SOCIAL ID = " + (string)tokenJSON["id"]);
            UserData.instance.socialID = (string)tokenJSON["id"];
            UserData.instance.firstName = (string)tokenJSON["first_name"];
            UserData.instance.lastName = (string)tokenJSON["last_name"];
            UserData.instance.sex = (string)tokenJSON["gender"];
            // Reads the nested path picture.data.url; if "picture" is missing, indexing into it
            // throws.
            UserData.instance.avatar = (string)tokenJSON["picture"]["data"]["url"];

            TryGetFriends();
        }
    }

    public override void GetFriends()
    {
        if (!FB.IsLoggedIn)
        {
            FB.Login(PERMISSIONS, delegate(FBResult res) {
                FB.API("/me/friends", HttpMethod.GET, FacebookGetAppFriendsCallback);
            });
        }
        else
        {
            FB.API("/me/friends", HttpMethod.GET, FacebookGetAppFriendsCallback);
        }
    }

    private void FacebookGetAppFriendsCallback(FBResult result)
    {
        List<string> friends = new List<string>();

        // An error, an empty body, or a missing or non-array "data" field all lead to the callback
        // with an empty list.
        if (result.Error == null && !string.IsNullOrEmpty(result.Text))
        {
            JToken tokenJSON = JToken.Parse(result.Text);
            JArray data = tokenJSON["data"] as JArray;

            if (data != null)
            {
                foreach (var item in data)
                {
                    // Only ids are kept; an entry without an "id" adds null.
                    friends.Add((string)item["id"]);
                }
            }
        }

        Debug.Log("FRIENDS COUNT = " + friends.Count);
        OnGetAppFriendsDone(friends);
    }
}

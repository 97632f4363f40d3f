/*
 * Static facade that forwards each social call to the adapter selected by the platform key in
 * settings. It reads that key again on every call, so a ChangeProfile takes effect at once. A
 * missing or unlisted key falls back to PlatformLocal, whose social operations throw
 * NotSupportedException or do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Game.Scripts.SocialNetworking.VK;
using Newtonsoft.Json.Linq;
using TALTETRA;
using ZalmeNex;

public class PlatformCurrent
{
    public static string GetName() { return GetCurrentPlatform().GetName(); }
    public static string GetUserId() { return GetCurrentPlatform().GetUserId(); }

    public static void SignIn(Action<bool, string> successCallback, Action<bool> failCallback)
    {
        GetCurrentPlatform().SignIn(successCallback, failCallback);
    }
    public static void GetMe()
    {
        GetCurrentPlatform().GetMe();
    }
    public static void GetFriends()
    {
        GetCurrentPlatform().GetFriends();
    }
    public static void GetFriends(Action<List<JToken>> callback)
    {
        GetCurrentPlatform().GetFriends(callback);
    }
    public static void GetFriendsInvite(Action<List<JToken>> callback)
    {
        GetCurrentPlatform().GetFriendsInvite(callback);
    }
    public static FriendData GetFriendData(JToken data)
    {
        return GetCurrentPlatform().GetFriendData(data);
    }
    public static void Sync(Action<bool, string> successCallback, Action<bool> failCallback)
    {
        GetCurrentPlatform().Sync(successCallback, failCallback);
    }

    public static void LogOut()
    {
        GetCurrentPlatform().LogOut();
    }

    /// <summary>
    /// Example: the setting "ok" matches PlatformOK.NAME and returns PlatformOK.Instance, while
    /// "local" or any unlisted value keeps the PlatformLocal default.
    /// </summary>
    static IPlatform GetCurrentPlatform()
    {
        IPlatform platform = PlatformLocal.instance;
        switch (SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform))
        {
            case "vk":
                    platform = Assets.Game.Scripts.SocialNetworking.VK.PlatformVK.Instance;
                break;
            case "fb":
                    platform = PlatformFB.instance;
                break;
            case Assets.Game.Scripts.SocialNetworking.OK.PlatformOK.NAME:
                platform = Assets.Game.Scripts.SocialNetworking.OK.PlatformOK.Instance;
                break;
        }
        return platform;
    }

    public static void Invite( string message, string[] friendsId, Action<List<SocialResponse>> callback )
    {
        GetCurrentPlatform().Invite( message, friendsId, callback );
    }

    /// <summary>
    /// callback defaults to null and is passed on to the adapter unchanged.
    /// </summary>
    public static void WallPost( string[] param, Action callback = null )
    {
        GetCurrentPlatform().WallPost( param, callback );
    }

    public static void Notification( string message, string[] friendsId, Action<List<SocialResponse>> callback )
    {
        GetCurrentPlatform().Notification( message, friendsId, callback );
    }

    public static void IsMemberGroup( string groupId, string userId, Action<bool> callback )
    {
        GetCurrentPlatform().IsMemberGroup( groupId, userId, callback );
    }

    public static void JoinGroup( string groupId, Action<bool> callback )
    {
        GetCurrentPlatform().JoinGroup( groupId, callback );
    }
}

/*
 * Holds the sign-in and server sync flow shared by the platform adapters. SignIn saves the prior
 * platform and id from settings, then calls the adapter's LogIn. On success it records whether the
 * profile changed and starts GetMe through PlatformCurrent, whose completion leads to GetFriends,
 * then to OnGetAppFriendsDone, which prepares local user data and calls Sync. Sync fetches the
 * user's state from the server, updates the library, then merges the server data into UserData.
 * The callbacks and change flags are static, so every adapter shares them and each SignIn or Sync
 * overwrites them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TALTETRA;
using ZalmeNex;

public abstract class PlatformBase : IPlatform
{
    public static Action<bool> onSyncFail = null;
    public static string oldPlatform = null;
    public static string oldID = null;
    /// <summary>
    /// Set by OnLoginSuccess; when true, a successful sync reinitializes UserData before loading
    /// and passes true to the success callback.
    /// </summary>
    public static bool profileChange = false;
    /// <summary>
    /// Set by ChangeMe, and nothing in this class resets it; while it is true, OnGetAppFriendsDone
    /// skips Sync.
    /// </summary>
    public static bool meChange = false;
    public abstract void Init(System.Action callback);
    protected abstract void LogIn(System.Action successCallback = null, System.Action failCallback = null);
    public abstract void GetMe();
    public abstract string GetName();
    public abstract string GetUserId();
    public abstract void GetFriends();
    public abstract void GetFriends(System.Action<List<JToken>> callback);
    public abstract void GetFriendsInvite(System.Action<List<JToken>> callback);
    public abstract FriendData GetFriendData(JToken data);
    public abstract void ChangeProfile();
    public abstract void WallPost(string[] param, System.Action callback);
    public abstract void Invite(string message, string[] friendsId, System.Action<List<SocialResponse>> callback);
    public abstract void Notification(string message, string[] friendsId, System.Action<List<SocialResponse>> callback);
    public abstract void IsMemberGroup( string groupId, string userId, Action<bool> callback );
    public abstract void JoinGroup( string groupId, Action<bool> callback );

    /// <summary>
    /// Stores the callbacks before LogIn, because the login handlers and the later sync read them
    /// from the static fields.
    /// </summary>
    public void SignIn(Action<bool, string> successCallback, Action<bool> failCallback)
    {
        DebugLogger.StepTracking("Authorization", "SignIn");
        onSyncSuccess = successCallback;
        onSyncFail = failCallback;
        
        oldPlatform = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
        oldID = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
        LogIn(OnLoginSuccess, OnLoginFail);
    }

    private void OnLoginSuccess ()
    {
        DebugLogger.StepTracking("Authorization", "OnLoginSuccess");
        string newPlatform = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
        string newId = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.isSynchronized, "true");
        // Compares the settings captured before login with those after, which the adapter rewrites
        // on login success. Example: old "vk"/"42" and new "ok"/"42" gives true.
        profileChange = (oldPlatform != newPlatform || oldID != newId);
        UnityEngine.Debug.Log("PBase - OnLoginSuccess, pid " + newPlatform + newId);
        
        TryGetMe();
    }

    /// <summary>
    /// Passes false, while SyncError passes true, which lets callers tell a login failure from a
    /// sync failure.
    /// </summary>
    private void OnLoginFail()
    {
        if (onSyncFail != null)
            onSyncFail(false);
    }

    public virtual void LogOut()
    {
        DebugLogger.StepTracking("Authorization", "LogOut");
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.isSynchronized, "false");
    }
    public void ChangeMe()
    {
        meChange = true;
        
        TryGetMe();
    }

    /// <summary>
    /// Any exception from GetMe, such as PlatformLocal's NotSupportedException, skips the profile
    /// and friends steps and syncs directly.
    /// </summary>
    private void TryGetMe()
    {
        try {
            PlatformCurrent.GetMe();
        }
        catch (Exception e) {
            UnityEngine.Debug.Log(e);
            Sync( onSyncSuccess, onSyncFail );
        }
    }

    /// <summary>
    /// On an exception, continues with an empty friends list so the sync still happens.
    /// </summary>
    protected void TryGetFriends()
    {
       try
        {
            PlatformCurrent.GetFriends();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e);
            OnGetAppFriendsDone(new List<JToken>());
        }
    }

    /// <summary>
    /// Loads the saved copy when one exists, otherwise starts fresh defaults, and saves before
    /// syncing.
    /// </summary>
    public virtual void OnGetAppFriendsDone (List<JToken> friends)
    {
        FriendsManager.appFriendsForSync = friends;
        if ( UserData.HasLocalCopy() ) {
            UserData.instance.LoadFromSave( true );
        }
        else {
            UserData.instance.Init();
        }
        
        UserData.instance.Save( false );
        if ( !meChange ) {
            Sync( onSyncSuccess, onSyncFail );
        }
    }
    
    /// <summary>
    /// Reads the platform and id from settings rather than from the adapter, so they match what
    /// login wrote.
    /// </summary>
    public void Sync(Action<bool, string> successCallback, Action<bool> failCallback)
    {
        onSyncSuccess = successCallback;
        onSyncFail = failCallback;

        var platform = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
        var id = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);

        UnityEngine.Debug.Log("LOGIN sync");
        
        try {
            RequestSync.Default( platform, id, OnSyncGet, false );
        }
        catch (Exception e) {
            UnityEngine.Debug.Log( e );
            SyncError();
        }
    }

    public static Action<bool, string> onSyncSuccess = null;

    /// <summary>
    /// Error status, an unparsable body or a missing response node each go to SyncError; an error
    /// field inside the response does too.
    /// </summary>
    void OnSyncGet (Request.ResponseStatus status, string response)
    {
        UnityEngine.Debug.Log("OnSyncGet");

        if ( status == Request.ResponseStatus.ERROR ) {
            UnityEngine.Debug.Log( response );
            SyncError();
            return;
        }
        JToken syncToken;
        try {
            syncToken = JToken.Parse( response )["response"];
        }
        catch {
            UnityEngine.Debug.Log( "OnSyncGet: Parse error!" );
            UnityEngine.Debug.Log( response );
            SyncError();
            return;
        }
        if ( syncToken == null ) {
            UnityEngine.Debug.Log( "OnSyncGet: response == null" );
            UnityEngine.Debug.Log( response );
            SyncError();
            return;
        }
        
        // Deferred so it can run either after the library update or directly if that update
        // throws. deltaTime is server time minus local time; for example, 1000.5 and 1000 gives
        // 0.5. The order matters: defaults when the profile changed, then the local save, then
        // server user data and statistics on top, then a save.
        Action action = () =>
        {
            JToken system = syncToken["system"];

            UserData.instance.serverTimestamp = (double) system["time"];
            UserData.instance.deltaTime = UserData.instance.serverTimestamp - DorbeVan.GetTimestamp();
            
            if ( profileChange ) {
                UserData.instance.Init();
            }
            if ( UserData.HasLocalCopy() ) {
                UserData.instance.LoadFromSave();
            }
            JToken data = syncToken["data"]["user"];
            UserData.instance.DataForLoad( data );
            UserData.instance.Load( data );
            UserData.instance.Load( syncToken["statistics"] );

            UserData.instance.Save(false);

            LogTable.AddUser();
            if ( onSyncSuccess != null )
                onSyncSuccess( profileChange, GetName() );
        };
        
        if ( syncToken["error"] == null ) {
            try {
                //чтобы сбрасыватеся при смене девайса
                if ( string.IsNullOrEmpty( Garmerel.Native.Crossplatform.SharedPrefs.UniqueId )
                     && !Garmerel.Native.Crossplatform.SharedPrefs.isInvoked ) {
                    // The server device id is adopted and persisted only when no unique id is
                    // stored and isInvoked is false.
                    Garmerel.Native.Crossplatform.SharedPrefs.UniqueId = (string) syncToken["data"]["user"]["device_id"];
                    Garmerel.Native.Crossplatform.SharedPrefs.Save( "/Garmerel", "FairyTale_100.id", Garmerel.Native.Crossplatform.SharedPrefs.UniqueId );
                }
                string urlLib = (string) syncToken["data"]["lib_url"];
                // Debug builds load the library from try_lib_url instead of lib_url.
                if ( UnityEngine.Debug.isDebugBuild ) {
                    urlLib = (string) syncToken["data"]["try_lib_url"];
                }
                LibraryManager.instance.UpdateLibrary( urlLib, action );
            }
            catch (Exception e) {
                UnityEngine.Debug.Log( "OnSyncGet: library update error!");
                UnityEngine.Debug.Log( e );
                // A library failure does not stop sync; user data is still applied and success is
                // reported.
                action();
            }
        }
        else {
            UnityEngine.Debug.Log("OnSyncGet: Error != null");
            UnityEngine.Debug.Log( syncToken["error"] );
            SyncError();
        }
    }
    
    /// <summary>
    /// Falls back to local or fresh data, saves it, and reports failure with true.
    /// </summary>
    private void SyncError()
    {
        UnityEngine.Debug.Log("SyncError");
        if ( UserData.HasLocalCopy() ) {
            UserData.instance.LoadFromSave();
        }
        else {
            UserData.instance.Init();
        }
        UserData.instance.Save(false);
        if ( onSyncFail != null )
            onSyncFail( true );
    }
}

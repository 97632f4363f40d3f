/*
 * Adapts the OK SDK to the shared platform contract. Init starts the SDK and marks the platform
 * ready, and every later operation except JoinGroup checks that flag first. Each operation then
 * checks a busy flag on the matching helper and stores its parameters in that helper. If the SDK
 * reports a session, the helper runs directly; otherwise LogIn runs with the helper's run and
 * cancel methods as its success and fail callbacks. Login results arrive through SDK events that
 * LogIn subscribes just before the login call and that both handlers remove. A successful login
 * stores the user id and writes the platform name and id into settings through ChangeProfile.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json.Linq;

using Assets.Game.Scripts.SocialNetworking.OK.Helpers;

namespace Assets.Game.Scripts.SocialNetworking.OK
{
    public class PlatformOK : PlatformBase
    {
        // что делать для контакта - https://apiok.ru/dev/sdk/unity-application-installation
        
        public const string NAME        = "ok";
        private const string APP_ID     = "YOUR_OK_APP_ID"; // OK appId
        private const string PUBLIC_KEY = "YOUR_OK_PUBLIC_KEY"; // OK appPublic - Публичный ключ приложения

        /// <summary>
        /// Assigned by the constructor, so Instance returns the most recently constructed object.
        /// </summary>
        private static PlatformOK _instance;

        /// <summary>
        /// Permission scopes passed to every Login call.
        /// </summary>
        private readonly List<string> _okScopes = new List<string> { "VALUABLE_ACCESS", "APP_INVITE", "LONG_ACCESS_TOKEN" };
        
        /// <summary>
        /// Held only until init finishes, then cleared after it is invoked.
        /// </summary>
        private Action _initCallback;

        /// <summary>
        /// Set by LogIn and cleared by both login handlers, so each pair serves a single login
        /// attempt.
        /// </summary>
        private Action _loginSuccessCallback;
        private Action _loginFailCallback;

        /// <summary>
        /// Set only by OnInitSuccess; the guard at the top of each operation reads it.
        /// </summary>
        private bool _isInitDone;

        /// <summary>
        /// Id from the last successful login; while it is null or empty, GetUserId falls back to
        /// SettingsManager.GetId.
        /// </summary>
        private string _userId;

        private OKRequestHelper _requests;
        private OKFriendsHelper _friends;
        private OKNotificationHelper _notification;
        private OKGroupHelper _group;
        private OKPostHelper _post;
        private OKGetMeHelper _getMe;

        /// <summary>
        /// The friends, group and GetMe helpers all receive the same request helper, which is why
        /// several operations refuse to start while that shared helper is busy.
        /// </summary>
        public PlatformOK()
        {
            _instance    = this;
            _isInitDone  = false;
            
            _requests     = new OKRequestHelper();
            _friends      = new OKFriendsHelper(this, _requests);
            _notification = new OKNotificationHelper();
            _group        = new OKGroupHelper(_requests);
            _post         = new OKPostHelper();
            _getMe        = new OKGetMeHelper(_requests);
        }
        
        /// <summary>
        /// Returns the registered instance, or builds one that registers itself through the
        /// constructor so later calls reuse it.
        /// </summary>
        public static PlatformOK Instance => _instance ?? (new PlatformOK());
        

        /// <summary>
        /// Creates the SDK listener before initializing, then calls OnInitSuccess directly, so the
        /// callback runs inside this call and _isInitDone is set without waiting for an SDK event.
        /// </summary>
        public override void Init(Action callback)
        {
            OkSdk.ListenerFactory.Create();
            
            _initCallback        = callback;
            
            OkSdk.Api.Initialize(APP_ID, PUBLIC_KEY, "okauth://okYOUR_OK_APP_ID", OkSdk.Authorization.OkAuthType.ANY);

            OnInitSuccess();
        }

        private void OnInitSuccess()
        {
            // Removing a handler that is not attached leaves a C# event unchanged, so these lines
            // are harmless when nothing was subscribed.
            OkSdk.Events.OnSuccess_Init -= OnInitSuccess;
            OkSdk.Events.OnError_Init   -= OnInitError;

            OkSdk.Api.IsLoggedIn();
            _isInitDone = true;
            // The callback is invoked and then cleared, so a second success or error path cannot
            // run it again.
            if (_initCallback != null)
                _initCallback();
            _initCallback = null;
        }
        
        /// <summary>
        /// Still invokes the init callback so the caller can continue, but leaves _isInitDone
        /// false, so later operations log an error and return.
        /// </summary>
        private void OnInitError()
        {
            OkSdk.Events.OnSuccess_Init -= OnInitSuccess;
            OkSdk.Events.OnError_Init   -= OnInitError;
            
            Debug.LogError("Failed to init OK!");
            if (_initCallback != null)
                _initCallback();
            _initCallback = null;
        }

        /// <summary>
        /// Returns before storing anything when init has not completed, so neither callback fires
        /// in that case. Otherwise it stores the callbacks, subscribes the handlers, ends any
        /// current session and starts a fresh login with the configured scopes.
        /// </summary>
        protected override void LogIn( Action successCallback = null, Action failCallback = null )
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            _loginSuccessCallback = successCallback;
            _loginFailCallback    = failCallback;

            DebugLogger.StepTracking( "Authorization", "LogIn VK" );
            var sc = successCallback == null ? "null" : "exists";
            Debug.Log( "LogIn OK, success callback " + sc );
            // Both login handlers remove this pair, so the next attempt starts with no handlers
            // attached.
            OkSdk.Events.OnSuccess_Login += OnLoginDone;
            OkSdk.Events.OnError_Login   += OnLoginError;

            // An existing session is ended first, so Login always goes through a new
            // authorization.
            if ( OkSdk.Api.IsLoggedIn() ) {
                OkSdk.Api.Logout();
            }
            OkSdk.Api.Login( _okScopes );
        }

        /// <summary>
        /// Stores the id before ChangeProfile, so GetUserId returns the new id when settings are
        /// written. It then runs the success callback and clears both callbacks.
        /// </summary>
        private void OnLoginDone( string userId )
        {
            DebugLogger.StepTracking( "Authorization", "LogIn OK Success" );
            Debug.Log( "LogIn OK Success, userId " + userId );
            OkSdk.Events.OnSuccess_Login -= OnLoginDone;
            OkSdk.Events.OnError_Login   -= OnLoginError;
            _userId = userId;
            ChangeProfile();
                  
            if (_loginSuccessCallback != null)
                _loginSuccessCallback();
            _loginSuccessCallback = null;
            _loginFailCallback    = null;
        }

        /// <summary>
        /// Runs only the fail callback. Both callbacks are then cleared, so neither can be reused
        /// by a later event.
        /// </summary>
        private void OnLoginError()
        {
            DebugLogger.StepTracking( "Authorization", "LogIn OK Failed" );
            Debug.Log( "LogIn OK Failed" );
            
            OkSdk.Events.OnSuccess_Login -= OnLoginDone;
            OkSdk.Events.OnError_Login   -= OnLoginError;
            
            if (_loginFailCallback != null)
                _loginFailCallback();
            _loginSuccessCallback = null;
            _loginFailCallback    = null;
        }

        /// <summary>
        /// base.LogOut marks settings as not synchronized before the SDK session is ended.
        /// </summary>
        public override void LogOut()
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            DebugLogger.StepTracking( "Authorization", "LogOut OK" );
            base.LogOut();
            OkSdk.Api.Logout();
        }
        
        /// <summary>
        /// Refuses to start while the shared request helper or the friends helper is busy. The
        /// callback is stored first, so it is in place whether the fetch runs now or after login; a
        /// failed login routes to CancelGetFriends.
        /// </summary>
        public override void GetFriends( Action<List<JToken>> callback)
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            if ( _requests.IsBusy() || _friends.IsBusy() ) {
                Debug.LogError( "OK: Cannot get friends, get friends already in progress" );
                return;
            }
            Debug.Log( "OK GetFriends with callback" );
            _friends.SetCallback( callback );
            if ( OkSdk.Api.IsLoggedIn() ) {
                _friends.GetAppFriends();
            }
            else {
                LogIn( _friends.GetAppFriends, _friends.CancelGetFriends );
            }
        }
        
        /// <summary>
        /// Same flow with a null callback. This is the overload PlatformBase.TryGetFriends reaches
        /// through PlatformCurrent during sign-in.
        /// </summary>
        public override void GetFriends()
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            if ( _requests.IsBusy() || _friends.IsBusy() ) {
                Debug.LogError( "OK: Cannot get friends, get friends already in progress" );
                return;
            }
            Debug.Log( "OK GetFriends no callback" );
            _friends.SetCallback(null);
            if (OkSdk.Api.IsLoggedIn())
            {
                _friends.GetAppFriends();
            }
            else {
                LogIn( _friends.GetAppFriends, _friends.CancelGetFriends );
            }
        }
        
        /// <summary>
        /// Checks only the friends helper's busy state, not the shared request helper.
        /// </summary>
        public override void GetFriendsInvite( Action<List<JToken>> callback )
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            if ( _friends.IsBusy() ) {
                Debug.LogError( "OK: Cannot get friends, get friends already in progress" );
                return;
            }
            Debug.Log( "OK GetFriends invite" );
            _friends.SetCallback( callback );
            if ( OkSdk.Api.IsLoggedIn() ) {
                _friends.GetInviteFriends();
            }
            else {
                LogIn( _friends.GetInviteFriends, _friends.CancelGetFriends );
            }
        }

        /// <summary>
        /// Wraps the raw token in FriendData; no OK-specific parsing happens here.
        /// </summary>
        public override FriendData GetFriendData( JToken data )
        {
            var friend = new FriendData( data );
            return friend;
        }
        
        /// <summary>
        /// Notification and Invite share one notification helper and its busy flag, so only one of
        /// the two sequences can run at a time.
        /// </summary>
        public override void Notification( string message, string[] friendsId, Action<List<SocialResponse>> callback )
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            if ( _notification.IsBusy() ) {
                Debug.LogError( "OK: Cannot notify, notification sequence already in progress!" );
                return;
            }
            
            _notification.SetParams( message, friendsId, callback );
            if ( OkSdk.Api.IsLoggedIn() ) {
                _notification.SendNotifications();
            }
            else {
                LogIn( _notification.SendNotifications, _notification.CancelSending );
            }
        }
        
        /// <summary>
        /// Differs from Notification only in running SendInvitations instead of SendNotifications.
        /// </summary>
        public override void Invite( string message, string[] friendsId, Action<List<SocialResponse>> callback )
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            if ( _notification.IsBusy() ) {
                Debug.LogError( "OK: Cannot notify, notification sequence already in progress!" );
                return;
            }
            
            _notification.SetParams( message, friendsId, callback );
            if ( OkSdk.Api.IsLoggedIn() ) {
                _notification.SendInvitations();
            }
            else {
                LogIn( _notification.SendInvitations, _notification.CancelSending );
            }
        }

        /// <summary>
        /// Goes through the shared request helper, so it is refused while a friends or GetMe
        /// request holds that helper.
        /// </summary>
        public override void IsMemberGroup( string groupId, string userId, Action<bool> callback )
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            if ( _requests.IsBusy() || _group.IsBusy() ) {
                Debug.LogError( "OK: Cannot send group request, some request already in progress!" );
                return;
            }
            _group.SetParams( groupId, userId, callback );
            if ( OkSdk.Api.IsLoggedIn() ) {
                _group.CheckIsMember();
            }
            else {
                LogIn( _group.CheckIsMember, _group.CancelGroupRequest );
            }
        }

        /// <summary>
        /// Skips the init and login checks. It opens the group page built from groupId in the
        /// browser and always passes false to the callback.
        /// </summary>
        public override void JoinGroup( string groupId, Action<bool> callback )
        {
            var url = $"https://ok.ru/group/{groupId}";
            Debug.LogWarning($"OK: Join group through API is not supported! Redirecting to URL: {url}");
            Application.OpenURL(url);
            
            if (callback != null)
                callback(false);
        }
        
        /// <summary>
        /// The post helper has its own busy flag and is not blocked by the shared request helper.
        /// </summary>
        public override void WallPost( string[] param, Action callback )
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            if ( _post.IsBusy() ) {
                Debug.LogError( "OK: Cannot wall post, post sequence already in progress!" );
                return;
            }

            _post.SetParams( param, callback );
            if ( OkSdk.Api.IsLoggedIn() ) {
                _post.SendWallPost();
            }
            else {
                LogIn( _post.SendWallPost, _post.CancelPost );
            }
        }
        
        /// <summary>
        /// Passes TryGetFriends as the GetMe completion, so a profile fetch leads on to the friends
        /// fetch, OnGetAppFriendsDone and Sync. When the stored settings id differs from
        /// UserData.socialID, settings are rewritten with this platform and id before the request.
        /// </summary>
        public override void GetMe()
        {
            if ( !_isInitDone ) {
                Debug.LogError( "OK: Cannot operate, platform not initialized!" );
                return;
            }
            if ( _requests.IsBusy() || _getMe.IsBusy() ) {
                Debug.LogError( "OK: Cannot send GetMe request, some request already in progress!" );
                return;
            }

            Debug.Log( "OK: Trying to GetMe, isLoggedIn: " + OkSdk.Api.IsLoggedIn() );
            _getMe.SetParams( GetUserId(), TryGetFriends );
            if ( SettingsManager.GetSettingValue( SettingsManager.SETTINGS.id ) != UserData.instance.socialID) {
                ChangeProfile();
            }

            if ( OkSdk.Api.IsLoggedIn() ) {
                _getMe.SendGetMeRequest();
            }
            else {
                LogIn( _getMe.SendGetMeRequest, _getMe.CancelGetMeRequest );
            }
        }

        /// <summary>
        /// GetCurrentPlatform reads the platform key written here, so this call switches routing in
        /// PlatformCurrent to this adapter.
        /// </summary>
        public override void ChangeProfile()
        {
            SettingsManager.SetSettingValue( SettingsManager.SETTINGS.platform, GetName() );
            SettingsManager.SetSettingValue( SettingsManager.SETTINGS.id, GetUserId() );
        }

        public override string GetName()
        {
            return NAME;
        }

        /// <summary>
        /// Prefers the id from login; before a login it returns the stored id.
        /// </summary>
        public override string GetUserId()
        {
            return !string.IsNullOrEmpty( _userId ) ? _userId : SettingsManager.GetId();
        }
    }
}

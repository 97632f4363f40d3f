/*
 * Gives VK SDK callbacks a single place to reach game code: each outcome is a static event, and
 * code holding the lazily created Events instance raises one through its CallOn method. Each
 * CallOn method invokes its event only when a handler is attached, so results with no subscribers
 * are dropped. The set mirrors the OkSdk Events type but has no invite or app-friends events, and
 * notification success carries no payload.
 */
using System;

namespace VkSdk
{
    public class Events
    {
        /// <summary>
        /// Built on the first Instance() call and not replaced afterwards; it holds no data, since
        /// every event is static.
        /// </summary>
        static private Events _instance = null;

        private Events()
        {
        }

        /// <summary>
        /// The first call finds null, then creates and stores the object; each later call returns
        /// that same object.
        /// </summary>
        public static Events Instance()
        {
            return _instance ?? (_instance = new Events());
        }

        /// <summary>
        /// Static events stay attached across scenes, so a destroyed subscriber that never
        /// unsubscribes with -= stays referenced by the delegate.
        /// </summary>
        public static event Action OnSuccess_Init;

        public static event Action OnError_Init;

        public static event Action<string> OnSuccess_Login;

        public static event Action OnError_Login;
        
        public static event Action OnSuccess_Order;
        public static event Action OnError_Order;
        public static event Action OnCancel_Order;

        public static event Action<int> OnChanged_Settings;

        public static event Action OnCancel_Settings;
        
        public static event Action OnClosed_InviteBox;

        public static event Action OnSuccess_WallPost;

        public static event Action<string> OnError_WallPost;

        public static event Action<int> OnSuccess_GetAppPermissions;

        public static event Action OnError_GetAppPermissions;

        /// <summary>
        /// No argument, unlike its OkSdk counterpart, so no response text is passed on through this
        /// event.
        /// </summary>
        public static event Action OnSuccess_SendNotification;

        public static event Action<string> OnError_SendNotification;

        public static event Action<string> OnSuccess_SendRequest;

        public static event Action<string> OnError_SendRequest;
        
        public static event Action<string> OnSuccess_GetFriendsList;

        public static event Action OnError_GetFriendsList;
        
        public static event Action OnInvalid_AccessToken;

        /// <summary>
        /// The null check avoids a NullReferenceException when nobody has subscribed; the other
        /// CallOn methods repeat this check-then-invoke step.
        /// </summary>
        public void CallOnSuccessInit()
        {
            if (OnSuccess_Init != null)
            {
                OnSuccess_Init();
            }
        }

        public void CallOnErrorInit()
        {
            if (OnError_Init != null)
            {
                OnError_Init();
            }
        }

        /// <summary>
        /// Handlers run in subscription order with the given userId; if one throws, the rest are
        /// skipped and the exception goes back to the caller.
        /// </summary>
        public void CallOnSuccessLogin(string userId)
        {
            if (OnSuccess_Login != null)
            {
                OnSuccess_Login(userId);
            }
        }

        public void CallOnErrorLogin()
        {
            if (OnError_Login != null)
            {
                OnError_Login();
            }
        }
        
        public void CallOnSuccessOrder()
        {
            if (OnSuccess_Order != null)
            {
                OnSuccess_Order();
            }
        }

        public void CallOnErrorOrder()
        {
            if (OnError_Order != null)
            {
                OnError_Order();
            }
        }
        
        public void CallOnCancelOrder()
        {
            if (OnCancel_Order != null)
            {
                OnCancel_Order();
            }
        }
        
        public void CallOnChangedSettings(int settings)
        {
            if (OnChanged_Settings != null)
            {
                OnChanged_Settings(settings);
            }
        }
        
        public void CallOnCancelSettings()
        {
            if (OnCancel_Settings != null)
            {
                OnCancel_Settings();
            }
        }
        
        public void CallOnClosedInviteBox()
        {
            if (OnClosed_InviteBox != null)
            {
                OnClosed_InviteBox();
            }
        }
        
        public void CallOnSuccessWallPost()
        {
            if (OnSuccess_WallPost != null)
            {
                OnSuccess_WallPost();
            }
        }

        public void CallOnErrorWallPost(string error)
        {
            if (OnError_WallPost != null)
            {
                OnError_WallPost(error);
            }
        }
        
        public void CallOnSuccessGetAppPermissions(int settings)
        {
            if (OnSuccess_GetAppPermissions != null)
            {
                OnSuccess_GetAppPermissions(settings);
            }
        }
        
        public void CallOnErrorGetAppPermissions()
        {
            if (OnError_GetAppPermissions != null)
            {
                OnError_GetAppPermissions();
            }
        }
        
        public void CallOnSuccessSendNotification()
        {
            if (OnSuccess_SendNotification != null)
            {
                OnSuccess_SendNotification();
            }
        }

        public void CallOnErrorSendNotification(string error)
        {
            if (OnError_SendNotification != null)
            {
                OnError_SendNotification(error);
            }
        }
        
        public void CallOnSuccessSendRequest(string response)
        {
            if (OnSuccess_SendRequest != null)
            {
                OnSuccess_SendRequest(response);
            }
        }

        /// <summary>
        /// Passes the error string through to subscribers unchanged.
        /// </summary>
        public void CallOnErrorSendRequest(string error)
        {
            if (OnError_SendRequest != null)
            {
                OnError_SendRequest(error);
            }
        }
        
        public void CallOnSuccessGetFriendsList(string response)
        {
            if (OnSuccess_GetFriendsList != null)
            {
                OnSuccess_GetFriendsList(response);
            }
        }

        public void CallOnErrorGetFriendsList()
        {
            if (OnError_GetFriendsList != null)
            {
                OnError_GetFriendsList();
            }
        }
        
        /// <summary>
        /// Takes no payload; subscribers only learn that the token was reported invalid.
        /// </summary>
        public void CallOnInvalidAccessToken()
        {
            if (OnInvalid_AccessToken != null)
            {
                OnInvalid_AccessToken();
            }
        }
    }
}

/*
 * Acts as the single hub through which OK SDK callbacks reach game code: each outcome is a static
 * event, and the platform listeners raise them by calling the matching CallOn method on the lazily
 * created Events instance. Subscribers attach to the static events directly, without going through
 * Instance(). Each CallOn method invokes its event only when a handler is attached, so a result
 * with no subscribers is dropped. Several failure events carry no payload, so the error text the
 * listeners receive for those only reaches the log.
 */
using System;

namespace OkSdk
{
    public class Events
    {
        /// <summary>
        /// Created on the first Instance() call and never reassigned; it holds no data, since every
        /// event is static.
        /// </summary>
        static private Events _instance = null;

        private Events()
        {
        }

        /// <summary>
        /// The first call finds null, creates the object and stores it through the assignment
        /// inside ??; each later call returns that same object.
        /// </summary>
        public static Events Instance()
        {
            return _instance ?? (_instance = new Events());
        }

        /// <summary>
        /// Static events stay attached across scenes, so a destroyed subscriber that never removes
        /// its handler with -= stays referenced by the delegate.
        /// </summary>
        public static event Action OnSuccess_Init;

        public static event Action OnError_Init;

        /// <summary>
        /// Carries the user id string exactly as the listener received it.
        /// </summary>
        public static event Action<string> OnSuccess_Login;

        /// <summary>
        /// No argument: the listeners log the error text and then raise this without it.
        /// </summary>
        public static event Action OnError_Login;
        
        public static event Action OnSuccess_Order;
        public static event Action OnError_Order;
        public static event Action OnCancel_Order;

        public static event Action<int> OnChanged_Settings;

        public static event Action OnCancel_Settings;
        
        public static event Action OnClosed_InviteBox;

        public static event Action OnSuccess_WallPost;

        /// <summary>
        /// Unlike the login failure, this one carries the error string on to subscribers.
        /// </summary>
        public static event Action<string> OnError_WallPost;

        public static event Action<int> OnSuccess_GetAppPermissions;

        public static event Action OnError_GetAppPermissions;

        public static event Action<string> OnSuccess_SendNotification;

        public static event Action<string> OnError_SendNotification;

        public static event Action<string> OnSuccess_SendInvite;

        public static event Action<string> OnError_SendInvite;

        public static event Action<string> OnSuccess_SendRequest;

        public static event Action<string> OnError_SendRequest;
        
        public static event Action<string> OnSuccess_GetFriendsList;

        public static event Action OnError_GetFriendsList;
        
        public static event Action<string> OnSuccess_GetAppFriendsList;

        public static event Action OnError_GetAppFriendsList;
        
        public static event Action OnInvalid_AccessToken;

        /// <summary>
        /// The null check is needed because invoking an event with no handlers throws
        /// NullReferenceException; every CallOn method below repeats this check-then-invoke step.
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
        /// Example: AndroidListener.OnSuccess_Login("42") logs the id and calls this, which passes
        /// "42" to each OnSuccess_Login handler in subscription order; a handler that throws stops
        /// the ones after it and the exception goes back to the listener.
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
        
        public void CallOnSuccessSendNotification(string response)
        {
            if (OnSuccess_SendNotification != null)
            {
                OnSuccess_SendNotification(response);
            }
        }

        public void CallOnErrorSendNotification(string error)
        {
            if (OnError_SendNotification != null)
            {
                OnError_SendNotification(error);
            }
        }
        
        public void CallOnSuccessSendInvite(string response)
        {
            if (OnSuccess_SendInvite != null)
            {
                OnSuccess_SendInvite(response);
            }
        }

        public void CallOnErrorSendInvite(string error)
        {
            if (OnError_SendInvite != null)
            {
                OnError_SendInvite(error);
            }
        }
        
        public void CallOnSuccessSendRequest(string response)
        {
            if (OnSuccess_SendRequest != null)
            {
                OnSuccess_SendRequest(response);
            }
        }

        public void CallOnErrorSendRequest(string response)
        {
            if (OnError_SendRequest != null)
            {
                OnError_SendRequest(response);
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
        
        public void CallOnSuccessGetAppFriendsList(string response)
        {
            if (OnSuccess_GetAppFriendsList != null)
            {
                OnSuccess_GetAppFriendsList(response);
            }
        }

        public void CallOnErrorGetAppFriendsList()
        {
            if (OnError_GetAppFriendsList != null)
            {
                OnError_GetAppFriendsList();
            }
        }
        
        /// <summary>
        /// Raised with no payload, so subscribers only learn that the token was reported invalid.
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

/*
 * Each public method receives one OK SDK result on iOS, logs it and forwards it to the matching
 * Events.CallOn method; ListenerFactory adds this component under UNITY_IOS to a GameObject kept
 * across scene loads. It covers the same callbacks as the Android listener plus init success and
 * failure, but has no invalid-token handler. Payloads are handled as on Android: response strings
 * pass through, while the post id and several error strings stop at the log.
 */
using UnityEngine;

namespace OkSdk.Listeners
{
    public class iOSListener : MonoBehaviour
    {
        /// <summary>
        /// userId is only logged: Events.OnSuccess_Init has no parameter, so the id does not reach
        /// subscribers through this event.
        /// </summary>
        public void OnSuccess_Init(string userId)
        {
            Debug.LogFormat("OnSuccess_Init userId:{0}", userId);
            Events.Instance().CallOnSuccessInit();
        }
        
        /// <summary>
        /// The error text is logged only, because OnError_Init carries nothing.
        /// </summary>
        public void OnError_Init(string error)
        {
            Debug.LogFormat("OnError_Init error:{0}", error);
            Events.Instance().CallOnErrorInit();
        }
        
        public void OnSuccess_Login(string userId)
        {
            Debug.LogFormat("OnSuccess_Login userId:{0}", userId);
            Events.Instance().CallOnSuccessLogin(userId);
        }
        
        public void OnError_Login(string error)
        {
            Debug.LogFormat("OnError_Login error:{0}", error);
            Events.Instance().CallOnErrorLogin();
        }
        
        public void OnSuccess_WallPost(string sPostId)
        {
            Debug.LogFormat("OnSuccess_WallPost postId:{0}", sPostId);
            Events.Instance().CallOnSuccessWallPost();
        }

        /// <summary>
        /// Here the error string is forwarded, unlike the login and friends-list failures.
        /// </summary>
        public void OnError_WallPost(string error)
        {
            Debug.LogFormat("OnError_WallPost error:{0}", error);
            Events.Instance().CallOnErrorWallPost(error);
        }

        public void OnSuccess_SendNotification(string response)
        {
            Debug.LogFormat("OnSuccess_SendNotification response:{0}", response);
            Events.Instance().CallOnSuccessSendNotification(response);
        }

        public void OnError_SendNotification(string error)
        {
            Debug.LogFormat("OnError_SendNotification error:{0}", error);
            Events.Instance().CallOnErrorSendNotification(error);
        }
        
        public void OnSuccess_SendInvite(string response)
        {
            Debug.LogFormat("OnSuccess_SendNotification response:{0}", response);
            Events.Instance().CallOnSuccessSendInvite(response);
        }

        public void OnError_SendInvite(string error)
        {
            Debug.LogFormat("OnError_SendNotification error:{0}", error);
            Events.Instance().CallOnErrorSendInvite(error);
        }
        
        public void OnSuccess_GetFriendsList(string response)
        {
            Debug.LogFormat("OnSuccess_GetFriendsList:{0}", response);
            Events.Instance().CallOnSuccessGetFriendsList(response);
        }

        public void OnError_GetFriendsList(string error)
        {
            Debug.LogFormat("OnError_GetFriendsList:{0}", error);
            Events.Instance().CallOnErrorGetFriendsList();
        }
        
        /// <summary>
        /// The response string is forwarded unchanged, leaving any parsing to subscribers.
        /// </summary>
        public void OnSuccess_GetAppFriendsList(string response)
        {
            Debug.LogFormat("OnSuccess_GetAppFriendsList:{0}", response);
            Events.Instance().CallOnSuccessGetAppFriendsList(response);
        }

        public void OnError_GetAppFriendsList(string error)
        {
            Debug.LogFormat("OnError_GetAppFriendsList:{0}", error);
            Events.Instance().CallOnErrorGetAppFriendsList();
        }
        
        public void OnSuccess_SendRequest(string response)
        {
            Debug.LogFormat("OnSuccess_SendRequest response:{0}", response);
            Events.Instance().CallOnSuccessSendRequest(response);
        }

        /// <summary>
        /// Forwards the error string to OnError_SendRequest, one of the failure events that takes a
        /// string.
        /// </summary>
        public void OnError_SendRequest(string error)
        {
            Debug.LogFormat("OnError_SendReques error:{0}", error);
            Events.Instance().CallOnErrorSendRequest(error);
        }
    }
}

/*
 * Each public method receives one OK SDK result on Android, logs it and forwards it to the
 * matching Events.CallOn method; ListenerFactory adds this component under UNITY_ANDROID to a
 * GameObject that is kept across scene loads. Success responses are passed on as raw strings. The
 * login, friends-list and app-friends-list failures stop at the log, because their events take no
 * argument. No method returns a value or keeps state.
 */
using UnityEngine;

namespace OkSdk.Listeners
{
    public class AndroidListener : MonoBehaviour
    {
        /// <summary>
        /// userId goes both to the log and, unchanged, to the OnSuccess_Login subscribers.
        /// </summary>
        public void OnSuccess_Login(string userId)
        {
            Debug.LogFormat("OnSuccess_Login userId:{0}", userId);
            Events.Instance().CallOnSuccessLogin(userId);
        }

        /// <summary>
        /// The error text ends at the log; Events.OnError_Login has no parameter, so subscribers
        /// only learn that login failed.
        /// </summary>
        public void OnError_Login(string error)
        {
            Debug.LogFormat("OnError_Login error:{0}", error);
            Events.Instance().CallOnErrorLogin();
        }

        /// <summary>
        /// sPostId is logged but not forwarded, since the wall-post success event takes no
        /// argument.
        /// </summary>
        public void OnSuccess_WallPost(string sPostId)
        {
            Debug.LogFormat("OnSuccess_WallPost postId:{0}", sPostId);
            Events.Instance().CallOnSuccessWallPost();
        }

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

        /// <summary>
        /// As with login, the error string stays in the log and the raised event carries nothing.
        /// </summary>
        public void OnError_GetFriendsList(string error)
        {
            Debug.LogFormat("OnError_GetFriendsList:{0}", error);
            Events.Instance().CallOnErrorGetFriendsList();
        }
        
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
        
        /// <summary>
        /// Takes no argument, unlike the other callbacks here, and raises OnInvalid_AccessToken
        /// with nothing attached.
        /// </summary>
        public void OnInvalid_AccessToken()
        {
            Debug.Log("OnInvalid_AccessToken");
            Events.Instance().CallOnInvalidAccessToken();
        }

        /// <summary>
        /// response is forwarded unparsed; subscribers receive the string as it arrived.
        /// </summary>
        public void OnSuccess_SendRequest(string response)
        {
            Debug.LogFormat("OnSuccess_SendRequest response:{0}", response);
            Events.Instance().CallOnSuccessSendRequest(response);
        }

        public void OnError_SendRequest(string error)
        {
            Debug.LogFormat("OnError_SendReques error:{0}", error);
            Events.Instance().CallOnErrorSendRequest(error);
        }
    }
}

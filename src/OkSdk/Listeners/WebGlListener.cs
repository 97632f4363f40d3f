/*
 * Handles the WebGL-side OK SDK callbacks: init success and failure and order success are logged
 * and forwarded to Events, while the permissions callback is only logged.
 */
using UnityEngine;

namespace OkSdk.Listeners
{
    public class WebGlListener : MonoBehaviour
    {
        public void OnSuccess_Init()
        {
            Debug.Log("OnSuccess_Init");
            Events.Instance().CallOnSuccessInit();
        }
        
        /// <summary>
        /// Logged with LogError, so a failed init shows as an error in the console.
        /// </summary>
        public void OnError_Init()
        {
            Debug.LogError("OnError_Init");
            Events.Instance().CallOnErrorInit();
        }
        
        public void OnSuccess_Order()
        {
            Debug.LogFormat("OnSuccess_Order");
            Events.Instance().CallOnSuccessOrder();
        }

        public void OnCallback_HasAppPermissions(bool isAccessAllowed)
        {
            Debug.LogFormat("OnCallback_HasAppPermissions isAccessAllowed:{0}", isAccessAllowed);
        }
    }
}

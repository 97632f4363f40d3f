using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace OkSdk
{
    public static class ListenerFactory
    {
        public static GameObject Create()
        {
            var go = new GameObject("OkSdkListiner");
            #if UNITY_IOS
			go.AddComponent<Listeners.iOSListener>();
            #elif UNITY_ANDROID
            go.AddComponent<Listeners.AndroidListener>();
            #else
            go.AddComponent<Listeners.WebGlListener>();
            #endif
            
            Object.DontDestroyOnLoad(go);
            return go;
        }
    }
}

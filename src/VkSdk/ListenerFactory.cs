using UnityEngine;

namespace VkSdk
{
    /// <summary>
    /// Фабрика слушателей событий SDK
    /// </summary>
    public static class ListenerFactory
    {
        public static GameObject Create()
        {
            var go = new GameObject("VkSdkListiner");
            #if UNITY_ANDROID
            go.AddComponent<Listeners.AndroidListener>();
            #endif
            
            Object.DontDestroyOnLoad(go);
            return go;
        }
    }
}

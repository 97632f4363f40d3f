/*
 * Wraps the Android plugin class for the VK SDK: Initialize creates the AndroidJavaClass handle
 * once, and each other public method makes a static call on that handle with its arguments.
 * Initialize must run first, since the other methods use the handle without checking it. Of the
 * public methods, only IsLoggedIn returns a value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VkSdk
{
    /// <summary>
    /// public API 
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// Null until Initialize runs; calling any other method before then throws
        /// NullReferenceException.
        /// </summary>
        private static AndroidJavaClass _javaClass;

        /// <summary>
        /// Initialize API with application id and api version
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="apiVersion"></param>
        public static void Initialize(int appId, string apiVersion)
        {
            // Only the first call does anything; later calls are ignored, even with a different
            // appId or apiVersion.
            if (_javaClass == null)
            {
                _javaClass = new AndroidJavaClass("com.vksdk.garmerel.vkandroid.VkApi");
                _javaClass.CallStatic("Initialize",appId,apiVersion);
            }
        }

        public static void Login(List<string> scopes)
        {
            var sScopes = scopes.ToArray();
            _javaClass.CallStatic("Login", ConvertToJavaObject(sScopes));
        }

        public static bool IsLoggedIn()
        {
            return _javaClass.CallStatic<bool>("IsLoggedIn");
        }

        public static void Logout()
        {
            _javaClass.CallStatic("Logout");
        }

        public static void WallPost(string userId, string message,string urlLink, string photoLink)
        {
            _javaClass.CallStatic("WallPost", userId, message, urlLink, photoLink);
        }

        public static void SendAppNotification(string userId,  string message, string requestType, string requestName)
        {
            _javaClass.CallStatic("SendAppNotification", userId, message, requestType, requestName);
        }

        public static void SendRequest(string requestName,params string[] param)
        {
            _javaClass.CallStatic("SendRequest", requestName, param);
        }

        /// <summary>
        /// The Java method receives the arguments in the order extended, count, offset,
        /// requestType, fields, not in the C# parameter order; the defaults ask for up to 1000
        /// friends from offset 0.
        /// </summary>
        public static void GetFriendsList(string requestType = "invite", int count = 1000, int offset = 0, int extended = 1, string fields = "name, photo_50, sex, has_mobile")
        {
            _javaClass.CallStatic("GetFriendsList", extended, count, offset, requestType, fields);
        }

        /// <summary>
        /// Builds a java.lang.String[] through reflection's Array.newInstance and fills it one
        /// element at a time, so Login hands the plugin a Java string array; for example, ["a","b"]
        /// becomes a length-2 Java array holding "a" and "b".
        /// </summary>
        private static AndroidJavaObject ConvertToJavaObject(string[] values)
        {
            var classArray = new AndroidJavaClass("java.lang.reflect.Array");
            var outData = classArray.CallStatic < AndroidJavaObject > ("newInstance", new AndroidJavaClass("java.lang.String"), values.Length);

            for (int i = 0; i < values.Length; ++i)
            {
                classArray.CallStatic("set", outData, i, new AndroidJavaObject("java.lang.String", values[i]));
            }
            return outData;
        }
    }
}

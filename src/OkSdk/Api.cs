using System.Collections.Generic;
using OkSdk.Authorization;
using UnityEngine;

namespace OkSdk
{
    /// <summary>
    /// public API 
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// Null until Initialize runs. Every other method here needs Initialize to have run first,
        /// or it throws NullReferenceException.
        /// </summary>
        private static AndroidJavaClass _javaClass;

        /// <summary>
        /// Инициализация и установка параметров
        /// </summary>
        /// <param name="appId">Используется для идентификации приложения. Это значение можно найти в настройках приложения.</param>
        /// <param name="appKey">Публичный ключ. Это значение можно найти в настройках приложения.;</param>
        /// <param name="redirectUri">RedirectUriTEST - заранее подготовленное тестовое значение для redirectUri</param>
        /// <param name="authType">Тип авторизации. TRAFFIC - по определенным правилам приложение будет решать куда направить пользователя – в сторону или на стену. Подробнее: https://ok.ru/devaccess/androidsdk#traffic_type</param>
        public static void Initialize(string appId, string appKey, string redirectUri, OkAuthType authType)
        {
            // Only the first call takes effect. Later calls with different ids or keys are
            // silently ignored.
            if (_javaClass == null)
            {
                _javaClass = new AndroidJavaClass("com.oksdk.garmerel.okandroid.OkApi");
                // The auth type is sent by its enum name, so renaming an OkAuthType member changes
                // the value sent to Java.
                _javaClass.CallStatic("Initialize", appId, appKey, redirectUri, authType.ToString());
            }
        }

        /// <summary>
        /// A null list throws. An empty list sends a zero-length Java array.
        /// </summary>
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

        /// <summary>
        /// Размещение записи на пользовательской стене
        /// </summary>
        /// <param name="json"></param>
        public static void WallPost(string json)
        {
            _javaClass.CallStatic("WallPost", json);
        }
        
        /// <summary>
        /// Отправка уведомления
        /// </summary>
        /// <param name="message"></param>
        /// <param name="usersIds">Список идентификаторов пользователей, которым будет отправлено приложение; разделитель - ','</param>
        public static void SendAppNotification(string message, string usersIds)
        {
            _javaClass.CallStatic("SendAppNotification", message, usersIds);
        }
        
        /// <summary>
        /// Отправка приглашения
        /// </summary>
        /// <param name="message"></param>
        /// <param name="usersIds">Список идентификаторов пользователей, которым будет отправлено приложение; разделитель - ','</param>
        public static void SendAppInvite(string message, string usersIds)
        {
            _javaClass.CallStatic("SendAppInvite", message, usersIds);
        }

        /// <summary>
        /// Получение списка друзей
        /// </summary>
        public static void GetFriendsList()
        {
            _javaClass.CallStatic("GetFriendsList");
        }
        
        /// <summary>
        /// Получение списка друзей с клиента
        /// </summary>
        public static void GetAppFriendsList()
        {
            _javaClass.CallStatic("GetAppFriendsList");
        }
        
        /// <summary>
        /// The params array is passed as it is, unlike Login, which converts its values to a
        /// java.lang.String array first.
        /// </summary>
        public static void SendRequest(string requestName,params string[] param)
        {
            _javaClass.CallStatic("SendRequest", requestName, param);
        }
        
        /// <summary>
        /// Builds a java.lang.String[] of the same length through reflection, filling one element
        /// at a time. Example: {"A","B"} gives a Java array of length 2.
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

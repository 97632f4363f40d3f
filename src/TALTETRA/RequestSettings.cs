/*
 * Asks the social server for the app version through the mobile_settings method, with the social
 * type fixed to FB. CheckVersion builds and sends the query at once, without going through
 * SharedPrefs.
 */
using System;
using UnityEngine;
using TALTETRA;

namespace TALTETRA
{
    public class RequestSettings : Request
    {
        protected static string method = "mobile_settings";

        public RequestSettings()
        {
        }

        public static void CheckVersion(Action<ResponseStatus,string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(SocialType.FB);

            Query query = GetVersion();

            Main.instance.server.SendRequest(query, callback);
        }

        protected static Query GetVersion()
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", "get_app_version");
            string platform = "and";
            query.Add("platform", platform);

            AddRequiredFieids(ref query);

            return query;
        }
    }
}

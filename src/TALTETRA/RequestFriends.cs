/*
 * Builds and sends the mobile_contacts social requests: the friend list, a level's top list, and a
 * previous_score lookup for a level and score. Each public method points the shared
 * Main.instance.server at the social server and the current social network. Inside the callback
 * given to SharedPrefs.GenerateUniqueId, it then builds a Query and sends it with the caller's
 * callback. The query builders add method, action and pid first and call AddRequiredFieids last.
 */
using System;
using UnityEngine;
using TALTETRA;
using Garmerel.Native.Crossplatform;

namespace TALTETRA
{
    public class RequestFriends : Request
    {
        protected static string method = "mobile_contacts";

        public RequestFriends()
        {
        }

        public static void Get(Action<ResponseStatus,string> callback)
        {
            // Server type and social type are state on the shared server object, so every call
            // sets them here, before the deferred send.
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            // The query is built only when this callback runs, so the social id is read at that
            // time rather than at call time.
            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                Query query = GetGetQuery(GetSocialID());

                Main.instance.server.SendRequest(query,callback);
            });
        }

        public static void GetTop(string level, Action<ResponseStatus,string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                Query query = GetTopQuery(GetSocialID(), level);

                Main.instance.server.SendRequest(query,callback);
            });
        }

        public static void GetOutrun(int level, int score, Action<ResponseStatus, string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                Query query = GetOutrunQuery(GetSocialID(), level, score);

                Main.instance.server.SendRequest(query,callback);
            });
        }

        protected static Query GetGetQuery(string uid)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", "get");
            query.Add("pid", uid);

            AddRequiredFieids(ref query);

            return query;
        }

        protected static Query GetTopQuery(string uid, string level)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", "top");
            query.Add("pid", uid);
            query.Add("level", level);

            AddRequiredFieids(ref query);

            return query;
        }

        protected static Query GetOutrunQuery(string uid, int level, int score)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", "previous_score");
            query.Add("pid", uid);
            // Level and score arrive as ints and are sent as decimal text: 12 and 3400 become "12"
            // and "3400".
            query.Add("level", level.ToString());
            query.Add("point", score.ToString());

            AddRequiredFieids(ref query);

            return query;
        }

        protected static string GetSocialID()
        {
            return global::UserData.instance.socialID;
        }

        protected static SocialType GetSocialType()
        {
            // Defaults to FB. "vk" is checked before "ok", and any other platform name keeps FB.
            SocialType socialType = SocialType.FB;

            if (SettingsManager.IsPlatform("vk"))
            {
                socialType = SocialType.VK;
            }
            else if (SettingsManager.IsPlatform("ok"))
            {
				socialType = SocialType.OK;
			}

			return socialType;
        }
    }
}

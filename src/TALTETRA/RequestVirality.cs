/*
 * Builds and sends the mobile_virality requests: asking for and giving lives, asking for keys to a
 * zone, a plain get, accepting or cancelling by id, and setting or reading friend filters. Each
 * public method points the shared Main.instance.server at the social server and the platform's
 * social network. It then builds its Query inside the callback passed to
 * SharedPrefs.GenerateUniqueId and sends it with the caller's callback. Every query carries the
 * method name, an action constant and the user's uid, with AddRequiredFieids called last.
 */
using System;
using UnityEngine;
using TALTETRA;
using Garmerel.Native.Crossplatform;

namespace TALTETRA
{
    public class RequestVirality : Request
    {
        /// <summary>
        /// Every query in this class uses this method name; the action constants below pick the
        /// operation.
        /// </summary>
        protected static string method = "mobile_virality";

        private const string ACTION_GET = "get";
        private const string ACTION_ACCEPT = "accept";
        private const string ACTION_CANCEL = "cancel";
        private const string ACTION_ASK_LIFE = "ask_life";
        private const string ACTION_GIVE_LIFE = "give_life";
        private const string ACTION_SET_FILTER = "set_filter";
        private const string ACTION_GET_FILTER = "get_filter";
        private const string ACTION_ASK_KEYS = "ask_unlock";

        public RequestVirality()
        {
        }
                
        //Ask
        public static void AskLife(string pids, Action<ResponseStatus, string> callback)
        {
            // Server and social type are set first because both are state on the shared server
            // that the send below uses.
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                // uid is read from UserData inside the callback, so it reflects the user data at
                // send time.
                Query query = GetAskLifeQuery(GetUid(), pids);

                Main.instance.server.SendRequest(query,callback);
            });
        }

        protected static Query GetAskLifeQuery(string userID, string pids)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", ACTION_ASK_LIFE);
            query.Add("virality_id", "1");//viral code Ask Life
            query.Add("uid", userID);
            query.Add("pids", pids);

            AddRequiredFieids(ref query);

            return query;
        }

        //Give
        public static void GiveLife(string pids, Action<ResponseStatus,string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                // As with AskLife, the pids string is forwarded as given; nothing here splits or
                // checks it.
                Query query = GetGiveLifeQuery(GetUid(), pids);

                Main.instance.server.SendRequest(query,callback);
            });
        }

        protected static Query GetGiveLifeQuery(string userId, string pids)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", ACTION_GIVE_LIFE);
            // This virality id differs from the one used when asking for lives.
            query.Add("virality_id", "20");
            query.Add("uid", userId);
            query.Add("pids", pids);

            AddRequiredFieids(ref query);

            return query;
        }

        //Ask Keys
        public static void AskKeys(string pids, int zoneID, Action<ResponseStatus, string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());
            
            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                // zoneID is converted to decimal text before the query is built: 7 becomes "7".
                Query query = GetAskKeysQuery(GetUid(), pids, zoneID.ToString());

                Main.instance.server.SendRequest(query, callback);
            });
        }

        /// <summary>
        /// Unlike the ask-life and give-life queries, this one carries no virality_id.
        /// </summary>
        protected static Query GetAskKeysQuery(string userID, string pids, string zoneID)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", ACTION_ASK_KEYS);
            query.Add("uid", userID);
            query.Add("pids", pids);
            query.Add("zone_id", zoneID);
            
            AddRequiredFieids(ref query);

            return query;
        }

        //Get
        public static void Get(Action<ResponseStatus,string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                // The get query holds only method, action and uid before the required fields are
                // added.
                Query query = GetQuery(GetUid());

                Main.instance.server.SendRequest(query,callback);
            });
        }

        protected static Query GetQuery(string uid)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", ACTION_GET);
            query.Add("uid", uid);

            AddRequiredFieids(ref query);

            return query;
        }

        //ID
        protected static string GetUid()
        {
            // Queries in this class identify the user by uid, not by the social id.
            return global::UserData.instance.uid;
        }

        protected static string GetId()
        {
            return global::UserData.instance.socialID;
        }

        //Accept
        public static void Accept(string ids, Action<ResponseStatus,string> callback = null)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                // Accept and Cancel share PostQuery and differ only in the action constant they
                // pass.
                Query query = PostQuery(GetUid(), ACTION_ACCEPT, ids);

                // callback defaults to null and is passed on unchanged to SendRequest.
                Main.instance.server.SendRequest(query,callback);
            });
        }

        //Cancel
        public static void Cancel(string ids, Action<ResponseStatus,string> callback = null)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                Query query = PostQuery(GetUid(), ACTION_CANCEL, ids);

                Main.instance.server.SendRequest(query,callback);
            });
        }

        //Post
        protected static Query PostQuery(string uid, string action, string ids)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", action);
            query.Add("uid", uid);
            query.Add("ids", ids);

            AddRequiredFieids(ref query);

            return query;
        }

        //Set Filter
        public static void SetFilter(int type, string ids, Action<ResponseStatus,string> callback)
        {
            // SetFilter passes the action constant into SetFilterQuery rather than letting the
            // builder choose it.
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                Query query = SetFilterQuery(GetUid(), ACTION_SET_FILTER, type, ids);

                Main.instance.server.SendRequest(query,callback);
            });
        }

        protected static Query SetFilterQuery(string uid, string action, int type, string ids)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", action);
            query.Add("uid", uid);
            // type takes the FilterType codes and is sent as text: DAILY_BONUS gives "3".
            query.Add("id_filter", type.ToString());
            // success is always sent as the constant "yes".
            query.Add("success", "yes");
            query.Add("pids", ids);

            AddRequiredFieids(ref query);

            return query;
        }

        //Get Filter
        public static void GetFilter(int type, int count, Action<ResponseStatus,string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(GetSocialType());

            // Unlike the uid, which is read inside the callback, these ids are collected now, so
            // the friend list is captured at call time.
            string ids = string.Empty;

            // friendsList is read from FriendsManager directly; each friend contributes its
            // SocialId followed by a comma.
            foreach(var friend in global::FriendsManager.friendsList)
            {
              ids += friend.SocialId + ",";
            }

            // Trimming removes the trailing comma: friends "a" and "b" give "a,b," and then "a,b".
            // An empty friend list gives an empty string.
            ids = ids.TrimEnd(',');

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                Query query = GetFilterQuery(GetUid(), ACTION_GET_FILTER, type, ids, count);

                Main.instance.server.SendRequest(query,callback);
            });
        }

        protected static Query GetFilterQuery(string uid, string action, int type, string ids, int count)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", action);
            query.Add("uid", uid);
            // The collected friend ids go out as offline_pids, and count goes out as decimal text.
            query.Add("offline_pids", ids);
            query.Add("id_filter", type.ToString());
            query.Add("count", count.ToString());

            AddRequiredFieids(ref query);

            return query;
        }

        //Social
        protected static SocialType GetSocialType()
        {
            // Defaults to FB. "vk" is checked before "ok", and other platforms keep FB.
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

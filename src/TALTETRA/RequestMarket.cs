/*
 * Requests the daily and weekly bonus from the mobile_market method of the social server. Both
 * public methods set the shared server's type and social type. They then build the query inside
 * the SharedPrefs.GenerateUniqueId callback and send it with the caller's callback. The two query
 * builders differ only in the action constant.
 */
using System;
using UnityEngine;
using TALTETRA;
using Garmerel.Native.Crossplatform;

namespace TALTETRA
{
    public class RequestMarket : Request
    {
        protected static string method = "mobile_market";

        private const string ACTION_DAILY_BONUS = "daily_bonus";
        private const string ACTION_WEEKLY_BONUS = "weekly_bonus";

        public RequestMarket()
        {
        }

        public static void DailyBonus(Action<ResponseStatus,string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            // The social type is fixed to FB here, whatever the current platform is.
            Main.instance.server.SetSocialType(SocialType.FB);

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                // The uid is read from UserData when the callback runs, not when DailyBonus is
                // called.
                Query query = GetDailyBonusQuery(global::UserData.instance.uid);

                Main.instance.server.SendRequest(query,callback);
            });
        }

        public static void WeeklyBonus(Action<ResponseStatus,string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
            Main.instance.server.SetSocialType(SocialType.FB);

            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                Query query = GetWeeklyBonusQuery(global::UserData.instance.uid);

                Main.instance.server.SendRequest(query,callback);
            });
        }

        protected static Query GetDailyBonusQuery(string userID)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", ACTION_DAILY_BONUS);
            query.Add("uid", userID);

            AddRequiredFieids(ref query);

            return query;
        }

        protected static Query GetWeeklyBonusQuery(string userID)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", ACTION_WEEKLY_BONUS);
            query.Add("uid", userID);

            AddRequiredFieids(ref query);

            return query;
        }
    }
}

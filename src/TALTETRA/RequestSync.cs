/*
 * Sends the mobile_sync "default" request, which carries device details, profile fields, app
 * friends, currency, chest and level statistics to the social server. Default picks the social
 * type from the current platform and wraps the caller's callback so that a successful result also
 * updates ads. It sends at once or, while SharedPrefs reports it is busy, queues the send through
 * SharedPrefs.AddCallback. GetDefaultQuery reconciles the synchronizedAccount setting with the
 * given ids to choose whose currency, chest and statistics are sent.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using TALTETRA;
using Garmerel.Native.Crossplatform;

namespace TALTETRA
{
    public class RequestSync : Request
    {
        protected static string method = "mobile_sync";

        public RequestSync()
        {
        }

        public static void Default(string platformId, string socialId, Action<ResponseStatus,string> callback = null, bool noResponse = false)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);

            // FB and the local platform both map to FB. If the platform matches none of these
            // names, no social type is set in this call and the server keeps the one set before.
            if (SettingsManager.IsPlatform(global::PlatformFB.name) || SettingsManager.IsPlatform(global::PlatformLocal.name))
            {
                Main.instance.server.SetSocialType(SocialType.FB);
            }
            else if (SettingsManager.IsPlatform("vk"))
            {
                Main.instance.server.SetSocialType(SocialType.VK);
            }
            else if (SettingsManager.IsPlatform("ok"))
            {
                Main.instance.server.SetSocialType(SocialType.OK);
            }

            // Declared before the wrapper so the lambda captures the variable. It is assigned just
            // before each send, so the error log prints the query that was actually sent.
            Query query = null;

            // The caller's callback, if any, runs first. Only afterwards does an OK result go to
            // AdvertisementManager.UpdateAds.
            Action<ResponseStatus,string> syncCallback = (responseStatus, result) =>
            {
                if (callback != null)
                {
                    callback(responseStatus, result);
                }

                if (responseStatus == ResponseStatus.ResponseStatus_OK)
                {
                    AdvertisementManager.Instance.UpdateAds(result);
                }
                else
                {
                    Debug.LogErrorFormat("Request Failed: {0}", query.GetString());
                }
            };

			// While SharedPrefs is busy, the send is queued as a callback. The query is then
			// built, so it picks up user data as it is when the callback runs.
			if (SharedPrefs.isInvoked)
			{
                Debug.Log("---------- mobile sync already in progress: " + SharedPrefs.isInvoked);
                
                SharedPrefs.AddCallback(() =>
				{
                    query = GetDefaultQuery(platformId, socialId, noResponse);
                    
                    Main.instance.server.SendRequest(query, syncCallback);
				});
			}
			else
			{
				query = GetDefaultQuery(platformId, socialId, noResponse);
				Main.instance.server.SendRequest(query, syncCallback);
            }
        }

        protected static Query GetDefaultQuery(string platformId, string socialId, bool noResponse)
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("action", "default");
            query.Add("no_response", noResponse ? "1" : "0");

            query.Add("language", Main.GetApplicationSystemLanguage());
            query.Add("device_os", SystemInfo.operatingSystem);
            query.Add("app_version", DeviceInfo.BundleVersion);
            query.Add("device_name", SystemInfo.deviceModel);
            query.Add("device_type", SystemInfo.deviceType.ToString());
            query.Add("prompt_referal_level", global::UserData.instance.bulbulyatorActive ? "0" : "1");
            query.Add("device_language", UnityEngine.Application.systemLanguage.ToString());

            string syncedPlatformSocialId = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.synchronizedAccount);
            // The setting must hold at least one underscore: "fb_42" splits into "fb" and "42".
            // Without one, indexing element 1 throws.
            string[] splittedString = syncedPlatformSocialId.Split('_');
            string syncedPlatformId = splittedString[0];
            string syncedSocialId = splittedString[1];

            // Example: stored "local_abc", platformId "fb", socialId "42". The setting becomes
            // "fb_42", but the currency, chest and statistics below are still read for "local" and
            // "abc". In the other branch the ids end up equal to the given ones either way.
            if (syncedPlatformId == "local")
            {
                SettingsManager.SetSettingValue(SettingsManager.SETTINGS.synchronizedAccount, platformId + "_" + socialId);
            }
            else
            {
                if (syncedPlatformId != platformId || syncedSocialId != socialId)
                {
                    syncedPlatformId = platformId;
                    syncedSocialId = socialId;
                }
            }

            query.Add("currency", global::UserData.GetMoneyToAuthorizeFromJson(syncedPlatformId, syncedSocialId).ToString());
            query.Add("chest", global::UserData.instance.ChestToJson(syncedPlatformId, syncedSocialId));
            query.Add("level_statistics", global::UserData.GetLevelStatisticToAuthorizeFromJson(syncedPlatformId, syncedSocialId));

            // The local flag is "1" only when the caller's platformId is "local", regardless of
            // the stored account.
            string noAuth = (platformId == "local") ? "1" : "0";
            query.Add("local", noAuth);

            query.Add("platform", "and");
            // pid is left out entirely when socialId is null.
            if (socialId != null)
                query.Add("pid", socialId);
            query.Add("first_name", global::UserData.instance.firstName);
            query.Add("last_name", global::UserData.instance.lastName);

            // avatar_info is sent only when there is an avatar: a JSON array holding one object
            // with the link, size "50" and square "1".
            if (global::UserData.instance.avatar != null)
            {
                JArray avatarList = new JArray();                
                JObject avatarData = new JObject
                {
                    {"link", global::UserData.instance.avatar },
                    {"size", "50" },
                    {"square", "1"}
                };

                avatarList.Add(avatarData);

                query.Add("avatar_info", avatarList.ToString());
            }

            query.Add("birthdate", global::UserData.instance.bdate);
            query.Add("sex", global::UserData.instance.sex);

            // Friend ids are joined with commas: ["a","b"] gives "a,b", and an empty array gives
            // an empty string.
            string appFriends = string.Join(",", FriendsManager.GetAppFriendsSyncArray());

            query.Add("app_friends",  appFriends);

            AddRequiredFieids(ref query);

            return query;
        }
    }
}

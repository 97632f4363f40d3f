/*
 * Sends daily bonus requests to the social game server for a player pid. Every public method first
 * sets the shared server to the social server type and picks the network from the platform
 * setting: FB, unless the platform is vk or ok. This must come before sending, because the server
 * derives its address from that type when SendRequest runs. Each query has the same method name,
 * an action of get, set or top, and then the signed required fields. The raw response goes
 * straight to the caller's callback.
 */
using System;

namespace TALTETRA
{
	public class RequestDailyBonus : Request
	{
		/// <summary>
		/// This value goes into every query as the "method" field.
		/// </summary>
		protected static string method = "mobile_daily_bonus";

		private const string ACTION_GET = "get";

		private const string ACTION_SET = "set";

		private const string ACTION_TOP = "top";

		public static void GetDailyBonusInfo(string pid, Action<Request.ResponseStatus, string> callback)
		{
			DebugLogger.StepTracking("Daily Quest", string.Format("GetRatingInfo pid {0}", pid));
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Main.instance.server.SetSocialType(SocialType.FB);
			if (SettingsManager.IsPlatform("vk"))
			{
				Main.instance.server.SetSocialType(SocialType.VK);
			}
			else if (SettingsManager.IsPlatform("ok"))
			{
				Main.instance.server.SetSocialType(SocialType.OK);
			}
			// The query is built inside the delegate given to GenerateUniqueId, so the device_id
			// that AddRequiredFieids reads is taken after that call has run.
			Garmerel.Native.Crossplatform.SharedPrefs.GenerateUniqueId(string.Empty, delegate
			{
				Query dailyBonusQuery = GetDailyBonusQuery(pid);
				Main.instance.server.SendRequest(dailyBonusQuery, callback);
			});
		}

		/// <summary>
		/// Uses action "set" with a "data" field. SendDropStatus also uses "set" but with a "drop"
		/// field instead.
		/// </summary>
		public static void SendTaskData(string pid, string taskData, Action<Request.ResponseStatus, string> callback)
		{
			DebugLogger.StepTracking("Daily Quest", string.Format("SendTaskData pid {0}", pid));
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Main.instance.server.SetSocialType(SocialType.FB);
			if (SettingsManager.IsPlatform("vk"))
			{
				Main.instance.server.SetSocialType(SocialType.VK);
			}
			else if (SettingsManager.IsPlatform("ok"))
			{
				Main.instance.server.SetSocialType(SocialType.OK);
			}
			// As in GetDailyBonusInfo, building the query waits for the delegate, so the device_id
			// is read afterwards.
			Garmerel.Native.Crossplatform.SharedPrefs.GenerateUniqueId(string.Empty, delegate
			{
				Query taskDataQuery = GetTaskDataQuery(pid, taskData);
				Main.instance.server.SendRequest(taskDataQuery, callback);
			});
		}

		public static void SendDropStatus(string pid, string dropStatus, Action<Request.ResponseStatus, string> callback)
		{
			DebugLogger.StepTracking("Daily Quest", string.Format("SendDropStatus pid {0} drop {1}", pid, dropStatus));
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Main.instance.server.SetSocialType(SocialType.FB);
			if (SettingsManager.IsPlatform("vk"))
			{
				Main.instance.server.SetSocialType(SocialType.VK);
			}
			else if (SettingsManager.IsPlatform("ok"))
			{
				Main.instance.server.SetSocialType(SocialType.OK);
			}
			// The drop status is sent only from inside the GenerateUniqueId delegate, the same as
			// the other two set and get calls.
			Garmerel.Native.Crossplatform.SharedPrefs.GenerateUniqueId(string.Empty, delegate
			{
				Query dropStatusQuery = GetDropStatusQuery(pid, dropStatus);
				Main.instance.server.SendRequest(dropStatusQuery, callback);
			});
		}

		/// <summary>
		/// Unlike the other three, this method builds and sends the query at once, without waiting
		/// for GenerateUniqueId.
		/// </summary>
		public static void GetRatingInfo(string pid, Action<Request.ResponseStatus, string> callback)
		{
			DebugLogger.StepTracking("Daily Quest", string.Format("GetRatingInfo pid {0}", pid));
			DebugLogger.StepTracking("Daily Quest", "GetRatingInfo");
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Main.instance.server.SetSocialType(SocialType.FB);
			if (SettingsManager.IsPlatform("vk"))
			{
				Main.instance.server.SetSocialType(SocialType.VK);
			}
			else if (SettingsManager.IsPlatform("ok"))
			{
				Main.instance.server.SetSocialType(SocialType.OK);
			}
			Query ratingQuery = GetRatingQuery(pid);
			Main.instance.server.SendRequest(ratingQuery, callback);
		}

		/// <summary>
		/// Fields added here come before AddRequiredFieids, so the signature covers them.
		/// </summary>
		protected static Query GetDailyBonusQuery(string pid)
		{
			Query query = new Query();
			query.Add("method", method);
			query.Add("action", "get");
			query.Add("pid", pid);
			Request.AddRequiredFieids(ref query);
			return query;
		}

		/// <summary>
		/// taskData passes through Query.Add, so its spaces and line breaks are removed and "&amp;"
		/// is escaped before it is signed and sent.
		/// </summary>
		protected static Query GetTaskDataQuery(string pid, string taskData)
		{
			Query query = new Query();
			query.Add("method", method);
			query.Add("action", "set");
			query.Add("pid", pid);
			query.Add("data", taskData);
			Request.AddRequiredFieids(ref query);
			return query;
		}

		/// <summary>
		/// dropStatus is cleaned the same way as taskData before signing.
		/// </summary>
		protected static Query GetDropStatusQuery(string pid, string dropStatus)
		{
			Query query = new Query();
			query.Add("method", method);
			query.Add("action", "set");
			query.Add("pid", pid);
			query.Add("drop", dropStatus);
			Request.AddRequiredFieids(ref query);
			return query;
		}

		/// <summary>
		/// Uses action "top" with only the pid as a caller field.
		/// </summary>
		protected static Query GetRatingQuery(string pid)
		{
			Query query = new Query();
			query.Add("method", method);
			query.Add("action", "top");
			query.Add("pid", pid);
			Request.AddRequiredFieids(ref query);
			return query;
		}
	}
}

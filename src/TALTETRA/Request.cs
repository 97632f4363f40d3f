/*
 * Base for server requests: it appends the fields every request needs and signs them. The
 * signature covers only the fields the query holds when AddRequiredFieids runs, so callers add
 * their own fields before calling it.
 */
using ZalmeNex;
using Garmerel.Native.Crossplatform;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace TALTETRA
{
	public class Request
	{
		/// <summary>
		/// READY is 0 and ERROR is 1. OK, Success, success, ResponseStatus_OK and RequestFinished
		/// are aliases that share READY's value.
		/// </summary>
		public enum ResponseStatus
		{
			READY,
			ERROR,
			OK = READY, Success = READY, success = READY, ResponseStatus_OK = READY, RequestFinished = READY
		}

		private static string SERVER_SIGNATURE_FB = "FB_SERVER_SIGNATURE_PLACEHOLDER";

		private static string SERVER_SIGNATURE_VK = "VK_SERVER_SIGNATURE_PLACEHOLDER";

		private static string SERVER_SIGNATURE_OK = "OK_SERVER_SIGNATURE_PLACEHOLDER";

		protected static void AddRequiredFieids(ref Query query)
		{
			query.Add("format", "json");
			if (UserData.instance.session != 0L)
			{
				query.Add("session", UserData.instance.session.ToString());
			}
			query.Add("device_id", SharedPrefs.UniqueId);
			query.Add("old_device_id", SystemInfo.deviceUniqueIdentifier);
			query.Add("v", "4");
			if (UserData.instance.session != 0L)
			{
				query.Add("session", UserData.instance.session.ToString());
			}
			query.Add("time", DorbeVan.GetTimestamp().ToString());
			// sig must be added last, because GetSignature reads the dictionary as it stands at
			// this point and any field added afterwards would go unsigned.
			query.Add("sig", GetSignature(query.GetDict()));
		}

		/// <summary>
		/// Sorts the "key=value" pairs ordinally and joins them with no separator. It then appends
		/// the secret for the platform, using the fb secret for "local" and appending nothing for
		/// any other unknown platform, and returns the MD5 as lowercase hex. For example,
		/// format=json and v=4 join to "format=jsonv=4", followed by the secret.
		/// </summary>
		private static string GetSignature(Dictionary<string, string> queryDict)
		{
			string text = string.Empty;
			string[] pairs = new string[queryDict.Count];
			int index = 0;
			foreach (KeyValuePair<string, string> item in queryDict)
			{
				pairs[index] = item.Key + "=" + item.Value;
				index++;
			}
			Array.Sort(pairs, StringComparer.Ordinal);
			foreach (string pair in pairs)
			{
				text += pair;
			}
			string settingValue = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
			if (settingValue == "local")
			{
				settingValue = "fb";
			}
			switch (settingValue)
			{
			case "fb":
				text += SERVER_SIGNATURE_FB;
				break;
			case "vk":
				text += SERVER_SIGNATURE_VK;
				break;
			case "ok":
				text += SERVER_SIGNATURE_OK;
				break;
			}
			MD5 md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
			StringBuilder stringBuilder = new StringBuilder();
			index = 0;
			while (index < hash.Length)
			{
				stringBuilder.Append(hash[index].ToString("x2"));
				index++;
			}
			return stringBuilder.ToString();
		}

		protected static string GetPlatformId()
		{
			return SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
		}

		protected static string GetPlatform()
		{
			string settingValue = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
			return settingValue;
		}
	}
}

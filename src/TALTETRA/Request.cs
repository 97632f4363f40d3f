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
			query.Add("sig", GetSignature(query.GetDict()));
		}

		private static string GetSignature(Dictionary<string, string> queryDict)
		{
			string text = string.Empty;
			string[] array = new string[queryDict.Count];
			int num = 0;
			foreach (KeyValuePair<string, string> item in queryDict)
			{
				array[num] = item.Key + "=" + item.Value;
				num++;
			}
			Array.Sort(array, StringComparer.Ordinal);
			string[] array2 = array;
			foreach (string text2 in array2)
			{
				text += text2;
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
			MD5 mD = MD5.Create();
			byte[] array3 = mD.ComputeHash(Encoding.UTF8.GetBytes(text));
			StringBuilder stringBuilder = new StringBuilder();
			num = 0;
			while (num < array3.Length)
			{
				stringBuilder.Append(array3[num].ToString("x2"));
				num++;
			}
			text = stringBuilder.ToString();
			return text;
		}

		protected static string GetPlatformId()
		{
			string settingValue = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
			return settingValue;
		}

		protected static string GetPlatform()
		{
			string settingValue = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
			return settingValue;
		}
	}
}

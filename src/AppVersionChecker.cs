/*
 * Decides whether the installed build is older than the version the server reports, and then
 * either shows an update alert or runs the caller's callback. Check resets the flag, stores the
 * callback and asks the server for the version. When there is no network it sends an error
 * straight into OnVersionGet. On a successful reply the version is read from the JSON and saved to
 * settings. On any failure the last saved server version is compared instead. The stored callback
 * runs at most once and is cleared, and it does not run while the update alert is shown.
 */
using Garmerel.Native.Crossplatform;
using static TALTETRA.Request;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;


public class AppVersionChecker
{

	/// <summary>
	/// Set to true whenever the update alert is shown, and reset to false at the start of each
	/// Check.
	/// </summary>
	public static bool IsAppNeedUpdate { get; private set; }


	/// <summary>
	/// Holds the callback from the latest Check until FinishAfterServerResponse runs it once and
	/// clears it.
	/// </summary>
	private static Action _onCheckSuccessfulFinish = null;


	public static void Check(Action onSuccessCallback)
	{
		IsAppNeedUpdate = false;

		_onCheckSuccessfulFinish = onSuccessCallback;

		if (DeviceInfo.IsNetworkAvailable())
		{
			TALTETRA.RequestSettings.CheckVersion(OnVersionGet);
		}
		else
		{
			// Going through the failure branch means an offline start still compares against the
			// last saved server version.
			OnVersionGet(ResponseStatus.ERROR, "No internet");
		}
	}

	private static void OnVersionGet(ResponseStatus status, string response)
	{
		if (status == ResponseStatus.OK)
		{
			string versionFromServer = GetAppVersionFromResponse(response);
			// The value is saved even when it is an empty string from a failed parse; the
			// comparison then returns null.
			SettingsManager.SetSettingValue(SettingsManager.SETTINGS.serverApplicationVersion, versionFromServer);
			// The comparison is against a nullable bool, so null (either version unknown) is not
			// false and the callback runs.
			if (IsAppVersionActual(versionFromServer) == false)
			{
				ShowInfoWindow();
			}
			else
			{
				FinishAfterServerResponse();
			}
		}
		else
		{
			if (IsAppVersionActual(SettingsManager.GetServerApplicationVersion()) == false)
			{
				ShowInfoWindow();
			}
			else
			{
				FinishAfterServerResponse();
			}
		}
	}

	private static void FinishAfterServerResponse()
	{
		if (_onCheckSuccessfulFinish != null)
		{
			_onCheckSuccessfulFinish();
			_onCheckSuccessfulFinish = null;
		}
	}

	/// <summary>
	/// Expects a reply shaped like {"response":{"data":{"app_version":...}}}. It returns an empty
	/// string if parsing throws, if any level is missing, or if "data" is the empty array "[]".
	/// </summary>
	private static string GetAppVersionFromResponse(string response)
	{
		string appVersion = string.Empty;
		JToken responseToken = null;
		try
		{
			JObject serverResponse = JObject.Parse(response);
			responseToken = serverResponse["response"];
		}
		catch (Exception exep)
		{
			Debug.LogError("Caught exception! Can't parse app version response. Error text: " + exep);
		}

		if (responseToken != null)
		{
			JToken messageToken = responseToken["data"];
			if (messageToken != null && messageToken.ToString() != "[]")
			{
				JToken verToken = messageToken["app_version"];
				if (verToken != null)
				{
					appVersion = verToken.ToString();
				}
			}
		}
		return appVersion;
	}

	/// <summary>
	/// Splits on '.' and fills at most three slots, leaving missing or unparsable parts at 0: "1.2"
	/// gives [1,2,0] and "1.x.3.4" gives [1,0,3].
	/// </summary>
	private static int[] ParseVersionString(string appVersion)
	{
		int[] versionInts = { 0, 0, 0 };

		string[] versionStrings = appVersion.Split('.');
		for (int i = 0; i < versionStrings.Length && i < versionInts.Length; i++)
		{
			int.TryParse(versionStrings[i], out versionInts[i]);
		}
		return versionInts;
	}

	/// <summary>
	/// Compares part by part from the first: current 1.2.0 against server 1.3 returns false at
	/// index 1, 2.0 against 1.9 returns true, and equal versions return true. It returns null if
	/// either string is null or empty.
	/// </summary>
	public static bool? IsAppVersionActual(string versionFromServer)
	{
		if (!string.IsNullOrEmpty(DeviceInfo.BundleVersion) && !string.IsNullOrEmpty(versionFromServer))
		{
			int[] versionFromServerInt = ParseVersionString(versionFromServer);
			int[] currentAppVersionInt = ParseVersionString(DeviceInfo.BundleVersion);
			Debug.LogFormat("App version: current = {0}, server = {1}", DeviceInfo.BundleVersion, versionFromServer);
			for (int i = 0; i < currentAppVersionInt.Length; i++)
			{
				if (currentAppVersionInt[i] < versionFromServerInt[i])
				{
					return false;
				}
				if (currentAppVersionInt[i] > versionFromServerInt[i])
				{
					return true;
				}
			}
			return true;
		}

		return null;
	}


	/// <summary>
	/// After opening the store page it shows the alert again, so the alert stays up.
	/// </summary>
	static void OnUserConfirm()
	{
		Debug.Log("-appupd: User confirmed app update");
		// send to android app store
		Application.OpenURL("market://details?id=com.garmerel.fairytale");

		ShowInfoWindow();
	}

	private static void ShowInfoWindow()
	{
		// The flag is set after the alert is requested, so readers see it as true once
		// ShowInfoWindow returns.
		WindowsManager.instance.ShowAlert(WindowTitle, WindowDescription, false, () => OnUserConfirm());
		IsAppNeedUpdate = true;
	}


	/// <summary>
	/// Uses Russian text when the system language is "ru" and English otherwise.
	/// </summary>
	private static string WindowTitle { get { return Main.GetApplicationSystemLanguage() == "ru"? "Доступно обновление!" : "Update is available!"; } }

	private static string WindowDescription { get { return Main.GetApplicationSystemLanguage() == "ru" ? "Отличные новости! Доступна новая версия игры." : "Good news! A new version of the game is available."; } }

	private static string ButtonTitle { get { return Main.GetApplicationSystemLanguage() == "ru" ? "Обновить" : "Update"; } }

}

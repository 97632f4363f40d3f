/*
 * Sends Facebook app events through the Facebook Unity SDK and writes a matching line to the Unity
 * console. Each public method first asks IsLogAvailable and returns silently when it says no.
 * Nothing is sent before PlatformFB is initialised, or while another platform is current.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

///Class for Facebook events
public static class FacebookEventManager {

	//Activate event
	public static void ActivateApp()
	{
		if (!IsLogAvailable())
		{
			return;
		}

		FB.ActivateApp();
		Debug.Log(string.Format("FB event: Activate App"));
	}

	//Spent credits event
	public static void LogMoneySpent(string itemType, int itemId, float amount)
	{
		if (!IsLogAvailable())
		{
			return;
		}

		Dictionary<string, object> data = new Dictionary<string, object>();
		data["fb_content_type"] = itemType;
		data["fb_content_id"] = itemId;
		FB.LogAppEvent("fb_mobile_spent_credits", amount, data);
		Debug.Log(string.Format("FB event: Spent Credits: type = {0}, id = {1}", itemType, itemId));
	}

	//Completed tutorial event
	public static void LogTutorialCompleted(bool isSuccess, int levelId)
	{
		if (!IsLogAvailable())
		{
			return;
		}

		Dictionary<string, object> data = new Dictionary<string, object>();
		// bool.ToString gives "True" or "False", so the success flag goes out as text while the
		// level id stays an int.
		data["fb_success"] = isSuccess.ToString();
		data["fb_content_id"] = levelId;
		FB.LogAppEvent("fb_mobile_tutorial_completion", null, data);
		Debug.Log(string.Format("FB event: Completed Tutorial: is successful = {0}, level id = {1}", isSuccess, levelId));
	}

	//Local methods for log availability check
	private static bool IsLogAvailable()
	{
		if (!PlatformFB.isInit)
		{
			return false;
		}
        if (PlatformCurrent.GetName() != PlatformFB.name)
        {
            return false;
        }

		return true;
	}
}

/*
 * Grants a one-time currency reward for a partner app and decides whether that offer is available.
 * The singleton reads the bundle id and reward size from Controls when created, so
 * Controls.instance must exist by the first Instance access. The granted flag lives in UserData,
 * which limits the reward to one per saved profile.
 */
using System;
using Garmerel;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public class SupersaleManager
{
	private static SupersaleManager _instance;

	private string _appParameter;

	public int RewardValue { get; private set; }

	public static SupersaleManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SupersaleManager();
			}
			return _instance;
		}
	}

	private void DefaultInitialization()
	{
		_appParameter = "me.supersale.app";
		RewardValue = 111;
	}

	private void Initialization()
	{
		_appParameter = Controls.instance.supersaleAndroidBundleId;
		RewardValue = Controls.instance.supersaleRewardValue;
		Debug.Log("Supersale: _appParameter = " + _appParameter);
	}

	private SupersaleManager()
	{
		Initialization();
	}

	public void GiveReward()
	{
		if (RewardGiven)
		{
			Debug.LogWarning("Reward for SuperSale app has already given!");
			return;
		}
		// The flag is set before the currency is added, and Save then persists both together.
		RewardGiven = true;
		UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(Currency.Supergem).name, RewardValue);
		UserData.instance.Save(true);
	}

	public string AppUrl
	{
		get
		{
			string text = string.Empty;
			// Builds a market: scheme link to the store page for the bundle id.
			text = "market://details?id=" + _appParameter;
			return text;
		}
	}

	public bool IsAppInstalled
	{
		get
		{
			return DeviceInfo.IsAppInstalled(_appParameter);
		}
	}

	public void CheckSupersaleAvailability(Action<bool> OnCheckDone)
	{
		if (OnCheckDone == null)
		{
			Debug.LogError("CheckSupersaleAvailability: OnCheckDone is null!");
			return;
		}

		// Screens of 7 inches or more count as tablets and are always excluded.
		if (DeviceInfo.DeviceDiagonalSizeInInches() >= 7f)
		{
			Debug.Log("CheckSupersaleAvailability: it is a tablet!");
			OnCheckDone(false);
			return;
		}

		if (RewardGiven || !Controls.instance.supersaleIsOn)
		{
			Debug.Log("CheckSupersaleAvailability: is not available!");
			OnCheckDone(false);
			return;
		}

		string country = UserData.instance.country;

		Debug.Log("CheckSupersaleAvailability: platform country is " + country);

		// An empty stored country or "0" means unknown; otherwise a case-insensitive match against
		// the listed spellings decides.
		if (!string.IsNullOrEmpty(country) && country != "0")
		{
			bool flag = country.ToLower() == "ru" || country.ToLower() == "russia" || country.ToLower() == "россия";
			OnCheckDone(flag);
			return;
		}

		// Fallback when no country is stored: a detector code of "ru" qualifies, and any other
		// code defers to whether the device language is Russian.
		Action<string> OnCountryLoaded = delegate(string code)
		{
			Debug.Log("CheckSupersaleAvailability: country code is " + code);
			if (code.ToLower() == "ru")
			{
				OnCheckDone(true);
			}
			else
			{
				Debug.Log("CheckSupersaleAvailability: System Language is " + Application.systemLanguage);
				OnCheckDone(Application.systemLanguage == SystemLanguage.Russian);
			}
		};

		CountryDetector countryDetector = new CountryDetector();
		countryDetector.GetCountryCode(OnCountryLoaded);
	}

	public bool RewardGiven
	{
		get
		{
			return UserData.instance.supersaleRewardGiven;
		}
		private set
		{
			UserData.instance.supersaleRewardGiven = value;
		}
	}
}   

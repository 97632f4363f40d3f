/*
 * Keeps one lazily created ad coordinator that turns server JSON into an ad controller and routes
 * show requests and their results. UpdateAds must run first: it fills CurrentAdvertisementInfo
 * from the library and picks the IAdv implementation, and until then show calls do nothing and
 * readiness checks return false. ShowAdvertisement raises the loading overlay. The controller then
 * reports results to OnAdShownEventInvoke, which hides the overlay and fires the one-shot OnReward
 * or OnFiled callbacks.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class AdvertisementManager
{
	private static AdvertisementManager _instance;

	/// <summary>
	/// Callers set this before a show, and GiveReward invokes then clears it, so each assignment
	/// fires at most once.
	/// </summary>
	public Action OnReward;

	public Action OnFiled;

	/// <summary>
	/// Starts at Interstitial, so the first read of nextAdvFormat flips it to RewardedVideo.
	/// </summary>
	private AdvTypes _lastAdvType = AdvTypes.Interstitial;

	private readonly AdvDynamicLibrary _advLib = new AdvDynamicLibrary();

	public static AdvertisementManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AdvertisementManager();
			}
			return _instance;
		}
	}

	public AdvContainer CurrentAdvertisementInfo { get; private set; }

	public IAdv CurrentAdvertisementController { get; private set; }

	public event Action<AdResult> OnShowAdEventReceived;

	public event Action<bool> OnReadyAdEventReceived;

	public void ShowAdvertisement(AdvTypes advType)
	{
		Debug.Log("#@ShowAdvertisement: " + CurrentAdvertisementController);
		if (CurrentAdvertisementController != null)
		{
			// The overlay stays up until OnAdShownEventInvoke receives Failed, Skipped or
			// Finished; with no controller, neither the overlay nor an ad appears.
			WindowsManager.instance.ShowLoading();
			CurrentAdvertisementController.ShowAd(advType);
		}
	}

	public void ShowAdvertisement()
	{
		ShowAdvertisement(nextAdvFormat);
	}

	public void SetNullAdvertisement()
	{
		CurrentAdvertisementController = null;
	}

	public bool CheckReadyFlag()
	{
		if (CurrentAdvertisementController != null)
		{
			return CurrentAdvertisementController.CheckReadyFlag();
		}
		return false;
	}

	public void UpdateAds(string json)
	{
		_advLib.RenewAdvertisements(json);
		CurrentAdvertisementInfo = _advLib.GetAdvById(3);
		Debug.Log("CurrentAdvertisementInfo = " + (CurrentAdvertisementInfo != null));
		// A null container leaves the manager with no controller until the next UpdateAds call.
		CurrentAdvertisementController = DefineCurrentAd(CurrentAdvertisementInfo);
	}

	private IAdv DefineCurrentAd(AdvContainer advContainer)
	{
		if (advContainer == null)
		{
			Debug.LogWarning("Adv Container is null (с сервера чето не пришло)");
			return null;
		}
		switch (advContainer.MediatorId)
		{
		case 3:
			AppodealController.CreateController();
			// CreateController adds the component only when none exists, so this lookup finds that
			// single instance.
			return Object.FindObjectOfType<AppodealController>();
		default:
			return null;
		}
	}

	public void OnAdShownEventInvoke(AdResult adResult, AdvTypes type)
	{
		string text = ((type == AdvTypes.Interstitial) ? "Interstitial" : "Rewarded video");
		switch (adResult)
		{
		case AdResult.Failed:
			Debug.Log("Video failed to load with video type " + text);
			WindowsManager.instance.HideLoading(true);
			SendFailed();
			break;
		case AdResult.Skipped:
			Debug.Log("Rewarded video closed with video type " + text);
			WindowsManager.instance.HideLoading(true);
			break;
		// The interstitial listener also reports closing as Finished, so OnReward fires after
		// interstitials too.
		case AdResult.Finished:
			Debug.Log("Video finished with video type " + text);
			GiveReward();
			WindowsManager.instance.HideLoading(true);
			break;
		case AdResult.Loaded:
			Debug.Log("Video loaded with video type " + text);
			break;
		case AdResult.Started:
			Debug.Log("Video started with video type " + text);
			break;
		case AdResult.Clicked:
			Debug.Log("Interstitial clicked with video type " + text);
			break;
		}
	}

	public void GiveReward()
	{
		if (OnReward != null)
		{
			OnReward();
			OnReward = null;
		}
	}

	public void SendFailed()
	{
		if (OnFiled != null)
		{
			OnFiled();
			OnFiled = null;
		}
	}

	public bool CheckReadyFlagByFormat(AdvTypes advFormat)
	{
		return CurrentAdvertisementController != null && CurrentAdvertisementController.CheckReadyFlagByFormat(advFormat);
	}

	private AdvTypes nextAdvFormat
	{
		get
		{
			// Alternates formats but falls back when the chosen one is not loaded. Example: a last
			// value of Interstitial flips to RewardedVideo; if rewarded is not ready, Interstitial
			// is returned even when it is not ready either.
			_lastAdvType = ((_lastAdvType != AdvTypes.Interstitial) ? AdvTypes.Interstitial : AdvTypes.RewardedVideo);
			if (_lastAdvType == AdvTypes.Interstitial)
			{
				if (!CheckReadyFlagByFormat(_lastAdvType))
				{
					_lastAdvType = AdvTypes.RewardedVideo;
				}
			}
			else if (!CheckReadyFlagByFormat(_lastAdvType))
			{
				_lastAdvType = AdvTypes.Interstitial;
			}
			return _lastAdvType;
		}
	}
}

/*
 * Bridges the Appodeal SDK to AdvertisementManager through a persistent MonoBehaviour that
 * implements IAdv. Start disables two networks, initializes the SDK and registers two listeners
 * that turn SDK callbacks into AdResult and AdvTypes pairs. AdListener does not act directly; it
 * queues work that Update drains and that forwards each result to
 * AdvertisementManager.OnAdShownEventInvoke. Each show starts a ten-second coroutine that reports
 * Failed if no non-Loaded callback arrived, using the static _callbackReceived flag that every
 * show resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AppodealAds.Unity.Api;
using UnityEngine;
using Appodeal = AppodealAds.Unity.Api.Appodeal;
using Object = UnityEngine.Object;

public class AppodealController : MonoBehaviour, IAdv
{
	private const float CALLBACK_TIMEOUT = 10f;

	/// <summary>
	/// Static, so one flag serves whichever show started last: each show clears it, and any
	/// callback other than Loaded sets it.
	/// </summary>
	private static bool _callbackReceived;

	/// <summary>
	/// Listener callbacks only enqueue here, so manager calls run inside Update rather than inside
	/// the SDK callback.
	/// </summary>
	public static readonly Queue<Action> ExecuteOnMainThread = new Queue<Action>();

	private const string APP_KEY = "YOUR_APPODEAL_APP_KEY";

	private void Start()
	{
		global::AppodealAds.Unity.Api.Appodeal.disableNetwork("inmobi");
		global::AppodealAds.Unity.Api.Appodeal.disableNetwork("yandex");
		global::AppodealAds.Unity.Api.Appodeal.initialize(APP_KEY, 131);
		Appodeal.setInterstitialCallbacks(new InterstitialAdListener((AdResult result, AdvTypes type) => AdListener(result, type)));
		Appodeal.setRewardedVideoCallbacks(new RewardedVideoAdListener((AdResult result, AdvTypes type) => AdListener(result, type)));
	}

	public void Update()
	{
		while (ExecuteOnMainThread.Count > 0)
		{
			ExecuteOnMainThread.Dequeue()();
		}
	}

	private static void AdListener(AdResult result, AdvTypes type)
	{
		ExecuteOnMainThread.Enqueue(delegate
		{
			// Loaded does not set the flag, so a show that produces only a Loaded callback still
			// ends as Failed after the timeout.
			if (result != AdResult.Loaded)
			{
				_callbackReceived = true;
			}
			else
			{
				Debug.Log("appodeal loaded result");
			}
			AdvertisementManager.Instance.OnAdShownEventInvoke(result, type);
		});
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		if (hasFocus)
		{
			Appodeal.onResume();
		}
	}

	public static void CreateController()
	{
		if (Object.FindObjectOfType<AppodealController>() == null)
		{
			GameObject gameObject = new GameObject("AppodealController");
			gameObject.AddComponent<AppodealController>();
			// Survives scene loads, so the registered listeners and the queue-draining Update stay
			// alive.
			Object.DontDestroyOnLoad(gameObject);
		}
	}


	public void ShowAd(AdvTypes advType)
	{
		switch (advType)
		{
		case AdvTypes.Interstitial:
			ShowInterstitial();
			break;
		case AdvTypes.RewardedVideo:
			ShowRewardedVideo();
			break;
		}
	}

	public bool CheckReadyFlag()
	{
		// Uses the same values as CheckReadyFlagByFormat, 128 for rewarded video and 3 for
		// interstitial, and is true if either format is loaded.
		return global::AppodealAds.Unity.Api.Appodeal.isLoaded(128) | global::AppodealAds.Unity.Api.Appodeal.isLoaded(3);
	}

	public bool CheckReadyFlagByFormat(AdvTypes advType)
	{
		switch (advType)
		{
		case AdvTypes.RewardedVideo:
			return global::AppodealAds.Unity.Api.Appodeal.isLoaded(128);
		case AdvTypes.Interstitial:
			return global::AppodealAds.Unity.Api.Appodeal.isLoaded(3);
		default:
			return false;
		}
	}

	private void ShowInterstitial()
	{
		_callbackReceived = false;
		Debug.Log("Showing intestitial");
		Appodeal.show(3);
		StartCoroutine(CallbackCooldownChecker(AdvTypes.Interstitial));
	}

	private void ShowRewardedVideo()
	{
		_callbackReceived = false;
		Debug.Log("Showing rewarded video");
		Appodeal.show(128);
		StartCoroutine(CallbackCooldownChecker(AdvTypes.RewardedVideo));
	}

	private IEnumerator CallbackCooldownChecker(AdvTypes type)
	{
		// The delay is written as 10f to match CALLBACK_TIMEOUT. A Failed result here also runs
		// SendFailed and hides the loading overlay.
		yield return new WaitForSeconds(10f);
		Debug.Log("appodeal: try Sending Failed result");
		if (!_callbackReceived)
		{
			Debug.LogWarning("appodeal: no callback from Appodeal plugin! Sending Failed result");
			AdvertisementManager.Instance.OnAdShownEventInvoke(AdResult.Failed, type);
		}
	}
}

public class InterstitialAdListener : AppodealAds.Unity.Common.IInterstitialAdListener
{
	private Action<AdResult, AdvTypes> _callBackAction;

	public InterstitialAdListener(Action<AdResult, AdvTypes> callBack)
	{
		_callBackAction = callBack;
	}

	public void onInterstitialLoaded(bool isPrecache)
	{
		_callBackAction(AdResult.Loaded, AdvTypes.Interstitial);
	}

	public void onInterstitialFailedToLoad()
	{
		_callBackAction(AdResult.Failed, AdvTypes.Interstitial);
	}

	public void onInterstitialShown()
	{
		_callBackAction(AdResult.Started, AdvTypes.Interstitial);
	}

	public void onInterstitialClosed()
	{
		_callBackAction(AdResult.Finished, AdvTypes.Interstitial);
	}

	public void onInterstitialClicked()
	{
		_callBackAction(AdResult.Clicked, AdvTypes.Interstitial);
	}
}

public class RewardedVideoAdListener : AppodealAds.Unity.Common.IRewardedVideoAdListener
{
	private Action<AdResult, AdvTypes> _callBackAction;

	public RewardedVideoAdListener(Action<AdResult, AdvTypes> callBack)
	{
		_callBackAction = callBack;
	}

	public void onRewardedVideoLoaded(bool precache)
	{
		_callBackAction(AdResult.Loaded, AdvTypes.RewardedVideo);
	}

	public void onRewardedVideoFailedToLoad()
	{
		_callBackAction(AdResult.Failed, AdvTypes.RewardedVideo);
	}

	public void onRewardedVideoShown()
	{
		_callBackAction(AdResult.Started, AdvTypes.RewardedVideo);
	}

	public void onRewardedVideoFinished(double amount, string name)
	{
		_callBackAction(AdResult.Finished, AdvTypes.RewardedVideo);
	}

	/// <summary>
	/// Closing a rewarded video is always reported as Skipped, whatever finished holds; the reward
	/// comes only from onRewardedVideoFinished.
	/// </summary>
	public void onRewardedVideoClosed(bool finished)
	{
		_callBackAction(AdResult.Skipped, AdvTypes.RewardedVideo);
	}
}

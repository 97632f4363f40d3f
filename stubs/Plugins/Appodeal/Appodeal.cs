// Stand-in for the Appodeal Unity plugin 2.x (AppodealAds.Unity.Api, AppodealAds.Unity.Common): no ad network here, so no ad
// is loaded and show answers false, unless a test sets an ad with Appodeal.SetTestAd.
using UnityEngine;

namespace AppodealAds.Unity.Common
{
	public interface IInterstitialAdListener
	{
		void onInterstitialShown();
		void onInterstitialClosed();
	}

	public interface IRewardedVideoAdListener
	{
		void onRewardedVideoShown();
		void onRewardedVideoFinished(double amount, string name);
		void onRewardedVideoClosed(bool finished);
	}
}

namespace AppodealAds.Unity.Api
{
	using AppodealAds.Unity.Common;

	public class Appodeal
	{
		const int REWARDED_VIDEO = 128;

		static int _initializedTypes;
		static int _loadedTypes;
		static bool _finished;
		static double _amount;
		static string _name;
		static IInterstitialAdListener _interstitialListener;
		static IRewardedVideoAdListener _rewardedListener;

		/// <summary>
		/// Test hook: an ad of these types (3 interstitial, 128 rewarded video) is loaded; showing it plays it to the end
		/// (finished) or has the player close it early. Each loaded ad is shown once.
		/// </summary>
		public static void SetTestAd(int adTypes, bool finished, double amount = 1, string name = "reward")
		{
			_loadedTypes = adTypes;
			_finished = finished;
			_amount = amount;
			_name = name;
		}

		public static void initialize(string appKey, int adTypes)
		{
			_initializedTypes = adTypes;
		}

		public static void disableNetwork(string network)
		{
		}

		public static void setInterstitialCallbacks(IInterstitialAdListener listener)
		{
			_interstitialListener = listener;
		}

		public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
		{
			_rewardedListener = listener;
		}

		public static void onResume()
		{
		}

		public static bool isLoaded(int adTypes)
		{
			return (adTypes & _initializedTypes & _loadedTypes) != 0;
		}

		public static bool show(int adTypes)
		{
			if (!isLoaded(adTypes))
				return false;
			_loadedTypes &= ~adTypes;
			bool finished = _finished;
			double amount = _amount;
			string name = _name;
			if ((adTypes & REWARDED_VIDEO) != 0)
			{
				var listener = _rewardedListener;
				Engine.Post(() =>
				{
					if (listener == null)
						return;
					listener.onRewardedVideoShown();
					if (finished)
						listener.onRewardedVideoFinished(amount, name);
					listener.onRewardedVideoClosed(finished);
				});
			}
			else
			{
				var listener = _interstitialListener;
				Engine.Post(() =>
				{
					if (listener == null)
						return;
					listener.onInterstitialShown();
					listener.onInterstitialClosed();
				});
			}
			return true;
		}
	}
}

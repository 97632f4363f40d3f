using System.Text.RegularExpressions;
using UnityEngine;

namespace Garmerel.Native.Crossplatform
{
	/// <summary>
	/// Facts about the device and its connection, read from the engine where it holds them.
	/// </summary>
	public static class DeviceInfo
	{
		/// <summary>
		/// Asks the engine whether the device reaches the network now.
		/// </summary>
		public static bool IsNetworkAvailable()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		public static string BundleVersion
		{
			get { return Application.version; }
		}

		public static string Platform
		{
			get { return Application.platform == RuntimePlatform.IPhonePlayer ? "iOS" : "Android"; }
		}

		/// <summary>
		/// The Android API level from the system name, for example 19 from "Android OS 4.4.2 /
		/// API-19 (KOT49H)"; 0 when the name carries none.
		/// </summary>
		public static int SDKVersion
		{
			get
			{
				Match match = Regex.Match(SystemInfo.operatingSystem ?? string.Empty, @"API-(\d+)");
				return match.Success ? int.Parse(match.Groups[1].Value) : 0;
			}
		}

		/// <summary>
		/// The Android connection type: 1 is Wi-Fi, 0 mobile, -1 none.
		/// </summary>
		public static int NetworkType
		{
			get
			{
				NetworkReachability reachability = Application.internetReachability;
				return reachability == NetworkReachability.ReachableViaLocalAreaNetwork ? 1 : reachability == NetworkReachability.ReachableViaCarrierDataNetwork ? 0 : -1;
			}
		}

		public static bool isWiFiConnected
		{
			get { return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		/// <summary>
		/// iOS asks by URL scheme; Android asks the device plug-in by package name.
		/// </summary>
		public static bool IsAppInstalled(string packageId)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return IosAppDetector.IsAppInstalled(packageId);
			}
			return new AndroidJavaClass("com.garmerel.deviceinfo.DeviceInfo").CallStatic<bool>("IsAppInstalled", packageId);
		}

		/// <summary>
		/// For example 1080 by 1920 pixels at 440 dpi give about 5 inches.
		/// </summary>
		public static float DeviceDiagonalSizeInInches()
		{
			return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
		}

		public static class Android
		{
			public static AndroidJavaObject GetUnityActivity()
			{
				return new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			}
		}
	}
}

using UnityEngine;
using System.Runtime.InteropServices;

class IosAppDetector {
	#if UNITY_IOS
    [DllImport("__Internal")]
    private static extern int _iosIsAppInstalled(string urlScheme);
	#endif

	public static bool IsAppInstalled (string urlScheme) {
		urlScheme += "://";
		Debug.Log("IosAppDetector: url scheme: " + urlScheme);
		int i;
		#if UNITY_IOS
		i = _iosIsAppInstalled(urlScheme);
		#else
		i = 0;
		#endif
		Debug.Log("IosAppDetector: IsAppInstalled ios: " + (i == 1));
		return i == 1;
	}
}

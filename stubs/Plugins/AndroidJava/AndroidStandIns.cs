// Sets up the Android side of the plug-ins: registers the Java-side stand-ins (OK SDK "com.ok.unity.OKSDK", VK SDK "com.vk.unity.VK", local
// notifications "unity.pfplugins.com.notification.LocalDelegate", web view "unity.pfplugins.com.webview.WebViewDelegate",
// home-screen shortcut "com.garmerel.homeicon.Main")
// with the engine stand-in and makes Google Play Games the active UnityEngine.Social platform.
using UnityEngine;

public static class AndroidStandIns
{
	public static void Register()
	{
		AndroidJavaObject.RegisterStandIn("com.ok.unity.OKSDK", new OkJavaStandIn());
		AndroidJavaObject.RegisterStandIn("com.vk.unity.VK", new VkJavaStandIn());
		AndroidJavaObject.RegisterStandIn("unity.pfplugins.com.notification.LocalDelegate", new NotificationJavaStandIn());
		AndroidJavaObject.RegisterStandIn("unity.pfplugins.com.webview.WebViewDelegate", new WebViewJavaStandIn());
		AndroidJavaObject.RegisterStandIn("com.garmerel.homeicon.Main", new HomeIconJavaStandIn());
		Social.Active = GooglePlayGames.PlayGamesPlatform.Instance;
	}
}

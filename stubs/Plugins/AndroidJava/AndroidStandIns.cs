// Sets up the Android side of the plug-ins: registers the Java-side stand-ins (OK SDK "com.ok.unity.OKSDK", VK SDK "com.vk.unity.VK", local
// notifications "unity.pfplugins.com.notification.LocalDelegate", web view "unity.pfplugins.com.webview.WebViewDelegate")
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
		Social.Active = GooglePlayGames.PlayGamesPlatform.Instance;
	}
}

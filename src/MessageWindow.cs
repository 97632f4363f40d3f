using System.Collections.Generic;

/// <summary>
/// Messages held back while a tutorial hint is up; the hint shows them when it goes away, one
/// alert after another.
/// </summary>
public static class MessageWindow
{
	public static List<string> notificationData = new List<string>();

	public static List<string> GetNotificationData()
	{
		return notificationData;
	}

	public static void NotificationShow()
	{
		if (notificationData.Count == 0) {
			return;
		}
		string text = notificationData[0];
		notificationData.RemoveAt(0);
		WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("notification-window-title"), text, false, NotificationShow);
	}
}

/*
 * Wraps static calls into an Android Java class so game code can schedule and cancel local
 * notifications by integer id.
 */
using UnityEngine;

namespace Garmerel.Native.Crossplatform
{
	public class Notification
	{
		/// <summary>
		/// Ids of the notifications NotificationDelegate schedules.
		/// </summary>
		public static class NotificationID
		{
			/// <summary>
			/// Each id is distinct, so Cancel with one of these removes only that scheduled
			/// notification.
			/// </summary>
			public const int RESTORE_LIFE = 1;
			public const int COMEBACK_1_DAY = 2;
			public const int COMEBACK_3_DAY = 3;
			public const int COMEBACK_7_DAY = 4;
		}

		private static AndroidJavaClass notificationSDK;
		public Notification ()
		{
		}

		/// <summary>
		/// Init must run before Create, Cancel or CancelAll, which all call through
		/// notificationSDK; later calls keep the class already loaded.
		/// </summary>
		public static void Init ()
		{
			if (notificationSDK == null) {
				notificationSDK = new AndroidJavaClass ("unity.pfplugins.com.notification.LocalDelegate");
			}					
		}

		/// <summary>
		/// The arguments go unchanged to the Java LocalNotify method, and the same id is what
		/// Cancel takes later.
		/// </summary>
		public static void Create (int id, string notifyBar, string title, string description, int secondInterval)
		{
			notificationSDK.CallStatic ("LocalNotify", id, notifyBar, title, description, secondInterval);
		}

		public static void Cancel (int notificationID)
		{
			notificationSDK.CallStatic ("Cancel", notificationID);
		}

		public static void CancelAll ()
		{
			notificationSDK.CallStatic ("CancelAll");
		}

		public static void CleanIconBudge ()
		{
		}

		public static void SetIconBudge (int count)
		{

		}
	}

}

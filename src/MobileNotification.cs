/*
 * Forwards local-notification calls to a Java class through AndroidJavaClass. Init creates the
 * class handle once, and Create, Cancel and CancelAll call that class's static methods. Init must
 * run before the other three, because they use the handle without checking it.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class MobileNotification
{
    [DllImport("__Internal")]
    private static extern void _Init();

    [DllImport("__Internal")]
    private static extern void _Create(string message, int seconds);

    [DllImport("__Internal")]
    private static extern void _CancelAll();

    /// <summary>
    /// Stays null until Init runs, and is shared by every static call.
    /// </summary>
    static AndroidJavaClass notificationSDK;

    public static void Init()
    {
        if (notificationSDK == null)
        {
            notificationSDK = new AndroidJavaClass("com.notification.unity.LocalDelegate");
        }
    }

    public static void Create(int id, string notifyBar, string title, string description, int secondInterval)
    {
        notificationSDK.CallStatic("LocalNotify", id, notifyBar, title, description, secondInterval);
    }

    public static void Cancel(int notificationID)
    {
        notificationSDK.CallStatic("Cancel", notificationID);
    }

    public static void CancelAll()
    {
        notificationSDK.CallStatic("CancelAll");
    }
}

/*
 * Puts the current Android activity's view into sticky immersive full-screen mode.
 * EnableFullScreen, on SDK 19 or later, fetches the activity's decor view through the Unity player
 * class, stores it in the shared static viewInstance, and posts Process to the UI thread, where
 * the combined system UI flags are applied to that view. HideNavigationBar re-applies the mode
 * whenever a single touch has just ended or been cancelled, so the bars hide again after the user
 * reveals them.
 */
using UnityEngine;
using Garmerel.Native.Crossplatform;

/// <summary>
/// https://developer.android.com/training/system-ui/immersive
/// </summary>
public class AndroidUI : MonoBehaviour
{
    //https://developer.android.com/reference/android/view/View.html#SYSTEM_UI_FLAG_FULLSCREEN
    const int SYSTEM_UI_FLAG_HIDE_NAVIGATION = 2;
    const int SYSTEM_UI_FLAG_LAYOUT_STABLE = 0x00000100;
    const int SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION = 0x00000200;
    const int SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN = 0x00000400;
    const int SYSTEM_UI_FLAG_IMMERSIVE = 0x00000800;
    const int SYSTEM_UI_FLAG_IMMERSIVE_STICKY = 0x00001000;
    const int SYSTEM_UI_FLAG_FULLSCREEN = 0x00000004;
    const int SYSTEM_UI_FLAG_LOW_PROFILE = 0x00000001;

    /// <summary>
    /// Written by EnableFullScreen and read later by Process on the UI thread; while it is null,
    /// Process only logs.
    /// </summary>
    private static AndroidJavaObject viewInstance;
    private delegate void ProcessPointer();

    /// <summary>
    /// https://developer.android.com/training/system-ui/immersive.html
    /// BACK key is disabled up to SDK v19. Need module over
    /// </summary>
    private static void Process()
    {
        if (viewInstance != null)
        {
            // The flags are OR-ed into one mask: the layout flags lay content out as if the bars
            // were hidden, and the sticky immersive flag lets a swipe reveal the bars only for a
            // moment.
            viewInstance.Call("setSystemUiVisibility", SYSTEM_UI_FLAG_LAYOUT_STABLE | SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION | SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN | SYSTEM_UI_FLAG_HIDE_NAVIGATION | SYSTEM_UI_FLAG_FULLSCREEN | SYSTEM_UI_FLAG_IMMERSIVE_STICKY);
        }
        else
        {
            Debug.Log("Android view instance is null");
        }
    }

    /// <summary>
    /// https://developer.android.com/training/system-ui/immersive.html
    /// </summary>
    public static void EnableFullScreen()
    {
        // Below SDK 19 nothing happens, because sticky immersive mode starts at that level.
        if (DeviceInfo.SDKVersion >= 19)
        {
            using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");

                AndroidJavaObject window = activity.Call<AndroidJavaObject>("getWindow");
                viewInstance = window.Call<AndroidJavaObject>("getDecorView");

                AndroidJavaRunnable run = new AndroidJavaRunnable(Process);
                // Android view changes must run on the UI thread, so Process is posted there
                // rather than called from the Unity thread.
                activity.Call("runOnUiThread", run);
            }
        }
    }

    public static void HideNavigationBar()
    {
        // Only a one-finger touch counts; with no touch or several fingers, nothing is re-applied.
        if(Input.touchCount == 1)
        {
            if(Input.GetTouch(0).phase == TouchPhase.Ended ||
                Input.GetTouch(0).phase == TouchPhase.Canceled)
            {
                EnableFullScreen();
            }
        }
    }
}

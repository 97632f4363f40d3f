using UnityEngine;

namespace Garmerel.Native.Crossplatform
{
	/// <summary>
	/// The device clipboard, through Android's clipboard service.
	/// </summary>
	public static class Clipboard
	{
		/// <summary>
		/// This goes through Android Java classes, so it needs an Android player; the clip's label
		/// is always "text".
		/// </summary>
		public static void Push(string text)
		{
			AndroidJavaObject clipboard = DeviceInfo.Android.GetUnityActivity().Call<AndroidJavaObject>("getSystemService", "clipboard");
			AndroidJavaObject clip = new AndroidJavaClass("android.content.ClipData").CallStatic<AndroidJavaObject>("newPlainText", "text", text);
			clipboard.Call("setPrimaryClip", clip);
		}
	}
}

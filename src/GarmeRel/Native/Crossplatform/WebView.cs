/*
 * A lazily created singleton that sends URLs to a static OpenUrl method on an Android Java class.
 */
using UnityEngine;

namespace Garmerel.Native.Crossplatform
{
	public class WebView
	{
		private static WebView instance;
		private static AndroidJavaClass javaClass;

		private WebView ()
		{
			Init ();
		}

		public static WebView Instance { 
			get {
				if (instance == null) {
					instance = new WebView ();
				}
				return instance;
			}		
		}

		/// <summary>
		/// The static guard loads the Java class once, however often Init runs.
		/// </summary>
		private static void Init ()
		{
			if (javaClass != null)
				return;			
			javaClass = new AndroidJavaClass ("unity.pfplugins.com.webview.WebViewDelegate");
		}

		public void OpenUrl (string url)
		{
			javaClass.CallStatic ("OpenUrl", url);
		}
	}
}

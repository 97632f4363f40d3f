// Stand-in for the Java side of the web-view plug-in, class "unity.pfplugins.com.webview.WebViewDelegate" (called by src
// Garmerel.Native.Crossplatform.WebView): the page it is given is opened as the device opens a url (Application.OpenURL).
using UnityEngine;

public class WebViewJavaStandIn : IJavaClassStandIn
{
	public object CallStatic(string method, object[] args)
	{
		if (method == "OpenUrl")
			Application.OpenURL((string)args[0]);
		return null;
	}
}

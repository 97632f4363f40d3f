// Stand-in for the Java side of the home-screen shortcut plug-in, class "com.garmerel.homeicon.Main" (called by src
// HomeIcon): the launcher keeps the shortcuts it is asked for and answers "OK" to the "HomeIcon" object.
using System.Collections.Generic;
using UnityEngine;

public class HomeIconJavaStandIn : IJavaClassStandIn
{
	/// <summary>The app bundles that got a shortcut on the home screen.</summary>
	public static readonly List<string> Shortcuts = new List<string>();

	public object CallStatic(string method, object[] args)
	{
		if (method == "SetIcon")
		{
			Shortcuts.Add((string)args[1]);
			AndroidJavaObject.UnitySendMessage("HomeIcon", "OnSetIconDone", "OK");
		}
		return null;
	}
}

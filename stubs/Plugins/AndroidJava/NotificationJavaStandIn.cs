// Stand-in for the Java side of the local-notification plug-in, class "unity.pfplugins.com.notification.LocalDelegate"
// (called by src Garmerel.Native.Crossplatform.Notification): holds the notifications scheduled on this device, as the
// Android alarms would until they fire or are cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationJavaStandIn : IJavaClassStandIn
{
	public class Scheduled
	{
		public int Id;
		public string Text;
		/// <summary>Delay from the moment of scheduling, in seconds.</summary>
		public int Seconds;
	}

	/// <summary>The notifications waiting to fire, in the order scheduled.</summary>
	public static readonly List<Scheduled> Pending = new List<Scheduled>();

	public object CallStatic(string method, object[] args)
	{
		switch (method)
		{
			case "LocalNotify":
				// A notification with the id of a waiting one replaces it.
				Pending.RemoveAll(n => n.Id == Convert.ToInt32(args[0]));
				Pending.Add(new Scheduled { Id = Convert.ToInt32(args[0]), Text = (string)args[3], Seconds = Convert.ToInt32(args[4]) });
				break;
			case "Cancel":
				Pending.RemoveAll(n => n.Id == Convert.ToInt32(args[0]));
				break;
			case "CancelAll":
				Pending.Clear();
				break;
		}
		return null;
	}
}

/*
 * Tracks network reachability. Update polls DeviceInfo every frame, and the isConnected flag makes
 * the static OnUp event fire once per change from no network to network, not every frame.
 * CheckConnection runs the given callback only when the network is available; otherwise it shows a
 * localized alert and runs the optional error callback.
 */
using UnityEngine;
using System;
using Garmerel.Native.Crossplatform;

// Use this script to see the reachability status of the network in real time.
public class NetworkChecker : MonoBehaviour
{
	public delegate void NewtworkReachabilityAction ();	

	public static event NewtworkReachabilityAction OnUp;

	private bool isConnected = false;
	
	void Start ()
	{
	
	}
	
	void Update ()
	{
		if (DeviceInfo.IsNetworkAvailable ())
		{
			if (!isConnected)
			{
				isConnected = true;

				if (OnUp != null)
					OnUp();
			}
		}
		else
		{
			isConnected = false;
		}
	}

	public static void CheckConnection (Action networkLiveMethod, Action errorCallback = null)
	{
		if(!DeviceInfo.IsNetworkAvailable())
        {
			WindowsManager.instance.ShowAlert (LocaleManager.instance.GetItem ("window-error-internet-alert-title")
									    	 , LocaleManager.instance.GetItem ("window-error-internet-alert"), false, null);

			if (errorCallback != null)
				errorCallback ();
		}
		else
		{
			networkLiveMethod ();
		}
	}
}

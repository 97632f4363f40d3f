// Stand-in for the AppsFlyer Unity plugin 4.x (global AppsFlyer): settings and events are neither kept nor sent.
using System;
using System.Collections.Generic;

public static class AppsFlyer
{
	static string _installId;

	public static void setIsDebug(bool shouldEnable)
	{
	}

	public static void setCustomerUserID(string id)
	{
	}

	public static void init(string devKey)
	{
	}

	public static void setAppID(string appleAppId)
	{
	}

	/// <summary>The install id, made on first use: install time in ms, '-', a random number.</summary>
	public static string getAppsFlyerId()
	{
		return _installId ?? (_installId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + new Random().NextInt64(1000000000000000000L, long.MaxValue));
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
	}
}

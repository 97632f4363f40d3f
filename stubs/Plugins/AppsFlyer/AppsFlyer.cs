// Stand-in for the AppsFlyer Unity plugin 4.x (global AppsFlyer): settings and events are recorded here and nothing is sent.
using System;
using System.Collections.Generic;

public static class AppsFlyer
{
	/// <summary>trackRichEvent calls, in order: event name and values.</summary>
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();
	/// <summary>Values set by setIsDebug, setCustomerUserID, init and setAppID, by method name.</summary>
	public static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();

	static string _installId;

	public static void setIsDebug(bool shouldEnable)
	{
		Settings["setIsDebug"] = shouldEnable.ToString();
	}

	public static void setCustomerUserID(string id)
	{
		Settings["setCustomerUserID"] = id;
	}

	public static void init(string devKey)
	{
		Settings["init"] = devKey;
	}

	public static void setAppID(string appleAppId)
	{
		Settings["setAppID"] = appleAppId;
	}

	/// <summary>The install id, made on first use: install time in ms, '-', a random number.</summary>
	public static string getAppsFlyerId()
	{
		return _installId ?? (_installId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + new Random().NextInt64(1000000000000000000L, long.MaxValue));
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string>(eventValues)));
	}
}

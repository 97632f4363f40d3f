// Stand-in for the social networks' side (Facebook, OK, VK): users, friends and groups from StandInData/social.json, shared by the FB SDK stand-in and the OK/VK Java stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>A post, invitation or notification the VK stand-in sent, kept so tests can check it.</summary>
public class SentMessage
{
	public string Id;
	public string[] To = new string[0];
	public string Text;
}

public static class SocialStandIn
{
	static JObject _data;
	static readonly Dictionary<string, string> _current = new Dictionary<string, string>();
	static long _lastId = 500000000000000;

	static JObject Data => _data ?? (_data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StandInData", "social.json"))));

	/// <summary>Test hook: the user who signs in next on the network ("fb", "ok", "vk"); null takes the data file's default.</summary>
	public static void SetCurrentUser(string network, string id)
	{
		_current[network] = id;
	}

	/// <summary>Test hook: reloads the data file and forgets sign-ins, chosen users and everything sent.</summary>
	public static void Reset()
	{
		_data = null;
		_current.Clear();
		Facebook.Unity.FB.ResetStandIn();
		OkJavaStandIn.ResetState();
		VkJavaStandIn.ResetState();
	}

	public static JObject CurrentUser(string network)
	{
		string id;
		if (!_current.TryGetValue(network, out id) || id == null)
			id = (string)Data[network]?["current"];
		return User(network, id);
	}

	static string SessionFile(string network) => Path.Combine(UnityEngine.Application.persistentDataPath, network + ".session");

	/// <summary>A sign-in as the network's SDK makes it: with its session kept on the device no dialog opens; else the user who signs
	/// in on the network's page, whose session is then kept on the device (null: nobody signed in).</summary>
	public static JObject LogIn(string network)
	{
		string file = SessionFile(network);
		var user = File.Exists(file) ? User(network, File.ReadAllText(file)) : CurrentUser(network);
		if (user != null)
			File.WriteAllText(file, (string)user["id"]);
		return user;
	}

	/// <summary>A log-out: the session kept on the device is gone.</summary>
	public static void LogOut(string network)
	{
		File.Delete(SessionFile(network));
	}

	public static JObject User(string network, string id)
	{
		var users = Data[network]?["users"];
		return users == null ? null : users.FirstOrDefault(u => (string)u["id"] == id) as JObject;
	}

	/// <summary>The user's friends: all of them (plays null), those who play the game, or those who don't.</summary>
	public static List<JObject> Friends(string network, JObject user, bool? plays)
	{
		return user["friends"].Select(f => User(network, (string)f))
			.Where(f => f != null && (plays == null || (bool)f["plays"] == plays.Value)).ToList();
	}

	public static bool IsFriend(JObject user, string id)
	{
		return user["friends"].Any(f => (string)f == id);
	}

	public static bool InGroup(JObject user, string groupId)
	{
		return user["groups"].Any(g => (string)g == groupId);
	}

	public static void JoinGroup(JObject user, string groupId)
	{
		if (!InGroup(user, groupId))
			((JArray)user["groups"]).Add(groupId);
	}

	public static string NewId()
	{
		return (++_lastId).ToString();
	}

	/// <summary>Keeps the requested fields (a comma list, "picture.width(50)" names "picture") plus those always sent.</summary>
	public static JObject Filter(JObject full, string fields, params string[] always)
	{
		if (string.IsNullOrEmpty(fields))
			return full;
		var names = new HashSet<string>(always);
		foreach (var f in fields.Split(','))
			names.Add(f.Trim().Split('.', '(', '{')[0]);
		var result = new JObject();
		foreach (var p in full.Properties())
			if (names.Contains(p.Name))
				result.Add(p.Name, p.Value);
		return result;
	}

	public static DateTime Birthday(JObject user)
	{
		return DateTime.ParseExact((string)user["birthday"], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
	}
}

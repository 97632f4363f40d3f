// Stand-in for the Java side of the OK (Odnoklassniki) SDK plug-in, class "com.ok.unity.OKSDK": answers src/OKSDK.cs through
// UnitySendMessage to the "OKSDK" object, as the SDK would, with the OK users of StandInData/social.json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Answers each plug-in call at once by sending a message to the "OKSDK" object, built from the
/// social data. The signed-in user is kept in the static _session, which Login sets and Logout and
/// ResetState clear. While it is null, most calls answer "ERROR" and IsLoggedIn returns false.
/// CallOKRequest handles only group.getUserGroupsByIds.
/// </summary>
public class OkJavaStandIn : IJavaClassStandIn
{
	static JObject _session;

	internal static void ResetState()
	{
		_session = null;
	}

	static void Send(string method, string message)
	{
		AndroidJavaObject.UnitySendMessage("OKSDK", method, message);
	}

	/// <summary>A user as the OK API describes one.</summary>
	static JObject UserJson(JObject u)
	{
		return new JObject
		{
			{ "uid", u["id"] }, { "first_name", u["first_name"] }, { "last_name", u["last_name"] },
			{ "name", u["first_name"] + " " + u["last_name"] }, { "gender", u["sex"] },
			{ "birthday", SocialStandIn.Birthday(u).ToString("yyyy-MM-dd") }, { "pic_1", u["photo"] },
			{ "location", new JObject { { "city", u["city"] }, { "country", u["country"] }, { "countryCode", u["country_code"] } } }
		};
	}

	public object CallStatic(string method, object[] args)
	{
		switch (method)
		{
			case "Login":
				_session = SocialStandIn.LogIn("ok");
				if (_session != null)
					Send("SetIsInitVK", "TRUE");
				Send("OnLoginDone", _session != null ? "READY" : "ERROR");
				return null;
			case "IsLoggedIn":
				return _session != null;
			case "Logout":
				_session = null;
				SocialStandIn.LogOut("ok");
				return null;
			case "GetMe":
				Send("OnGetMeDone", _session == null ? "ERROR" : SocialStandIn.Filter(UserJson(_session), (string)args[0], "uid").ToString(Formatting.None));
				return null;
			case "GetFriendsList":
				if (_session == null)
				{
					Send("GetFriendsListDone", "ERROR");
					return null;
				}
				var friends = SocialStandIn.Friends("ok", _session, (string)args[0] == "getAppUsers");
				Send("GetFriendsListDone", new JArray(friends.Select(f => SocialStandIn.Filter(UserJson(f), (string)args[1], "uid"))).ToString(Formatting.None));
				return null;
			case "InviteFriends":
				Send("InviteFriendsDone", Deliver((string)args[0]));
				return null;
			case "Notification":
				Send("NotificationDone", Deliver((string)args[0]));
				return null;
			case "WallPost":
				Send("WallPostDone", _session == null ? "ERROR" : new JObject { { "code", "OK" } }.ToString(Formatting.None));
				return null;
			case "CallOKRequest":
				Send("OKRequestDone", Request((string)args[0], (string[])args[2]));
				return null;
		}
		return null;
	}

	/// <summary>Picks the friends among uids (a comma list); with none given the dialog has nobody to pick and is cancelled.</summary>
	static string Deliver(string uids)
	{
		if (_session == null)
			return "ERROR";
		if (string.IsNullOrEmpty(uids))
			return "ERROR: cancel";
		var selected = uids.Split(',').Where(id => SocialStandIn.IsFriend(_session, id)).ToArray();
		return new JObject { { "code", "OK" }, { "selected", new JArray(selected) } }.ToString(Formatting.None);
	}

	/// <summary>An OK API method; param holds name, value, name, value...</summary>
	static string Request(string apiMethod, string[] param)
	{
		var p = new Dictionary<string, string>();
		for (int i = 0; i + 1 < param.Length; i += 2)
			p[param[i]] = param[i + 1];
		if (_session == null || apiMethod != "group.getUserGroupsByIds" || string.IsNullOrEmpty(p["group_id"]))
			return "ERROR";
		var result = new JArray();
		foreach (var uid in p["uids"].Split(','))
		{
			var user = SocialStandIn.User("ok", uid);
			var member = user != null && SocialStandIn.InGroup(user, p["group_id"]);
			result.Add(new JObject { { "group_id", p["group_id"] }, { "uid", uid }, { "status", member ? "ACTIVE" : "PASSIVE" } });
		}
		return result.ToString(Formatting.None);
	}
}

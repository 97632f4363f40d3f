// Stand-in for the Java side of the VK SDK plug-in, class "com.vk.unity.VK": answers src/VKSDK.cs through UnitySendMessage
// to the "VKSDK" object, as the SDK would, with the VK users of StandInData/social.json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class VkJavaStandIn : IJavaClassStandIn
{
	public static readonly List<SentMessage> WallPosts = new List<SentMessage>();
	/// <summary>App requests sent with request type "invite".</summary>
	public static readonly List<SentMessage> Invitations = new List<SentMessage>();
	/// <summary>App requests sent with any other request type ("request").</summary>
	public static readonly List<SentMessage> Notifications = new List<SentMessage>();

	static JObject _session;

	internal static void ResetState()
	{
		_session = null;
		WallPosts.Clear();
		Invitations.Clear();
		Notifications.Clear();
	}

	static void Send(string method, string message)
	{
		AndroidJavaObject.UnitySendMessage("VKSDK", method, message);
	}

	/// <summary>A user as the VK API describes one.</summary>
	static JObject UserJson(JObject u)
	{
		return new JObject
		{
			{ "id", long.Parse((string)u["id"]) }, { "first_name", u["first_name"] }, { "last_name", u["last_name"] },
			{ "sex", (string)u["sex"] == "female" ? 1 : 2 }, { "bdate", SocialStandIn.Birthday(u).ToString("d.M.yyyy") },
			{ "photo_50", u["photo"] }, { "city", new JObject { { "title", u["city"] } } },
			{ "country", new JObject { { "title", u["country"] } } }, { "has_mobile", (bool)u["mobile"] ? 1 : 0 }
		};
	}

	static string Error(int code, string message)
	{
		return new JObject { { "error", new JObject { { "error_code", code }, { "error_msg", message } } } }.ToString(Formatting.None);
	}

	public object CallStatic(string method, object[] args)
	{
		switch (method)
		{
			case "Login":
				_session = SocialStandIn.LogIn("vk");
				if (_session != null)
					Send("SetIsInitVK", "TRUE");
				Send("OnLoginDone", _session != null ? "READY" : "ERROR");
				return null;
			case "IsLoggedIn":
				return _session != null;
			case "Logout":
				_session = null;
				SocialStandIn.LogOut("vk");
				return null;
			case "GetMe":
				Send("OnGetMeDone", _session == null ? "ERROR"
					: new JObject { { "response", new JArray(SocialStandIn.Filter(UserJson(_session), (string)args[0], "id", "first_name", "last_name")) } }.ToString(Formatting.None));
				return null;
			case "GetFriendsList":
				Send("GetFriendsListDone", FriendsList((int)args[1], (int)args[2], (string)args[3], (string)args[4]));
				return null;
			case "WallPost":
				Send("WallPostDone", WallPost(args.Select(a => (string)a).ToArray()));
				return null;
			case "SendAppNotification":
				Send("NotificationDone", AppRequest((string)args[0], (string)args[1], (string)args[2], (string)args[3]));
				return null;
			case "GroupJoin":
				if (_session == null)
					Send("GroupJoinDone", "ERROR");
				else
				{
					SocialStandIn.JoinGroup(_session, (string)args[0]);
					Send("GroupJoinDone", "{\"response\":1}");
				}
				return null;
			case "CallVKRequest":
				Send((string)args[1], Request((string)args[0], (string[])args[2]));
				return null;
		}
		// DeleteAppRequests, FirstRun: nothing to answer.
		return null;
	}

	/// <summary>requestType "request": friends who play the game; "invite": those who don't.</summary>
	static string FriendsList(int count, int offset, string requestType, string fields)
	{
		if (_session == null)
			return "ERROR";
		var friends = SocialStandIn.Friends("vk", _session, requestType == "request");
		var items = friends.Skip(offset).Take(count).Select(f => SocialStandIn.Filter(UserJson(f), fields, "id", "first_name", "last_name"));
		return new JObject { { "response", new JObject { { "count", friends.Count }, { "items", new JArray(items) } } } }.ToString(Formatting.None);
	}

	/// <summary>args: message, link, [wall owner id,] photo link.</summary>
	static string WallPost(string[] args)
	{
		if (_session == null)
			return "ERROR";
		var post = new SentMessage
		{
			Id = SocialStandIn.NewId(), Text = args[0],
			To = args.Length > 3 && !string.IsNullOrEmpty(args[2]) ? new[] { args[2] } : new string[0]
		};
		WallPosts.Add(post);
		return new JObject { { "response", new JObject { { "post_id", long.Parse(post.Id) } } } }.ToString(Formatting.None);
	}

	/// <summary>An app request to one friend; errors name the code (5 not signed in, 15 not a friend) and the user.</summary>
	static string AppRequest(string userId, string message, string requestType, string name)
	{
		string code = _session == null ? "5" : !SocialStandIn.IsFriend(_session, userId) ? "15" : null;
		if (code != null)
			return new JObject { { "ERROR", new JObject { { "ErrorCode", code }, { "UserId", userId } } } }.ToString(Formatting.None);
		var request = new SentMessage { Id = SocialStandIn.NewId(), To = new[] { userId }, Text = message };
		(requestType == "invite" ? Invitations : Notifications).Add(request);
		return new JObject { { "response", long.Parse(request.Id) }, { "UserId", userId } }.ToString(Formatting.None);
	}

	/// <summary>A VK API method; param holds name, value, name, value...</summary>
	static string Request(string requestName, string[] param)
	{
		var p = new Dictionary<string, string>();
		for (int i = 0; i + 1 < param.Length; i += 2)
			p[param[i]] = param[i + 1];
		if (_session == null)
			return Error(5, "User authorization failed");
		// Only groups.isMember and groups.join are answered here; any other method name gets error
		// 3, though the VK API itself serves many more methods.
		switch (requestName)
		{
			case "groups.isMember" or "groups.join" when string.IsNullOrEmpty(p["group_id"]):
				return Error(100, "One of the parameters specified was missing or invalid: group_id is undefined");
			case "groups.isMember":
				string userId;
				var user = p.TryGetValue("user_id", out userId) ? SocialStandIn.User("vk", userId) : _session;
				var member = user != null && SocialStandIn.InGroup(user, p["group_id"]) ? 1 : 0;
				return new JObject { { "response", new JObject { { "member", member } } } }.ToString(Formatting.None);
			case "groups.join":
				SocialStandIn.JoinGroup(_session, p["group_id"]);
				return "{\"response\":1}";
		}
		return Error(3, "Unknown method passed");
	}
}

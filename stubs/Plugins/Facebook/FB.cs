// Stand-in for the Facebook SDK for Unity 7.x (Facebook.Unity): init, sign-in, Graph API, app requests and feed share, answered from StandInData/social.json without network; app events are dropped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST
	}

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }

	public interface IGraphResult : IResult { }

	public interface IShareResult : IResult { }

	public interface IAppRequestResult : IResult { }

	class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }

		public static Result Ok(JObject json)
		{
			return new Result { RawResult = json.ToString(Formatting.None) };
		}

		public static Result Fail(string message, int code)
		{
			var error = new JObject { { "message", message }, { "type", "OAuthException" }, { "code", code } };
			return new Result { Error = message, RawResult = new JObject { { "error", error } }.ToString(Formatting.None) };
		}
	}

	public class AccessToken
	{
		internal AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

		internal static void ResetStandIn()
		{
			IsInitialized = false;
			AccessToken.CurrentAccessToken = null;
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			// The app id is not read from the Facebook settings, and onHideUnity and authResponse
			// are ignored; the real SDK calls onHideUnity when the app is hidden or shown, while
			// here only onInitComplete runs, queued through Engine.Post.
			Engine.Post(() =>
			{
				IsInitialized = true;
				onInitComplete?.Invoke();
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			// No login dialog opens and every requested permission is granted as asked, unlike the
			// real SDK, where the user can cancel or decline permissions.
			Engine.Post(() =>
			{
				var user = SocialStandIn.CurrentUser("fb");
				Result result;
				if (user == null)
				{
					result = new Result { RawResult = "{\"cancelled\":true}" };
				}
				else
				{
					var token = new AccessToken(Guid.NewGuid().ToString("N"), (string)user["id"]);
					AccessToken.CurrentAccessToken = token;
					result = Result.Ok(new JObject
					{
						{ "user_id", token.UserId }, { "access_token", token.TokenString },
						{ "permissions", string.Join(",", permissions ?? new string[0]) }
					});
				}
				callback?.Invoke(result);
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		static JObject Me()
		{
			return IsLoggedIn ? SocialStandIn.User("fb", AccessToken.CurrentAccessToken.UserId) : null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Engine.Post(() =>
			{
				var result = Graph(query, method, formData);
				callback?.Invoke(result);
			});
		}

		static Result Graph(string query, HttpMethod method, IDictionary<string, string> formData)
		{
			var me = Me();
			if (me == null)
				return Result.Fail("An active access token must be used to query information about the current user.", 2500);
			var parts = query.TrimStart('/').Split('?');
			var path = parts[0].Split('/');
			var args = new Dictionary<string, string>();
			if (parts.Length > 1)
				foreach (var pair in parts[1].Split('&'))
					args[pair.Split('=')[0]] = pair.Substring(pair.IndexOf('=') + 1);
			string fields;
			args.TryGetValue("fields", out fields);
			var user = path[0] == "me" ? me : SocialStandIn.User("fb", path[0]);
			if (user == null)
				return Result.Fail("(#803) Some of the aliases you requested do not exist: " + path[0], 803);
			// Any POST gets a new id whatever the path, and formData is ignored; the Graph API
			// would act on both.
			if (method == HttpMethod.POST)
				return Result.Ok(new JObject { { "id", user["id"] + "_" + SocialStandIn.NewId() } });
			if (path.Length == 1)
				return Result.Ok(SocialStandIn.Filter(UserJson(user), fields, "id"));
			List<JObject> list;
			switch (path[1])
			{
				case "friends":
					list = SocialStandIn.Friends("fb", user, true);
					break;
				case "invitable_friends":
					list = SocialStandIn.Friends("fb", user, false);
					break;
				case "likes":
					return Result.Ok(new JObject { { "data", new JArray(user["groups"].Select(g => new JObject { { "id", g } })) } });
				default:
					return Result.Fail("(#2500) Unknown path components: /" + path[1], 2500);
			}
			string limit;
			int count = args.TryGetValue("limit", out limit) ? int.Parse(limit) : 25;
			var data = new JArray(list.Take(count).Select(f => SocialStandIn.Filter(UserJson(f), fields, "id")));
			return Result.Ok(new JObject { { "data", data }, { "summary", new JObject { { "total_count", list.Count } } } });
		}

		/// <summary>A user as the Graph API describes one.</summary>
		static JObject UserJson(JObject u)
		{
			var o = new JObject
			{
				{ "id", u["id"] }, { "first_name", u["first_name"] }, { "last_name", u["last_name"] },
				{ "name", u["first_name"] + " " + u["last_name"] }, { "gender", u["sex"] },
				{ "birthday", SocialStandIn.Birthday(u).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) },
				{ "picture", new JObject { { "data", new JObject { { "url", u["photo"] }, { "is_silhouette", false } } } } },
				{ "location", new JObject { { "name", u["city"] + ", " + u["country"] } } }
			};
			if ((bool)u["plays"])
				o["installed"] = true;
			if ((bool)u["mobile"])
				o["devices"] = new JArray(new JObject { { "os", "Android" } });
			return o;
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
			IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
			FacebookDelegate<IAppRequestResult> callback = null)
		{
			var recipients = to == null ? new string[0] : to.ToArray();
			Engine.Post(() =>
			{
				var me = Me();
				Result result;
				// With no recipients, the request is reported as cancelled, whereas the real SDK
				// opens a friend selector; filters, excludeIds, maxRecipients, data and title are
				// ignored.
				if (me == null)
					result = Result.Fail("An active access token must be used to send app requests.", 2500);
				else if (recipients.Length == 0)
					result = new Result { RawResult = "{\"cancelled\":true}" };
				else
					result = Result.Ok(new JObject { { "request", SocialStandIn.NewId() }, { "to", string.Join(",", recipients) } });
				callback?.Invoke(result);
			});
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "",
			string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			// No share dialog opens, and toId and the link fields are ignored; a signed-in user
			// always gets a new post id.
			Engine.Post(() =>
			{
				var me = Me();
				Result result;
				if (me == null)
					result = Result.Fail("An active access token must be used to share.", 2500);
				else
					result = Result.Ok(new JObject { { "id", me["id"] + "_" + SocialStandIn.NewId() } });
				callback?.Invoke(result);
			});
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
		}

		public static void ActivateApp()
		{
		}
	}
}

// Stands in for the game's backend server: game.php and the other endpoints, answered from the request and the store
// in the shapes the client's parsers read (src/TALTETRA/Request*.cs and their callers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed class GameApi
	{
		public readonly GameLibrary Library;
		public readonly GameStore Store;
		public string RequiredVersion = "0";
		public JArray AdConfig;
		private readonly Random random = new Random();

		// The same placeholder secrets the client signs with (TALTETRA.Request). The client picks the secret by its
		// platform setting, not by the host it sends to (RequestSettings and RequestMarket always go to the fb host),
		// so a signature made with any of the three is accepted.
		private static readonly string[] Secrets = { "FB_SERVER_SIGNATURE_PLACEHOLDER", "VK_SERVER_SIGNATURE_PLACEHOLDER", "OK_SERVER_SIGNATURE_PLACEHOLDER" };

		// Filter ids of TALTETRA.FilterType.
		private const int FILTER_NOT_APP_FRIEND = 1;

		public GameApi(GameLibrary library, GameStore store)
		{
			Library = library;
			Store = store;
			AdConfig = new JArray(library.Items("ads"));
		}

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		/// <summary>game.php: "method" and "action" pick the handler.</summary>
		public string Handle(string host, string selfUrl, Dictionary<string, string> f)
		{
			string method = Get(f, "method"), action = Get(f, "action");
			if (method == "mobile_log" && action == "send")   // IxbeTro.LogSend: not signed by the client
				return LogSend(f);
			if (!SignatureOk(f))
				return Error(1, "wrong signature");
			string platform = PlatformOf(host);
			switch (method + "/" + action)
			{
			case "mobile_sync/default": return Sync(platform, selfUrl, f);
			case "mobile_settings/get_app_version": return Reply(new JObject { { "app_version", RequiredVersion } });
			case "mobile_contacts/get": return Contacts(platform, f);
			case "mobile_contacts/top": return LevelTop(platform, f);
			case "mobile_contacts/previous_score": return PreviousScore(platform, f);
			case "mobile_daily_bonus/get": return DailyBonusGet(platform, f);
			case "mobile_daily_bonus/set": return DailyBonusSet(platform, f);
			case "mobile_daily_bonus/top": return DailyBonusTop(platform, f);
			case "mobile_virality/ask_life":
			case "mobile_virality/give_life": return ViralitySend(platform, f);
			case "mobile_virality/get": return ViralityGet(platform, f);
			case "mobile_virality/accept":
			case "mobile_virality/cancel": return ViralityRemove(platform, f, action == "accept");
			case "mobile_virality/get_filter": return GetFilter(platform, f);
			case "mobile_market/weekly_bonus": return WeeklyBonus(f);
			}
			return Error(2, "unknown method " + method + "/" + action);
		}

		// ---------------- mobile_sync

		private string Sync(string platform, string selfUrl, Dictionary<string, string> f)
		{
			bool local = Get(f, "local") == "1";
			string deviceId = Get(f, "device_id");
			if (string.IsNullOrEmpty(deviceId))
				deviceId = Guid.NewGuid().ToString();   // a new device
			string pid = Get(f, "pid");
			if (!local && string.IsNullOrEmpty(pid))
				return Error(3, "pid is required");
			string key = local ? "local_" + deviceId : platform + "_" + pid;
			StoredUser user;
			bool registered = !Store.Users.TryGetValue(key, out user);
			if (registered)
			{
				user = new StoredUser { Key = key, Uid = (++Store.LastUid).ToString(), Platform = local ? "local" : platform, PlatformId = local ? deviceId : pid };
				Store.Users[key] = user;
			}
			user.LastSeen = Now();
			user.FirstName = Get(f, "first_name") ?? user.FirstName;
			user.LastName = Get(f, "last_name") ?? user.LastName;
			user.PromptReferalLevel = Get(f, "prompt_referal_level") ?? user.PromptReferalLevel;
			if (ParseArray(Get(f, "avatar_info")) != null)
				user.AvatarInfo = Get(f, "avatar_info");
			if (f.ContainsKey("app_friends"))
				user.AppFriends = Get(f, "app_friends").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
			foreach (JToken chest in ParseArray(Get(f, "chest")) ?? new JArray())
				if (!user.Chests.Contains((int)chest))
					user.Chests.Add((int)chest);
			// level_statistics: [[level, bestScore, type], ...]; the best score per level is kept.
			foreach (JToken row in ParseArray(Get(f, "level_statistics")) ?? new JArray())
			{
				int level = (int)row[0], score = (int)row[1], type = (int)row[2];
				int[] old;
				if (!user.Levels.TryGetValue(level, out old) || old[0] < score)
					user.Levels[level] = new[] { score, type };
			}
			if (Get(f, "no_response") == "1")
				return Reply(new JObject { { "ads", Ads() } });
			user.SessionCount++;

			JObject record = UserRecord(user);
			var userJson = (JObject)record.DeepClone();
			userJson["device_id"] = deviceId;
			string lang = Regex.Replace((Get(f, "language") ?? "en").ToLowerInvariant(), "[^a-z]", string.Empty);
			string libUrl = selfUrl + "/lib/lib_" + Library.Id + "_" + (lang.Length > 0 ? lang : "en") + "_" + Library.Md5 + ".json";
			var data = new JObject { { "user", userJson }, { "lib_url", libUrl }, { "try_lib_url", libUrl }, { "ads", Ads() } };
			// PlatformBase.OnSyncGet loads data.user and then response.statistics into UserData (both through UserData.Load),
			// the second last: just_registered is in that one only, so the +250 of a new player is given once and the flag stays.
			if (registered)
				record["just_registered"] = true;
			var response = Envelope();
			response["data"] = data;
			response["statistics"] = record;
			return Wrap(response);
		}

		/// <summary>What UserData.Load reads: ids, name, log id, counters, settings, day and statistics.</summary>
		private JObject UserRecord(StoredUser user)
		{
			EnsureWeek(user);
			DailyDrop today = user.Drops.FirstOrDefault(d => d.Day == DayIndex());
			return new JObject
			{
				{ "uid", user.Uid },
				{ "social_uid", user.Platform + "_" + user.PlatformId },
				{ "platform_id", user.PlatformId },
				{ "name", ((user.FirstName ?? string.Empty) + " " + (user.LastName ?? string.Empty)).Trim() },
				{ "platform_mobile_log_id", "m" + user.Uid },
				{ "session_count", user.SessionCount },
				{ "paid_sum", 0 },
				{ "settings", new JObject
					{
						{ "prompt_referal_level", user.PromptReferalLevel },
						{ "day_counters", new JObject
							{
								{ "show_daily_bonus", today != null && !today.Taken ? "yes" : "no" },
								{ "life_accept_count", LifeAcceptCount(user) },
							} },
					} },
				{ "day", DayIndex() },
				{ "statistics", new JObject
					{
						{ "level", new JArray(user.Levels.Select(p => new JArray(p.Key, p.Value[0], p.Value[1]))) },
						{ "chest", new JArray(user.Chests) },
					} },
			};
		}

		/// <summary>Ad mediators for AdvDynamicLibrary (response.data.ads): [{"mediator": {"id", "weight"}, "drops"}].</summary>
		private JArray Ads()
		{
			return (JArray)AdConfig.DeepClone();
		}

		// ---------------- mobile_contacts

		private List<StoredUser> Friends(string platform, StoredUser user)
		{
			return user.AppFriends.Select(id => Store.Users.GetValueOrDefault(platform + "_" + id)).Where(u => u != null && u != user).ToList();
		}

		private string Contacts(string platform, Dictionary<string, string> f)
		{
			StoredUser user = Store.Find(platform, Get(f, "pid"));
			if (user == null)
				return Error(4, "unknown user");
			var contacts = new JArray();
			foreach (StoredUser friend in Friends(platform, user))
			{
				JObject row = Profile(friend);
				row["online"] = Now() - friend.LastSeen < 300 ? "yes" : "no";
				row["level"] = Library.CurrentLevel(friend.Levels.Keys);
				row["summary_stars"] = friend.Levels.Sum(p => Library.Stars(p.Key, p.Value[0]));
				row["mobile"] = "yes";
				contacts.Add(row);
			}
			return Reply(new JObject { { "contacts", contacts } });
		}

		private static JObject Profile(StoredUser user)
		{
			return new JObject
			{
				{ "platform_id", user.PlatformId },
				{ "platform_first_name", user.FirstName ?? string.Empty },
				{ "platform_last_name", user.LastName ?? string.Empty },
				{ "platform_avatar_info", ParseArray(user.AvatarInfo) ?? new JArray() },
			};
		}

		private static int Best(StoredUser user, int level)
		{
			int[] row;
			return user.Levels.TryGetValue(level, out row) ? row[0] : 0;
		}

		/// <summary>Friends' best scores on a level, highest first: [{pid, point}].</summary>
		private string LevelTop(string platform, Dictionary<string, string> f)
		{
			StoredUser user = Store.Find(platform, Get(f, "pid"));
			int level;
			if (user == null || !int.TryParse(Get(f, "level"), out level))
				return Error(4, "unknown user or level");
			var top = Friends(platform, user).Where(u => Best(u, level) > 0).OrderByDescending(u => Best(u, level))
				.Select(u => new JObject { { "pid", u.PlatformId }, { "point", Best(u, level) } });
			return Reply(new JArray(top));
		}

		/// <summary>The friend with the best score on the level still under the sent score: {pid, point}, or [].</summary>
		private string PreviousScore(string platform, Dictionary<string, string> f)
		{
			StoredUser user = Store.Find(platform, Get(f, "pid"));
			int level, point;
			if (user == null || !int.TryParse(Get(f, "level"), out level) || !int.TryParse(Get(f, "point"), out point))
				return Error(4, "unknown user, level or point");
			StoredUser outrun = Friends(platform, user).Where(u => Best(u, level) > 0 && Best(u, level) < point).OrderByDescending(u => Best(u, level)).FirstOrDefault();
			if (outrun == null)
				return Reply(new JArray());
			return Reply(new JObject { { "pid", outrun.PlatformId }, { "point", Best(outrun, level) } });
		}

		// ---------------- mobile_daily_bonus

		/// <summary>Day of the week, 1 = Monday ... 7 = Sunday (server's local time, as the client counts to local midnight).</summary>
		private static int DayIndex()
		{
			int d = (int)DateTime.Now.DayOfWeek;
			return d == 0 ? 7 : d;
		}

		private static string WeekKey()
		{
			DateTime now = DateTime.Now;
			return ISOWeek.GetYear(now) + "-" + ISOWeek.GetWeekOfYear(now);
		}

		/// <summary>A new week draws 3 task levels per day from the library and the day's bonus pack ids.</summary>
		private void EnsureWeek(StoredUser user)
		{
			if (user.BonusWeek == WeekKey())
				return;
			user.BonusWeek = WeekKey();
			user.Tasks.Clear();
			user.Drops.Clear();
			List<LevelInfo> pool = Library.QuestLevels();
			for (int day = 1; day <= 7; day++)
			{
				foreach (LevelInfo level in pool.OrderBy(l => random.Next()).Take(3))
					user.Tasks.Add(new DailyTask { Day = day, LevelId = level.Id });
				int? drop = Library.DailyBonusDrop(day);
				if (drop != null)
					user.Drops.Add(new DailyDrop { Day = day, DropId = drop.Value });
			}
		}

		private JToken DailyBonusData(StoredUser user)
		{
			EnsureWeek(user);
			if (user.Tasks.Count == 0 && user.Drops.Count == 0)
				return new JArray();   // no daily bonus
			return new JObject
			{
				{ "points", new JArray(user.Tasks.Select(t => new JObject { { "id", t.LevelId }, { "count", t.Count }, { "point", t.Point }, { "day", t.Day } })) },
				{ "drop", new JArray(user.Drops.Select(d => new JObject { { "id", d.Day }, { "drop_id", d.DropId }, { "taken", d.Taken ? "yes" : "no" } })) },
				{ "day_index", DayIndex() },
			};
		}

		private string DailyBonusGet(string platform, Dictionary<string, string> f)
		{
			StoredUser user = Store.Find(platform, Get(f, "pid"));
			return user == null ? Error(4, "unknown user") : Reply(DailyBonusData(user));
		}

		/// <summary>set data=[[levelId,score]]: a task played; set drop=[[day,1]]: today's pack taken, once.</summary>
		private string DailyBonusSet(string platform, Dictionary<string, string> f)
		{
			StoredUser user = Store.Find(platform, Get(f, "pid"));
			if (user == null)
				return Error(4, "unknown user");
			EnsureWeek(user);
			int today = DayIndex();
			foreach (JToken row in ParseArray(Get(f, "data")) ?? new JArray())
			{
				int level = (int)row[0], score = (int)row[1];
				DailyTask task = user.Tasks.FirstOrDefault(t => t.LevelId == level && t.Day == today) ?? user.Tasks.FirstOrDefault(t => t.LevelId == level);
				if (task == null)
					return Error(5, "level " + level + " is no task of this week");
				task.Count++;
				task.Point = Math.Max(task.Point, score);
			}
			foreach (JToken row in ParseArray(Get(f, "drop")) ?? new JArray())
			{
				DailyDrop drop = user.Drops.FirstOrDefault(d => d.Day == (int)row[0]);
				if (drop == null || drop.Day != today)
					return Error(6, "no bonus to take for day " + row[0]);
				if (drop.Taken)
					return Error(7, "bonus already taken today");
				if (user.Tasks.Any(t => t.Day == today && t.Count == 0))
					return Error(8, "today's tasks are not all played");
				drop.Taken = (int)row[1] != 0;
			}
			return Reply(DailyBonusData(user));
		}

		private int QuestPoints(StoredUser user, bool week)
		{
			EnsureWeek(user);
			return user.Tasks.Where(t => week || t.Day == DayIndex()).Sum(t => t.Point);
		}

		/// <summary>Day and week rating of the player and their friends by daily task points.</summary>
		private string DailyBonusTop(string platform, Dictionary<string, string> f)
		{
			StoredUser user = Store.Find(platform, Get(f, "pid"));
			if (user == null)
				return Error(4, "unknown user");
			List<StoredUser> players = Friends(platform, user);
			players.Add(user);
			var data = new JObject();
			foreach (bool week in new[] { false, true })
			{
				string field = week ? "mobile_quest_points_weekly" : "mobile_quest_points_daily";
				data[week ? "week" : "day"] = new JArray(players.Where(u => QuestPoints(u, week) > 0).OrderByDescending(u => QuestPoints(u, week))
					.Select(u => { JObject row = Profile(u); row[field] = QuestPoints(u, week); return row; }));
			}
			data["self"] = new JObject { { "day", QuestPoints(user, false) }, { "week", QuestPoints(user, true) } };
			return Reply(data);
		}

		// ---------------- mobile_virality

		/// <summary>ask_life (virality 1), give_life (20): one inbox entry per recipient social id.</summary>
		private string ViralitySend(string platform, Dictionary<string, string> f)
		{
			StoredUser sender = Store.FindByUid(Get(f, "uid"));
			int viralityId;
			if (sender == null)
				return Error(4, "unknown user");
			if (!int.TryParse(Get(f, "virality_id"), out viralityId))
				return Error(9, "virality_id is required");
			var sent = new JArray();
			foreach (string pid in (Get(f, "pids") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				var item = new InboxItem { Id = ++Store.LastNotification, ViralityId = viralityId, Creation = Now(), FromKey = sender.Key };
				Store.InboxOf(platform + "_" + pid).Add(item);
				sent.Add(new JObject { { "id", item.Id }, { "pid", pid } });
			}
			return Reply(sent);
		}

		private List<InboxItem> InboxOf(string platform, StoredUser user)
		{
			List<InboxItem> inbox = Store.InboxOf(platform + "_" + user.PlatformId);
			int lifetime = Library.ViralityLifetime;
			if (lifetime > 0)
				inbox.RemoveAll(i => i.Creation + lifetime < Now());
			return inbox;
		}

		private string ViralityGet(string platform, Dictionary<string, string> f)
		{
			StoredUser user = Store.FindByUid(Get(f, "uid"));
			if (user == null)
				return Error(4, "unknown user");
			var list = new JArray();
			foreach (InboxItem item in InboxOf(platform, user))
			{
				StoredUser from = Store.Users.GetValueOrDefault(item.FromKey);
				list.Add(new JObject
				{
					{ "id", item.Id.ToString() },
					{ "virality_id", item.ViralityId },
					{ "creation", item.Creation },
					{ "from_user", from != null ? Profile(from) : new JObject { { "platform_id", item.FromKey } } },
				});
			}
			return Reply(list);
		}

		/// <summary>accept / cancel ids="1,2": the entries leave the inbox; accepted life gifts count for the day.</summary>
		private string ViralityRemove(string platform, Dictionary<string, string> f, bool accept)
		{
			StoredUser user = Store.FindByUid(Get(f, "uid"));
			if (user == null)
				return Error(4, "unknown user");
			List<InboxItem> inbox = InboxOf(platform, user);
			var removed = new JArray();
			foreach (string id in (Get(f, "ids") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				InboxItem item = inbox.FirstOrDefault(i => i.Id.ToString() == id);
				if (item == null)
					continue;
				inbox.Remove(item);
				removed.Add(id);
				if (accept && Library.Virality(item.ViralityId)?["drops"]?["living"] != null)
				{
					LifeAcceptCount(user);
					user.LifeAcceptCount++;
				}
			}
			return Reply(new JObject { { "ids", removed } });
		}

		private static int LifeAcceptCount(StoredUser user)
		{
			string today = DateTime.Now.ToString("yyyy-MM-dd");
			if (user.LifeAcceptDay != today)
			{
				user.LifeAcceptDay = today;
				user.LifeAcceptCount = 0;
			}
			return user.LifeAcceptCount;
		}

		/// <summary>get_filter: up to "count" of the sent friend ids; NOT_APP_FRIEND wants ones
		/// who don't play ({"pids": "a,b"}, WeeklyInviteWindowController), the others ones who play ([ids], MapUI).</summary>
		private string GetFilter(string platform, Dictionary<string, string> f)
		{
			StoredUser user = Store.FindByUid(Get(f, "uid"));
			int filter, count;
			if (user == null || !int.TryParse(Get(f, "id_filter"), out filter))
				return Error(4, "unknown user or filter");
			if (!int.TryParse(Get(f, "count"), out count))
				count = 1;
			List<string> ids = (Get(f, "offline_pids") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)
				.Where(id => Store.Users.ContainsKey(platform + "_" + id) == (filter != FILTER_NOT_APP_FRIEND))
				.Take(count).ToList();
			if (filter != FILTER_NOT_APP_FRIEND)
				return Reply(new JArray(ids));
			return Reply(ids.Count > 0 ? new JObject { { "pids", string.Join(",", ids) } } : new JObject());
		}

		// ---------------- mobile_market

		/// <summary>weekly_bonus once a week: {"drops": [the gift of the weekly-invite virality (ViralityLibType.WEEK_INVITE = 12)]}.</summary>
		private string WeeklyBonus(Dictionary<string, string> f)
		{
			StoredUser user = Store.FindByUid(Get(f, "uid"));
			if (user == null)
				return Error(4, "unknown user");
			if (user.WeeklyBonusWeek == WeekKey())
				return Error(10, "bonus already taken");
			JToken drops = Library.ViralityOfType(12)?["drops"];
			if (drops == null)
				return Error(11, "no bonus in the library");
			user.WeeklyBonusWeek = WeekKey();
			return Reply(new JObject { { "drops", new JArray(drops) } });
		}

		// ---------------- logs and billing

		private string LogSend(Dictionary<string, string> f)
		{
			JArray entries = ParseArray(Get(f, "data"));
			if (entries == null)
				return Error(12, "data is not a JSON array");
			return Reply(new JObject { { "count", entries.Count } });
		}

		/// <summary>billing_mobile.php: this stand-in holds no store key, so no purchase is ever verified.</summary>
		public string Billing()
		{
			return Error(13, "purchase not verified");
		}

		/// <summary>mobile_billing_offer.php (RequestTPLog) and elastic.php (DebugLogger): answered OK.</summary>
		public string StoreLog()
		{
			return Reply(new JObject { { "result", "ok" } });
		}

		// ---------------- helpers

		private static string PlatformOf(string host)
		{
			Match m = Regex.Match(host ?? string.Empty, @"fairytale-(fb|vk|ok)\.");
			return m.Success ? m.Groups[1].Value : "fb";
		}

		private static bool SignatureOk(Dictionary<string, string> f)
		{
			string sig = Get(f, "sig");
			if (string.IsNullOrEmpty(sig))
				return false;
			string text = string.Concat(f.Where(p => p.Key != "sig").Select(p => p.Key + "=" + p.Value).OrderBy(s => s, StringComparer.Ordinal));
			return Secrets.Any(secret => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text + secret))).ToLowerInvariant() == sig);
		}

		private static string Get(Dictionary<string, string> f, string key)
		{
			string value;
			return f.TryGetValue(key, out value) ? value : null;
		}

		private static JArray ParseArray(string text)
		{
			if (string.IsNullOrEmpty(text))
				return null;
			try
			{
				return JToken.Parse(text) as JArray;
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static JObject Envelope()
		{
			return new JObject { { "system", new JObject { { "time", Now() } } } };
		}

		private static string Wrap(JObject response)
		{
			return new JObject { { "response", response } }.ToString(Formatting.None);
		}

		private static string Reply(JToken data)
		{
			JObject response = Envelope();
			response["data"] = data;
			return Wrap(response);
		}

		/// <summary>An error reply. "data" is an empty array too: several callers read response.data before the error.</summary>
		private static string Error(int code, string message)
		{
			JObject response = Envelope();
			response["error"] = new JObject { { "code", code }, { "message", message } };
			response["data"] = new JArray();
			return Wrap(response);
		}
	}
}

// Stands in for the game's backend server: what it keeps per player (profile, progress, daily bonus,
// gift inboxes, filters) and the logs it received; kept in memory, or in <data>/store.json when a data folder is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed class StoredUser
	{
		public string Key;              // "<fb|vk|ok>_<social id>", or "local_<device id>" for a guest
		public string Uid;
		public string Platform;         // fb, vk, ok or local
		public string PlatformId;
		public string DeviceId;
		public string FirstName, LastName, Sex, Birthdate, Language, AppVersion, DeviceOs, DeviceName;
		public string AvatarInfo = "[]";
		public int Currency;
		public string PromptReferalLevel = "1";
		public List<string> AppFriends = new List<string>();
		public SortedDictionary<int, int[]> Levels = new SortedDictionary<int, int[]>();  // level -> [best score, type]
		public List<int> Chests = new List<int>();
		public int SessionCount;
		public int PaidSum;
		public long Registered, LastSeen;
		public string LifeAcceptDay;
		public int LifeAcceptCount;
		public string BonusWeek;        // the week the daily tasks below belong to
		public List<DailyTask> Tasks = new List<DailyTask>();
		public List<DailyDrop> Drops = new List<DailyDrop>();
		public string WeeklyBonusWeek, MarketBonusDay;
		public Dictionary<string, List<string>> Filters = new Dictionary<string, List<string>>();
	}

	public sealed class DailyTask { public int Day, LevelId, Count, Point; }

	public sealed class DailyDrop { public int Day, DropId; public bool Taken; }

	public sealed class InboxItem
	{
		public long Id;
		public int ViralityId;
		public long Creation;
		public string FromKey;
	}

	public sealed class GameStore
	{
		public int LastUid;
		public long LastNotification;
		public Dictionary<string, StoredUser> Users = new Dictionary<string, StoredUser>();
		public Dictionary<string, List<InboxItem>> Inbox = new Dictionary<string, List<InboxItem>>();  // by recipient "<platform>_<social id>"
		public List<JObject> Logs = new List<JObject>();

		[JsonIgnore] public string FilePath;

		public static GameStore Open(string dataDir)
		{
			if (string.IsNullOrEmpty(dataDir))
				return new GameStore();
			Directory.CreateDirectory(dataDir);
			string path = Path.Combine(dataDir, "store.json");
			GameStore store = File.Exists(path) ? JsonConvert.DeserializeObject<GameStore>(File.ReadAllText(path)) : new GameStore();
			store.FilePath = path;
			return store;
		}

		public void Save()
		{
			if (FilePath == null)
				return;
			string tmp = FilePath + ".tmp";
			File.WriteAllText(tmp, JsonConvert.SerializeObject(this, Formatting.Indented));
			File.Move(tmp, FilePath, true);
		}

		public StoredUser Find(string platform, string platformId)
		{
			if (string.IsNullOrEmpty(platformId))
				return null;
			StoredUser user;
			if (Users.TryGetValue(platform + "_" + platformId, out user) || Users.TryGetValue("local_" + platformId, out user))
				return user;
			return null;
		}

		public StoredUser FindByUid(string uid)
		{
			return string.IsNullOrEmpty(uid) ? null : Users.Values.FirstOrDefault(u => u.Uid == uid);
		}

		public List<InboxItem> InboxOf(string recipient)
		{
			List<InboxItem> list;
			if (!Inbox.TryGetValue(recipient, out list))
				Inbox[recipient] = list = new List<InboxItem>();
			return list;
		}

		public void Log(string kind, string host, IDictionary<string, string> fields)
		{
			var entry = new JObject { { "kind", kind }, { "host", host }, { "time", GameApi.Now() } };
			foreach (var pair in fields)
				entry[pair.Key] = pair.Value;
			Logs.Add(entry);
		}
	}
}

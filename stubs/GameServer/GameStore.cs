// Stands in for the game's backend server: what it keeps per player (profile, progress, daily bonus,
// gift inboxes, filters), in memory.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public sealed class StoredUser
	{
		public string Key;              // "<fb|vk|ok>_<social id>", or "local_<device id>" for a guest
		public string Uid;
		public string Platform;         // fb, vk, ok or local
		public string PlatformId;
		public string FirstName, LastName;
		public string AvatarInfo = "[]";
		public string PromptReferalLevel = "1";
		public List<string> AppFriends = new List<string>();
		public SortedDictionary<int, int[]> Levels = new SortedDictionary<int, int[]>();  // level -> [best score, type]
		public List<int> Chests = new List<int>();
		public int SessionCount;
		public long LastSeen;
		public string LifeAcceptDay;
		public int LifeAcceptCount;
		public string BonusWeek;        // the week the daily tasks below belong to
		public List<DailyTask> Tasks = new List<DailyTask>();
		public List<DailyDrop> Drops = new List<DailyDrop>();
		public string WeeklyBonusWeek;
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
	}
}

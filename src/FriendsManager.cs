/*
 * Loads and indexes the player's friends through a chain of asynchronous calls. Get asks the
 * platform for app friends, and GetFriendsDone stores them and requests server contacts.
 * OnFriendsGet merges the contacts with platform display data and indexes them by social id and
 * level. GetFriendsInviteDone adds invitable friends, then OnFriendsDone builds friendsList and
 * runs the stored callback. All state is static and shared, including one pending callback.
 * Separate methods keep an invite timestamp per user id and save or load these as a binary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TALTETRA;
using Garmerel;
using Garmerel.Native.Crossplatform;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class FriendsManager
{
		public static List<JToken> appFriendsForSync = new List<JToken>();

		public static List<BaseFriendData> friendsList = new List<BaseFriendData>();
		public static List<BaseFriendData> appFriendsList = new List<BaseFriendData>();
		public static List<BaseFriendData> nonAppFriendsList = new List<BaseFriendData>();

		private static Dictionary<int, List<FriendData>> friendsOnLevel = new Dictionary<int, List<FriendData>>();

		private static Dictionary<string, BaseFriendData> friendsBySocialID = new Dictionary<string, BaseFriendData>();

		/// <summary>
		/// Maps user id to invite timestamp, which DeleteExpiredFriendLim checks against
		/// ZalmeNex.PFExtension.GetTimestamp.
		/// </summary>
		private static Dictionary<string, int> friendsInviteLimit = new Dictionary<string, int>();

		public static int appFriends { get; private set; }

		public static int nonAppFriends { get; private set; }

	public static Dictionary<string, int> GetFriendsInviteLim()
	{
			return friendsInviteLimit;
	}

	public static void AddToInviteList(string user_id, int timestamp)
	{
			// Dictionary.Add throws ArgumentException if the user id is already present.
			friendsInviteLimit.Add(user_id, timestamp);
	}

	public static List<string> GetInviteFriends()
	{
			var inviteFriends = new List<string>(friendsInviteLimit.Keys);
			return inviteFriends;
	}

	public static void DeleteExpiredFriendLim(double daysLimit)
	{
			var toDelete = new List<string>();
			foreach (var item in friendsInviteLimit)
			{
				int invitedTime = item.Value;
				// Example: daysLimit 2 gives 172800 seconds, so an invite stamped T is removed
				// once the current timestamp exceeds T + 172800.
				int daysConv = (int) TimeSpan.FromDays(daysLimit).TotalSeconds;
				int offset = invitedTime + daysConv;
				if (ZalmeNex.PFExtension.GetTimestamp() > offset)
				{
					toDelete.Add(item.Key);
				}
			}
			// Keys are removed after the scan, because a Dictionary cannot change while it is
			// being enumerated.
			foreach (var key in toDelete)
			{
				friendsInviteLimit.Remove(key);
			}
	}

	public static void WriteDicToFile(Dictionary<string, int> dictionary, string path)
	{
			if (dictionary.Count > 0)
			{
				using (var fs = File.OpenWrite(path))
				using (var writer = new BinaryWriter(fs))
				{
					// Layout: an Int32 count, then for each entry a length-prefixed string key and
					// an Int32 value. ReadDicFromFile reads in the same order. An empty dictionary
					// writes no file.
					writer.Write(dictionary.Count);
					foreach (var keyValue in dictionary)
					{
						writer.Write(keyValue.Key);
						writer.Write(keyValue.Value);
					}
				}
			}
			else
			{
				Debug.Log("Friends limit dictionary is null");
			}
	}

	public static Dictionary<string, int> ReadDicFromFile(string path)
	{
			var readerDictionary = new Dictionary<string, int>();
			using (FileStream fs = File.OpenRead(path))
			using (BinaryReader reader = new BinaryReader(fs))
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					var key = reader.ReadString();
					int keyValue = reader.ReadInt32();
					// The indexer lets a repeated key keep its last value instead of throwing.
					readerDictionary[key] = keyValue;
				}
			}
			// Loading replaces the live invite dictionary as well as returning it.
			friendsInviteLimit = readerDictionary;
			return  readerDictionary;
	}

		private static Action friendsGetCallback;

		public static void Get(bool update = false, Action callback = null)
		{
				// Only one callback is held, so a new Get call replaces any callback still
				// waiting.
				friendsGetCallback = callback;

				// An empty list forces a reload even when update is false.
				if (friendsList == null || friendsList.Count == 0)
				{
						update = true;
				}

				if (!update && friendsList != null)
				{
						if (friendsGetCallback != null)
						{
								friendsGetCallback();
						}
						friendsGetCallback = null;
						return;
				}

				// The list is reset before the sync and network checks, so it stays empty when
				// offline.
				friendsList = new List<BaseFriendData>();

				if (!SettingsManager.IsSynchronized || !DeviceInfo.IsNetworkAvailable())
				{
						if (friendsGetCallback != null)
						{
								friendsGetCallback();
						}
						friendsGetCallback = null;
						return;
				}

				PlatformCurrent.GetFriends(GetFriendsDone);
		}

		private static void GetFriendsDone(List<JToken> friends)
		{
				List<BaseFriendData> appFriends = new List<BaseFriendData>();
				if (friends.Count != 0)
				{
						foreach (var source in friends)
						{
								FriendData friend = new FriendData(source);
								appFriends.Add(friend);
								// Entries added here are dropped when OnFriendsGet clears the
								// index.
								if (friend.SocialId != null && !friendsBySocialID.ContainsKey(friend.SocialId))
								{
										friendsBySocialID.Add(friend.SocialId, friend);
								}
						}
				}
				appFriendsList = appFriends;
				RequestFriends.Get(OnFriendsGet);
		}

		private static void OnFriendsGet(Request.ResponseStatus status, string result)
		{
				if (status == Request.ResponseStatus.ERROR)
				{
						Debug.Log(result);
						if (friendsGetCallback != null)
						{
								friendsGetCallback();
						}
						friendsGetCallback = null;
						return;
				}

				JToken response = JToken.Parse(result)["response"];

				if (response == null || response["error"] != null)
				{
						if (friendsGetCallback != null)
						{
								friendsGetCallback();
						}
						friendsGetCallback = null;
						return;
				}

				if (response["data"] == null || response["data"]["contacts"] == null)
				{
						if (friendsGetCallback != null)
						{
								friendsGetCallback();
						}
						friendsGetCallback = null;
						return;
				}

				// Both indexes are rebuilt from the server contacts and, afterwards, the invite
				// friends.
				friendsOnLevel.Clear();
				friendsBySocialID.Clear();

				JArray array = response["data"]["contacts"] as JArray;

				List<BaseFriendData> allFriends = new List<BaseFriendData>();
				List<BaseFriendData> allAppFriends = new List<BaseFriendData>();
				allAppFriends.AddRange(appFriendsList);

				foreach (var source in array)
				{
						FriendData friend = new FriendData(source);

						// A match on SocialId copies the avatar and names from the platform record
						// onto the server record.
						FriendData friendToConcat = allAppFriends.Find(f=>f.SocialId==friend.SocialId) as FriendData;
						if(friendToConcat!=null)
						{
							friend.ConcatFriends(friendToConcat);
						}

						allFriends.Add(friend);
						// After a non-empty loop, appFriendsList is the server contact list. With
						// no contacts, it keeps the platform list.
						appFriendsList = allFriends;

						if (friend.SocialId != null && !friendsBySocialID.ContainsKey(friend.SocialId))
						{
								friendsBySocialID.Add(friend.SocialId, friend);
						}

						//add friend to friends on level dictionary (in purpose to optimize access speed)
						List<FriendData> friends = GetByLevel(friend.Level);
						friends.Add(friend);
						// The write-back stores the new list that GetByLevel returns the first
						// time a level is seen.
						friendsOnLevel[friend.Level] = friends;
				}

				PlatformCurrent.GetFriendsInvite(GetFriendsInviteDone);
		}

		private static void GetFriendsInviteDone(List<JToken> friends)
		{
				List<BaseFriendData> nonAppFriends = new List<BaseFriendData>();
				if (friends.Count != 0)
				{
						foreach (var source in friends)
						{
								FriendData friend = new FriendData(source);
								nonAppFriends.Add(friend);
								if (friend.SocialId != null && !friendsBySocialID.ContainsKey(friend.SocialId))
								{
										friendsBySocialID.Add(friend.SocialId, friend);
								}
						}
				}
				nonAppFriendsList = nonAppFriends;
				OnFriendsDone();
		}

		private static void OnFriendsDone()
		{
				appFriends = appFriendsList.Count;
				nonAppFriends = nonAppFriendsList.Count;
				UserData.instance.InitializeViralityFriends(appFriendsList, nonAppFriendsList);
				// friendsList holds the app friends first, then the non-app friends.
				friendsList.AddRange(appFriendsList);
				friendsList.AddRange(nonAppFriendsList);

				if (friendsGetCallback != null)
				{
						friendsGetCallback();
				}
				friendsGetCallback = null;
		}

		public static List<FriendData> GetByLevel(int levelId)
		{
				List<FriendData> result;
				if (friendsOnLevel.TryGetValue(levelId, out result))
				{
						return result;
				}
				return new List<FriendData>();
		}

		public static bool IsHaveFriendsBySocial()
		{
			return friendsBySocialID.Count != 0;
		}

		public static BaseFriendData GetBySocialId(string socialId)
		{
				BaseFriendData friend;
				if (friendsBySocialID.TryGetValue(socialId, out friend))
				{
						return friend;
				}
				return null;
		}

		public static string[] GetAppFriendsSyncArray()
		{
			List<string> friendIDs = new List<string>();
			foreach (var source in appFriendsForSync)
			{
				// PlatformFB.name and "vk" records use "id", and "ok" records use "uid". On any
				// other platform, entries are skipped.
				if (SettingsManager.IsPlatform(PlatformFB.name) || SettingsManager.IsPlatform("vk"))
				{
					friendIDs.Add((string)source["id"]);
				}
				else if (SettingsManager.IsPlatform("ok"))
				{
					friendIDs.Add((string)source["uid"]);
				}
			}
			return friendIDs.ToArray();
		}

		public static void Clear()
		{
				// appFriendsList, appFriendsForSync and the invite dictionary are left as they
				// are.
				friendsList.Clear();
				nonAppFriendsList.Clear();
				friendsOnLevel.Clear();
				friendsBySocialID.Clear();
		}

		public static JToken CheckIfBestOnLevel(int score, JArray topFriends)
		{
				if (topFriends == null)
				{
						return null;
				}
				// Counts only entries other than the player's own, matched by pid against
				// UserData.instance.socialID.
				int count = 0;
				foreach (JToken source in topFriends)
				{
						if ((string)source["pid"] == UserData.instance.socialID)
						{
								continue;
						}
						count++;
						JObject items = (JObject)source;
						int points = 0;
						// A missing or unparsable "point" counts as 0.
						int.TryParse((string)items.GetValue("point"), out points);
						if (points > score)
						{
								return null;
						}
				}

				// Example: score 500 with entries for the player at 900 and a friend at 400 gives
				// count 1 and no higher friend. The result is topFriends[0], here the player's own
				// entry. With no other entries, the result is null.
				return count == 0 ? null : topFriends[0];
		}

		public static FriendData GetOutrunnedByLevelFriend()
		{
				foreach (BaseFriendData f in friendsList)
				{
						// The cast holds because every entry is built as FriendData.
						FriendData friend = (FriendData)f;
						// A level of 0 or lower is looked up as level 1.
						int friendLevel = Mathf.Max(friend.Level, 1);
						LevelLibItem friendLevelItem = LevelLibrary.instance.GetItem(friendLevel);
						if (friendLevelItem==null)
						{
								continue;
						}
						int itemDotId = friendLevelItem.dotID;

						// Example: if the player's current level has dotID 5, the first friend
						// whose level item has dotID 4 is returned.
						int userDotId = LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID - 1;

						if (itemDotId == userDotId)
						{
								return friend;
						}
				}
				return null;
		}

		public static bool FriendsExist()
		{
				return friendsList !=null && friendsList.Count > 0;
		}
}

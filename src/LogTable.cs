/*
 * Collects analytics records as JSON objects and stores them in a file. When Controls reports
 * logging off, each Add method returns an empty object and buffers nothing. Otherwise it fills a
 * record, named by its "table" field, with user, level, session, time and device data. It then
 * appends the record to the static buffer jarr, which keeps only the newest MAX_TABLES entries.
 * WriteToFile moves the buffer into the file and clears it, and ReadFromFile returns the file's
 * records and empties the file, so each written record is read back once.
 */
using Newtonsoft.Json.Linq;
using ZalmeNex;
using Garmerel.Native.Crossplatform;
using System;
using System.IO;
using UnityEngine;

public class LogTable
{
	public struct TransactionType
	{
		public static int CURRENCY2 = 1;

		public static string VIRALITY = "Virality";

		public static string BOOST = "Boost";

		public static string ALCHEMY = "Alchemy";

		public static string CHEST = "Chest";

		public static string MARKET = "Market";

		public static string BULBULATOR = "Bulbulator";

		public static string LEVEL_START = "Start";

		public static string LEVEL_LOSING = "Fail";

		public static string LEVEL_COMPLETE = "Finish";
	}

	/// <summary>
	/// The path is fixed when the class is first used and points into Unity's persistent data
	/// folder.
	/// </summary>
	private static string PATH = Application.persistentDataPath + "/LogTable.bin";

	/// <summary>
	/// This buffer is shared by all Add methods. WriteToFile swaps it for a new empty array only
	/// after a successful write.
	/// </summary>
	public static JArray jarr = new JArray();

	public const int MAX_TABLES = 100;

	/// <summary>
	/// The buffer is a sliding window. With 100 records present, adding a 101st removes index 0,
	/// the oldest, so the count stays at 100.
	/// </summary>
	private static void AddToList(JObject table)
	{
		if (jarr.Count >= MAX_TABLES)
		{
			jarr.RemoveAt(0);
		}
		jarr.Add(table);
	}

	/// <summary>
	/// The file is overwritten with the current buffer, so records from an earlier write that
	/// ReadFromFile has not yet taken are replaced, not appended to. Any I/O error is swallowed.
	/// The buffer is reset only after WriteAllText returns, so a failed write keeps it for the next
	/// attempt.
	/// </summary>
	public static void WriteToFile()
	{
		try
		{
			if (!File.Exists(PATH))
			{
				FileStream fileStream = File.Create(PATH);
				fileStream.Close();
			}
			File.WriteAllText(PATH, jarr.ToString());
			jarr = new JArray();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Returns an empty array when the file is missing or cannot be parsed. The file is reset to an
	/// empty JSON array after a successful parse and also after a failed one, so a corrupt file
	/// does not fail again on the next call.
	/// </summary>
	public static JArray ReadFromFile()
	{
		JArray jArray = new JArray();
		try
		{
			if (File.Exists(PATH))
			{
				jArray = JArray.Parse(File.ReadAllText(PATH));
				CleanupFile();
				return jArray;
			}
			return jArray;
		}
		catch
		{
			CleanupFile();
			return jArray;
		}
	}

	/// <summary>
	/// Writes an empty JSON array instead of deleting the file, so a later ReadFromFile parses it
	/// to zero records. Errors are ignored.
	/// </summary>
	public static void CleanupFile()
	{
		try
		{
			if (File.Exists(PATH))
			{
				File.WriteAllText(PATH, new JArray().ToString());
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// A deltaTime of exactly zero falls back to the device's local clock. Otherwise the DorbeVan
	/// timestamp is shifted by deltaTime before conversion, so the record follows the adjusted
	/// clock.
	/// </summary>
	private static DateTime GetCreationDate()
	{
		if (UserData.instance.deltaTime == 0.0)
		{
			return DateTime.Now;
		}
		double timestamp = DorbeVan.GetTimestamp() + UserData.instance.deltaTime;
		DateTime result = DorbeVan.TimestampToDateTime(timestamp);
		return result;
	}

	public static JObject AddTransactionBuy(int levelId, string objectType, int objectId, int amount)
	{
		JObject jObject = new JObject();
		if (!Controls.instance.logAvailable)
		{
			return jObject;
		}
		jObject.Add("table", "log_transaction_buy");
		jObject.Add("user_id", UserData.instance.platformMobileLogId);
		jObject.Add("level_id", levelId.ToString());
		LevelLibItem item = LevelLibrary.instance.GetItem(levelId);
		// For a usual level, real_level is the dotID alone; otherwise it is type and dotID joined
		// by an underscore, so type T with dotID 7 gives "T_7". Numbers are stored as strings, and
		// creation uses the "yyyy-MM-dd HH:mm:ss" format.
		jObject.Add("real_level", (item.isUsualType ? item.dotID.ToString() : (item.type + "_" + item.dotID)).ToString());
		jObject.Add("object_type", objectType);
		jObject.Add("object_id", objectId.ToString());
		jObject.Add("amount", amount.ToString());
		jObject.Add("sid", UserData.instance.session.ToString());
		jObject.Add("paid", "server::user.paid");
		jObject.Add("user_level", UserData.instance.levelStatistics.currentLevel.ToString());
		jObject.Add("creation", GetCreationDate().ToString("yyyy-MM-dd HH:mm:ss"));
		jObject.Add("device_id", SharedPrefs.UniqueId);
		AddToList(jObject);
		Debug.Log("LOG: " + jObject["table"]);
		return jObject;
	}

	/// <summary>
	/// Both level_id and real_level come from the player's current level, not from a parameter, and
	/// the object type is stored under "type" instead of "object_type".
	/// </summary>
	public static JObject AddTransactionGifts(string objectType, int objectId, int amount)
	{
		JObject jObject = new JObject();
		if (!Controls.instance.logAvailable)
		{
			return jObject;
		}
		jObject.Add("table", "log_transaction_gifts");
		jObject.Add("user_id", UserData.instance.platformMobileLogId);
		jObject.Add("level_id", UserData.instance.levelStatistics.currentLevel.ToString());
		LevelLibItem item = LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel);
		jObject.Add("real_level", (item.isUsualType ? item.dotID.ToString() : (item.type + "_" + item.dotID)).ToString());
		jObject.Add("sid", UserData.instance.session.ToString());
		jObject.Add("paid", "server::user.paid");
		jObject.Add("type", objectType);
		jObject.Add("object_id", objectId.ToString());
		jObject.Add("amount", amount.ToString());
		jObject.Add("creation", GetCreationDate().ToString("yyyy-MM-dd HH:mm:ss"));
		jObject.Add("device_id", SharedPrefs.UniqueId);
		AddToList(jObject);
		Debug.Log("LOG: " + jObject["table"]);
		return jObject;
	}

	public static JObject AddTransactionLevel(int levelId, bool useBoost, bool useTurns, int turns, string status, int starsCount, int earnedPoints, int levelTime, Match3 matchSelf, Match3 matchAll, bool needSendLevelSeed = true)
	{
		JObject jObject = new JObject();
		if (!Controls.instance.logAvailable)
		{
			return jObject;
		}
		jObject.Add("table", "log_transaction_level");
		jObject.Add("user_id", UserData.instance.platformMobileLogId);
		jObject.Add("level_id", levelId.ToString());
		LevelLibItem item = LevelLibrary.instance.GetItem(levelId);
		jObject.Add("real_level", (item.isUsualType ? item.dotID.ToString() : (item.type + "_" + item.dotID)).ToString());
		jObject.Add("sid", UserData.instance.session.ToString());
		// currency holds the player's balance of currency library item 2, read at the moment of
		// logging.
		jObject.Add("currency", UserData.instance.money.GetCount(CurrencyLibrary.instance.GetItem(2)).ToString());
		jObject.Add("user_level", UserData.instance.levelStatistics.currentLevel.ToString());
		jObject.Add("life_count", UserData.instance.life.count.ToString());
		jObject.Add("use_boost", useBoost.ToString());
		jObject.Add("use_turns", useTurns.ToString());
		jObject.Add("turns", turns.ToString());
		jObject.Add("status", status);
		jObject.Add("stars_count", starsCount.ToString());
		jObject.Add("earned_points", earnedPoints.ToString());
		jObject.Add("paid", "server::user.paid");
		jObject.Add("creation", GetCreationDate().ToString("yyyy-MM-dd HH:mm:ss"));
		jObject.Add("device_id", SharedPrefs.UniqueId);
		// Unlike most fields, level_time and the eight match counters are added as raw JSON values
		// rather than strings.
		jObject.Add("level_time", levelTime);
		jObject.Add("match_3_self", matchSelf.match3);
		jObject.Add("match_line_self", matchSelf.matchLine);
		jObject.Add("match_bomb_self", matchSelf.matchBomb);
		jObject.Add("match_color_self", matchSelf.matchColor);
		jObject.Add("match_3_all", matchAll.match3);
		jObject.Add("match_line_all", matchAll.matchLine);
		jObject.Add("match_bomb_all", matchAll.matchBomb);
		jObject.Add("match_color_all", matchAll.matchColor);
		// seed_id and currency_spent are read from LevelScene statics and are added only when
		// needSendLevelSeed is true, which is the default.
		if (needSendLevelSeed)
		{
			jObject.Add("seed_id", LevelScene.LevelSeed);
			jObject.Add("currency_spent", LevelScene.LevelSpent);
		}
		AddToList(jObject);
		Debug.Log("LOG: " + jObject["table"]);
		return jObject;
	}

	public static JObject AddTransactionSpend(int levelId, int objectId)
	{
		JObject jObject = new JObject();
		if (!Controls.instance.logAvailable)
		{
			return jObject;
		}
		// Same shape as the buy record but without object_type or amount; only the spent object id
		// is stored.
		jObject.Add("table", "log_transaction_spend");
		jObject.Add("user_id", UserData.instance.platformMobileLogId);
		jObject.Add("level_id", levelId.ToString());
		LevelLibItem item = LevelLibrary.instance.GetItem(levelId);
		jObject.Add("real_level", (item.isUsualType ? item.dotID.ToString() : (item.type + "_" + item.dotID)).ToString());
		jObject.Add("object_id", objectId.ToString());
		jObject.Add("sid", UserData.instance.session.ToString());
		jObject.Add("paid", "server::user.paid");
		jObject.Add("user_level", UserData.instance.levelStatistics.currentLevel.ToString());
		jObject.Add("creation", GetCreationDate().ToString("yyyy-MM-dd HH:mm:ss"));
		jObject.Add("device_id", SharedPrefs.UniqueId);
		AddToList(jObject);
		Debug.Log("LOG: " + jObject["table"]);
		return jObject;
	}

	/// <summary>
	/// Records the current level's dot_id instead of real_level. objectType defaults to "send".
	/// </summary>
	public static JObject AddTransactionVirality(int objectId, bool appUser, string fromPid, string toPid, string objectType = "send")
	{
		JObject jObject = new JObject();
		if (!Controls.instance.logAvailable)
		{
			return jObject;
		}
		jObject.Add("table", "log_transaction_virality");
		jObject.Add("user_id", UserData.instance.platformMobileLogId);
		jObject.Add("level_id", UserData.instance.levelStatistics.currentLevel.ToString());
		jObject.Add("dot_id", LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID.ToString());
		jObject.Add("sid", UserData.instance.session.ToString());
		jObject.Add("paid", "server::user.paid");
		jObject.Add("object_type", objectType);
		jObject.Add("object_id", objectId.ToString());
		jObject.Add("app_user", appUser.ToString());
		jObject.Add("from_pid", fromPid);
		jObject.Add("to_pid", toPid);
		jObject.Add("creation", GetCreationDate().ToString("yyyy-MM-dd HH:mm:ss"));
		jObject.Add("device_id", SharedPrefs.UniqueId);
		AddToList(jObject);
		Debug.Log("LOG: " + jObject["table"]);
		return jObject;
	}

	public static JObject AddUser()
	{
		JObject jObject = new JObject();
		// This method alone also checks for a missing Controls instance and then returns an empty
		// object.
		if (Controls.instance == null || !Controls.instance.logAvailable)
		{
			return jObject;
		}
		jObject.Add("table", "log_user");
		jObject.Add("user_id", UserData.instance.platformMobileLogId);
		jObject.Add("currency", UserData.instance.money.GetCount(CurrencyLibrary.instance.GetItem(2)).ToString());
		jObject.Add("device_language", Application.systemLanguage.ToString());
		int boostCount = 0;
		int boostSumPrice = 0;
		// A boostN field is written for every id from 1 to 30, set to "0" when the library has no
		// item or the player owns none. For example, owning 2 of boost 3 with a market price count
		// of 10 sets boost3 to "2", adds 2 to boost_count and adds 20 to boost_sum_price. A boost
		// with no market item adds to the count but not to the price.
		for (int i = 1; i <= 30; i++)
		{
			int value = 0;
			BoostLibItem item = BoostLibrary.instance.GetItem(i);
			if (item != null)
			{
				UserData.instance.boosts.TryGetValue(item.id, out value);
				boostCount += value;
				MarketLibItem itemByBoost = MarketLibrary.instance.GetItemByBoost(item.id);
				if (itemByBoost != null)
				{
					boostSumPrice += itemByBoost.price.count * value;
				}
			}
			jObject.Add("boost" + i, value.ToString());
		}
		jObject.Add("boost_count", boostCount.ToString());
		jObject.Add("boost_sum_price", boostSumPrice.ToString());
		jObject.Add("user_level", UserData.instance.levelStatistics.currentLevel.ToString());
		jObject.Add("paid", "server::user.paid");
		jObject.Add("sid", UserData.instance.session.ToString());
		jObject.Add("register", "server::user.creation");
		// GetCreationDate is called twice, so date and creation come from separate clock reads.
		jObject.Add("date", GetCreationDate().ToString("yyyy-MM-dd"));
		jObject.Add("creation", GetCreationDate().ToString("yyyy-MM-dd HH:mm:ss"));
		jObject.Add("platform_age", UserData.instance.bdate);
		jObject.Add("platform_country", UserData.instance.country);
		jObject.Add("platform_city", UserData.instance.city);
		jObject.Add("device_type", SystemInfo.deviceType.ToString());
		jObject.Add("device_name", SystemInfo.deviceName);
		jObject.Add("app_version", DeviceInfo.BundleVersion);
		jObject.Add("device_id", SharedPrefs.UniqueId);
		AddToList(jObject);
		Debug.Log("LOG: " + jObject["table"]);
		return jObject;
	}
}

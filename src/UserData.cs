/*
 * Holds one player's profile as a process-wide singleton: boosts, money, lives, level statistics,
 * tutorial, social identifiers, daily-bonus timing, notification flags, friend life-request times
 * and the pool of task levels. The constructor runs Init for defaults, then Load overlays a server
 * payload or, without one, LoadFromSave restores the JSON that MakeJsonData wrote to PlayerPrefs
 * through ParseData. Save turns the state back into that JSON, hands it to
 * UserDataManager.SetUserData and may push a cloud copy through a CloudDelegate in the scene.
 * Static helpers read any account's stored entry, keyed by platform and id, and return compact
 * JSON strings of chests, money or level results. Callbacks on boost, virality and accepted-life
 * changes let the UI react without polling.
 */
using System;
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Garmerel;
using ZalmeNex;
using Garmerel.Native.Crossplatform.Cloud;

public class UserData
{
	/// <summary>
	/// Callback type for onBoostCountChange, which AddBoost and DecrementBoost invoke after
	/// changing a count; ParseBoosts writes counts directly and only fires it through AddBoost for
	/// the two ids it adds.
	/// </summary>
	public delegate void BoostCountChangeDelegate();

	public BoostCountChangeDelegate onBoostCountChange;

	public delegate void MessageCountChangeDelegate();

	/// <summary>
	/// Invoked by the ViralityCount setter on every assignment, including the reset to 0 in Clean.
	/// </summary>
	public MessageCountChangeDelegate onMessageCountChange;

	/// <summary>
	/// Filled from the server "day" token as plain text; MakeJsonData does not write it, so it is
	/// not kept in the local save.
	/// </summary>
	public string dayOfWeek;

	/// <summary>
	/// Backing store for ViralityCount; write through the property so listeners are told.
	/// </summary>
	private int messageCount;

	/// <summary>
	/// Set from the server session_count; ParseData only takes the saved value while this is still
	/// 0, so a server value wins.
	/// </summary>
	public int session;

	public delegate void LifesAcceptChangeDelegate();
	/// <summary>
	/// Invoked by LifesAcceptChange after lifeAcceptCount changes.
	/// </summary>
	public LifesAcceptChangeDelegate onLifesAcceptChange;

	/// <summary>
	/// Built when the type is first used; its constructor runs Init, so every collection exists
	/// before any Load call.
	/// </summary>
	private static readonly UserData _instance = new UserData();

	public static UserData instance => _instance;

	public string socialID { get; set; }
	/// <summary>
	/// Server payload kept by DataForLoad and used by a later Load call made without an argument.
	/// </summary>
	private JToken dataForLoad;

	public int viewChest;

	public int idViralityTale;
	
	public int idTale;

	public int lastTale = 0;

	/// <summary>
	/// SaveInCloud logs and skips the cloud write while this is false; nothing in this class sets
	/// it.
	/// </summary>
	public bool IsCloudChainInited = false;

	/// <summary>
	/// Persisted in the save JSON; when true, non-local platforms save to the cloud whatever
	/// cloudMoneyTmp is.
	/// </summary>
	public bool isCloudAuthSynced = false;

	/// <summary>
	/// Threshold for non-local cloud saves without auth sync: the save happens only when the
	/// "currency" count is at least this value, so the default 0 lets any non-negative balance
	/// through.
	/// </summary>
	public int cloudMoneyTmp = 0;

	public UserData()
	{
		Init();
	}

	/// <summary>
	/// Only stores the token; nothing is parsed until Load runs.
	/// </summary>
	public void DataForLoad(JToken source)
	{
		dataForLoad = source;
	}

	/// <summary>
	/// Picks its source in order: the argument, then the token kept by DataForLoad, then the
	/// PlayerPrefs copy. With none of these it returns and the Init defaults stay. A server payload
	/// never falls back to the local copy.
	/// </summary>
	public void Load(JToken source = null){
		if (source == null)
		{
			source = dataForLoad;
		}
		if (source == null){
			if (HasLocalCopy())
			{
				LoadFromSave();
                return;
            }
			else
			{
                return;
            }
		}

		if (source["add_currency"] != null)
		{
			// int.Parse works on the token's text, so a value that is not numeric throws here
			// before anything else is read; the amount is added to currency library item 2.
			var currencyItem = CurrencyLibrary.instance.GetItem(2);
			var currencyForAdd = int.Parse(source["add_currency"].ToString());
			money.AddCount(currencyItem.name, currencyForAdd);
		}
            
		platformMobileLogId = (string)source["platform_mobile_log_id"];
		// justRegister is false when the key is absent; a new registration on any platform other
		// than the local one adds a further 250 of currency item 2.
		justRegister = source["just_registered"] != null && (bool)source["just_registered"];
		if (justRegister && !SettingsManager.IsPlatform(PlatformLocal.name))
		{
			money.AddCount(CurrencyLibrary.instance.GetItem(2).name, 250);
		}

		session = source["session_count"] != null ? (int)source["session_count"] : 0;

		// Missing paid_sum counts as 0, so a payer who is missing from the payload looks like a
		// non-payer until the next load.
		if(source["paid_sum"] != null){
			paidSum = (int)source["paid_sum"];
		}else{
			paidSum = 0;
		}
			
		Debug.Log("!paidSum = " + paidSum);
		if(paidSum > 0){
			Debug.Log("YOU'RE A PAYER!");
		}

		// Without statistics the method stops here: uid, names, settings and day are left as they
		// were.
		if(source["statistics"] == null)
			return;

		// On the "local" platform statistics are neither reset nor loaded, but the fields below
		// are still assigned; Clean replaces levelStatistics and resets ViralityCount, which fires
		// onMessageCountChange.
		if (!SettingsManager.IsPlatform("local")){
			Clean();
            LoadStatistics(source["statistics"]);
		}

            uid = (string)source["uid"];
			socialUID = (string)source["social_uid"];
			socialID = (string)source["platform_id"];

			Debug.Log("UID: " + uid);
			Debug.Log("PMLID: " + platformMobileLogId);

			name = (string)source["name"];

			if (source["settings"] != null)
			{
				if (source["settings"]["prompt_referal_level"] != null)
				{
					// A prompt_referal_level of "0" turns the flag on and any other value turns it
					// off; an absent key leaves it unchanged.
					bulbulyatorActive = source["settings"]["prompt_referal_level"].ToString() == "0";
				}
				if (source["settings"]["day_counters"] != null && source["settings"]["day_counters"]["show_daily_bonus"] != null)
				{
					// Only the exact text "yes" turns showDailyBonus on.
					showDailyBonus =
                        source["settings"]["day_counters"]["show_daily_bonus"].ToString() == "yes";
				}
				if (source["settings"]["day_counters"] != null && source["settings"]["day_counters"]["life_accept_count"] != null)
				{
					lifeAcceptCount =
                        (int)source["settings"]["day_counters"]["life_accept_count"];
				}

            }

			if (source["day"] != null)
			{
				dayOfWeek = source["day"].ToString(); 
			}
	}
	
	/// <summary>
	/// Hands the "level" token to levelStatistics.Load, then rebuilds chests and
	/// completedTaskLevels from server arrays of strings. Empty strings are skipped and the rest go
	/// through Int32.Parse, so ["3","","7"] gives [3,7]. An absent key leaves the current list in
	/// place.
	/// </summary>
	private void LoadStatistics(JToken source)
	{
		levelStatistics.Load(source["level"]);
		if (source["chest"] != null)
		{
			var chestArray = source["chest"];
			var list = chestArray.ToList();
			var chests = new List<int>();
			foreach (string s in list)
			{
				if (s == string.Empty)
					continue;
				chests.Add(Int32.Parse(s));
			}
            
			this.chests = chests;
		}
		
		if (source["completedTaskLevels"] != null)
		{
			var completedQuestsArray = source["completedTaskLevels"];
			var list = completedQuestsArray.ToList();
			var completedQuests = new List<int>();
			foreach (string s in list)
			{
				if (s == string.Empty)
					continue;
				completedQuests.Add(Int32.Parse(s));
			}
            
			this.completedTaskLevels = completedQuests;
		}
	}

	/// <summary>
	/// Reads the PlayerPrefs entry named by UserDataManager.GetCurrentUserDataPlatform; with no
	/// entry GetString returns an empty string and JObject.Parse throws, so check HasLocalCopy
	/// first as Load does. Boosts are cleared first, so only the saved ids and the two that
	/// ParseBoosts adds survive. With moneyAndBoost only boosts and money are restored, though
	/// Clean has still reset level statistics and virality.
	/// </summary>
	public void LoadFromSave(bool moneyAndBoost = false){
		Clean();
		boosts.Clear();

		var data = JObject.Parse(PlayerPrefs.GetString(UserDataManager.GetCurrentUserDataPlatform()));

		if(moneyAndBoost){
			ParseMoneyAndBoost(data);
		}else{
			ParseData(data);
		}
	}

	/// <summary>
	/// Boosts are parsed before money, the same order ParseData uses.
	/// </summary>
	protected void ParseMoneyAndBoost(JObject data){
		ParseBoosts(data);
		ParseMoney(data);
	}

	/// <summary>
	/// Restores nested parts first (boosts, life, money, statistics, virality, tutorial, friends,
	/// daily bonus), then scalar fields. Some absent keys keep the current value and others reset
	/// to a default, as each branch shows.
	/// </summary>
	protected void ParseData(JObject data){
		ParseBoosts(data);
		ParseLife(data);
		ParseMoney(data);
		ParseLevelStatistics(data);
		ParseVirality(data);
		ParseTutorial(data);
		ParseViralityFriends(data);

		ParseDataToDailyBonus(data);

		if(data.GetValue("uid") != null){
			uid = (string)data.GetValue("uid");
		}

		if(data.GetValue("socialUID") != null){
			socialUID = (string)data.GetValue("socialUID");
		}

		if (data.GetValue("paid_sum") != null)
		{
			paidSum = (int) data.GetValue("paid_sum");
		}

		if(data.GetValue("socialID") != null){
			socialID = (string)data.GetValue("socialID");
		}

		if(data.GetValue("platformMobileLogId") != null){
			platformMobileLogId = (string)data.GetValue("platformMobileLogId");
		}

		if(data.GetValue("shareFriendsDone") == null){
			shareFriendsDone = false;
		}else{
			shareFriendsDone = (bool)data["shareFriendsDone"];
		}

		if(data.GetValue("appRateDone") == null){
			appRateDone = false;
		}else{
			appRateDone = (bool)data["appRateDone"];
		}
			
		// A missing name key yields null here rather than keeping the Init default.
		name = (string)data["name"];

		// Absent key means the flag is on, the same value Init gives.
		if(data.GetValue("bulbulyator") == null){
			bulbulyatorActive = true;
		}else{
			bulbulyatorActive =  (bool)data["bulbulyator"];
		}

		// MakeJsonData writes appRate and shareFriends; because these are read after appRateDone
		// and shareFriendsDone were first set, their values, or false when absent, are what
		// remain.
		if (data.GetValue("appRate") == null)
		{
			appRateDone = false;
		}
		else
		{
			appRateDone = (bool)data["appRate"];
		}

		if (data.GetValue("shareFriends") == null)
		{
			shareFriendsDone = false;
		}
		else
		{
			shareFriendsDone = (bool)data["shareFriends"];
		}

		if(data.GetValue("firstName") != null){
			firstName = (string)data.GetValue("firstName");
		}
			
		if(data.GetValue("lastName") != null){
			lastName = (string)data.GetValue("lastName");
		}
			
		if(data.GetValue("bdate") != null){
			bdate = (string)data.GetValue("bdate");
		}
			
		if(data.GetValue("sex") != null){
			sex =  (string)data.GetValue("sex");
		}
			
		if(data.GetValue("avatar") != null){
			avatar =  (string)data.GetValue("avatar");
		}

		// 0 means no window has started; CheckLocalTimestamp starts one at the current time when
		// it sees 0.
		if(data.GetValue("localTimestamp") == null){
			initTimestamp = 0;
		}else{
			initTimestamp =  (int)data.GetValue("localTimestamp");
		}
			
		if(data.GetValue("sendRequestCount") == null){
			sendRequestCount = 0;
		}else{
			sendRequestCount = (int)data.GetValue("sendRequestCount");
		}
			
		if(data.GetValue("secondaryPanel_reqCount") == null){
			secondaryPanel_requestCount = 0;
		}else{
			secondaryPanel_requestCount =  (int)data.GetValue("secondaryPanel_reqCount");
		}
			
		// DateTimes are saved as Ticks by MakeJsonData and rebuilt with new DateTime(long); an
		// absent key gives the minimum DateTime value.
		if(data.GetValue("secondaryPanelLastReq") == null){
			secondaryPanel_lastRequest = new DateTime(0);
		}else{
			secondaryPanel_lastRequest =  new DateTime((long)data.GetValue("secondaryPanelLastReq"));
		}

		if(data.GetValue("dailyBonusLastTaken") == null){
			dailyBonusLastTaken = new DateTime(0);
		}else{
			dailyBonusLastTaken = new DateTime((long)data.GetValue("dailyBonusLastTaken"));
		}

		if(data.GetValue("dailyBonusLastSeen") == null){
			dailyBonusLastSeen = new DateTime(0);
		}else{
			dailyBonusLastSeen = new DateTime((long)data.GetValue("dailyBonusLastSeen"));
		}

		if(data.GetValue("dailyBonusLastInc") == null){
			dailyBonusLastInc = new DateTime(0);
		}else{
			dailyBonusLastInc = new DateTime((long)data.GetValue("dailyBonusLastInc"));
		}

		// Grade defaults to 1, matching Init.
		if(data.GetValue("dailyBonusGrade") == null){
			dailyBonusGrade = 1;
		}else{
			dailyBonusGrade = (int)data.GetValue("dailyBonusGrade");
		}

		if(data.GetValue("isShowTutorial") != null){
			isShowTutorial = (bool)data.GetValue("isShowTutorial");
		}

		if(data.GetValue("needShowRateApp") != null){
			needShowRateApp = (bool)data.GetValue("needShowRateApp");
		}else{
			needShowRateApp = true;
		}

		// lastShowRateApp is only restored while the prompt is still wanted; otherwise the current
		// value stays.
		if(needShowRateApp && data.GetValue("lastShowRateApp") != null){
			lastShowRateApp = (int)data.GetValue("lastShowRateApp");
		}

		if(data.GetValue("lastHyperAdXShow") != null){
			lastHyperAdXShow = (int)data.GetValue("lastHyperAdXShow");
		}

		if(data.GetValue("supersaleRewardGiven") != null){
			supersaleRewardGiven = (bool)data.GetValue("supersaleRewardGiven");
		}

		// Without a saved value the offer clock starts at the current timestamp, as in Init.
		if(data.GetValue("lastSpecialOfferTimestamp") != null){
			lastSpecialOfferTimestamp = (int)data.GetValue("lastSpecialOfferTimestamp");
		}else{
			lastSpecialOfferTimestamp = PFExtension.GetTimestamp();
		}

		if (data.GetValue("specialOfferState") != null)
		{
			// Saved as the enum's int value by MakeJsonData and cast back here; an absent key
			// gives SpecialOfferState.show.
			lastSpecialOfferState = (SpecialOfferState)((int)data.GetValue("specialOfferState"));
		}
		else
		{
			lastSpecialOfferState = SpecialOfferState.show;
		}

		if (data.GetValue("country") != null)
		{
			country = (string)data.GetValue("country");
		}
            
		if (data.GetValue("advRevardLastTakeTime") != null)
		{
			advRevardLastTakeTime = (int) data.GetValue("advRevardLastTakeTime");
		}
            
		if (data.GetValue("integrations") != null)
		{
			// Undoes the comma join done by Concat; an empty saved string splits into a list
			// holding one empty string.
			integrations = ((string)data.GetValue("integrations").ToString()).Split(',').ToList();
		}
	
		// The local format keeps chests as one comma-joined string, unlike the server array; this
		// line expects a statistics object, since indexing a missing one throws. For example
		// "3,,7" gives [3,7].
		if(data["statistics"]["chest"] != null)
		{		
			var chestArray = data["statistics"]["chest"];
			var list = ((string)chestArray.ToString()).Split(',').ToList();
			var chests = new List<int>();
			foreach (var s in list)
			{
				if (s == string.Empty)
					continue;
				chests.Add(int.Parse(s));
			}
            
			this.chests = chests;
		}
		
		if (data.GetValue("MainNotification") != null)
		{
			mainNotification = (bool) data.GetValue("MainNotification");
		}
            
		if (data.GetValue("LiveNotification") != null)
		{
			liveNotification = (bool) data.GetValue("LiveNotification");
		}
            
		if (data.GetValue("NewsNotification") != null)
		{
			newsNotification = (bool) data.GetValue("NewsNotification");
		}
            
		if (data.GetValue("SpecialNotification") != null)
		{
			specialNotification = (bool) data.GetValue("SpecialNotification");
		}
            
		if (data.GetValue("PostsNotification") != null)
		{
			postsNotification = (bool) data.GetValue("PostsNotification");
		}
		
		if (data.GetValue("isCloudAuthSynced") != null)
		{
			isCloudAuthSynced = (bool) data.GetValue("isCloudAuthSynced");
		}

		// Only used when Load did not already set a session count from the server.
		if (session == 0)
		{
			session = data.GetValue("session_count") != null ? (int) data.GetValue("session_count") : 0;
		}
	}

	/// <summary>
	/// Reads an object of id to count, normally data["boosts"]; with raw the whole object is that
	/// map. Keys and values go through Convert.ToInt32, so the string values SerializeBoosts
	/// writes, such as {"5":"2"}, give boosts[5]=2. Ids absent from the JSON keep their count, and
	/// the color bomb and nut cracker are added at 0 when missing, firing onBoostCountChange.
	/// </summary>
	public void ParseBoosts(JObject data, bool raw = false){
		var boostsToken = data["boosts"];
		if (raw)
		{
			boostsToken = data;
		}

		var boostsObject = JObject.Parse(boostsToken.ToString());
		foreach (var pair in boostsObject)
		{
			int id = Convert.ToInt32(pair.Key);
			int count = Convert.ToInt32(pair.Value);
			// Writes to the singleton's dictionary, which is this object's own when called on
			// instance.
			instance.boosts[id] = count;
		}

		if (!boosts.Keys.Contains(BoostLibrary.ID_COLOR_BOMB))
		{
			AddBoost(BoostLibrary.ID_COLOR_BOMB, 0);
		}

		if (!boosts.Keys.Contains(BoostLibrary.ID_NUT_CRACKER))
		{
			AddBoost(BoostLibrary.ID_NUT_CRACKER, 0);
		}
	}

	protected void ParseLife(JObject data){
		var lifeToken = data["life"];
		life.LoadFromSave(lifeToken);
	}

	/// <summary>
	/// With raw the passed object is itself the money data, not a wrapper holding a "money" key.
	/// </summary>
	public void ParseMoney(JObject data, bool raw = false){

		var moneyToken = data["money"];

		if(raw){
			moneyToken = data;
		}
		money.LoadFromSave(moneyToken);
	}

	protected void ParseLevelStatistics(JObject data){
		var  levelsToken = data["statistics"];
		levelStatistics.LoadFromSave(levelsToken);
	}

	protected void ParseVirality(JObject data)
	{
		// Convert.ToInt32 on a missing token (null) gives 0, so an absent key resets the count;
		// the setter fires onMessageCountChange.
		int viralityCount = Convert.ToInt32(data["virality"]);
		ViralityCount = viralityCount;
	}

	private void ParseTutorial(JObject data)
	{
		var tutorialToken = data["tutorial"];
		tutorial.LoadFromSave(tutorialToken);
	}

	/// <summary>
	/// The saved value is a JSON array text of {id,time} objects from Concat; entries are merged,
	/// so times for saved ids are overwritten and ids only in memory stay.
	/// </summary>
	private void ParseViralityFriends(JObject data){
		if (data["friendsRequestLife"] == null)
		{
			return;
		}
			
		var friendsToken = data["friendsRequestLife"];
		var friendsArray = JArray.Parse(friendsToken.ToString());

		foreach (JToken friend in friendsArray)
		{
			if (!friendsRequestLife.ContainsKey(friend["id"].ToString()))
			{
				friendsRequestLife.Add(friend["id"].ToString(), friend["time"].ToString());
			}
			else
			{
				friendsRequestLife[friend["id"].ToString()] = friend["time"].ToString();
			}
		}
	}

	/// <summary>
	/// The saved value is JSON text of {"id","score"} made by SerializeDataToDailyBonus; an absent
	/// key or an empty object leaves both slots unchanged, otherwise slot 0 gets id and slot 1 gets
	/// score.
	/// </summary>
	private void ParseDataToDailyBonus(JObject data){
		if (data["dataToDailyBonus"] == null)
		{
			return;
		}
			
		var dataToDailyBonusValue = JToken.Parse(data["dataToDailyBonus"].ToString());
		if (dataToDailyBonusValue.ToString() == "{}")
			return;
		
		int id = (int)dataToDailyBonusValue["id"];
		int score = (int)dataToDailyBonusValue["score"];

		dataToDailyBonus[0] = id;
		dataToDailyBonus[1] = score;
	}

	/// <summary>
	/// Does nothing at all, not even locally, while levelStatistics holds no entries, as right
	/// after Clean; otherwise writes locally first and only then tries the cloud.
	/// </summary>
	public void Save(bool saveToCloud = true){
		Debug.Log("=== Saving game");
		if (levelStatistics.dict.Count == 0)
		{
			return;
		}
		var json = MakeJsonData();
		SaveData(json);

		if (!saveToCloud)
			return;
		
		SaveInCloud();

	}

	/// <summary>
	/// Looks up a CloudDelegate in the scene on each call and returns quietly when none exists or
	/// the cloud chain is not inited. The local platform uses slot "fairytale"; others use
	/// "fairytale" plus socialID and only when auth is synced or currency meets cloudMoneyTmp, e.g.
	/// currency 300 with a threshold of 500 and no sync skips the save.
	/// </summary>
	private void SaveInCloud()
	{
		Debug.Log("=== Trying to save in cloud");
		CloudDelegate cd = UnityEngine.GameObject.FindObjectOfType<CloudDelegate>();
		if (cd == null)
			return;
		
		if (!IsCloudChainInited)
		{
			Debug.Log("=== Cloud save failed: isCloudChainInited is false");
			return;
		}
			
		if (SettingsManager.IsPlatform(PlatformLocal.name))
		{
			cd.SaveToCloud("fairytale");
		}
		else if (isCloudAuthSynced || money.GetCount("currency") >= cloudMoneyTmp)
		{
			cd.SaveToCloud("fairytale" + instance.socialID);
		}
	}

	/// <summary>
	/// Uses the same slot naming as SaveInCloud but skips its init and currency checks, so deletion
	/// needs only a CloudDelegate in the scene.
	/// </summary>
	public void DeleteCloudSave()
	{
		Debug.Log("=== Trying to delete cloud save");

		CloudDelegate cd = UnityEngine.GameObject.FindObjectOfType<CloudDelegate>();
		if (cd == null)
			return;

		string saveValue = "fairytale";
		if (!SettingsManager.IsPlatform(PlatformLocal.name))
		{
			saveValue += instance.socialID;
		}

		if (!String.IsNullOrEmpty(saveValue))
		{
			cd.DeleteSave(saveValue);
		}
	}

	/// <summary>
	/// Counts are written as strings, e.g. {"3":"2"}; ParseBoosts converts them back with
	/// Convert.ToInt32.
	/// </summary>
	public JObject SerializeBoosts(){
		JObject object_data = new JObject();
		foreach(KeyValuePair<int, int> pair in this.boosts)
		{ 
			string containerKey = ((int)pair.Key).ToString();
			string containerValue = ((int)pair.Value).ToString();

			object_data.Add(containerKey, containerValue);
		}
		return object_data;
	}
		
	protected internal JObject SerializeLife(){
		return life.ToJson();
	}

	protected internal JObject SerializeMoney(){
		return money.ToJson();
	}

	/// <summary>
	/// Chests and completedTaskLevels are stored as comma-joined text such as "3,7", which
	/// ParseData and ChestToJson split again.
	/// </summary>
	public JObject SerializeStatistics(){
		var object_data = new JObject{
			{"currentLevel", levelStatistics.CurrentLevelJson()},
			{"lastPassedLevel", levelStatistics.LastPassedLevelJson() },
			{"currentZoneID", levelStatistics.CurrentZoneId()},
			{"level", levelStatistics.ToJson()},
			{"chest", Concat(chests)},
			{"completedTaskLevels", Concat(completedTaskLevels)}
		};
		return object_data;
	}

	/// <summary>
	/// Reads the stored entry for platform_id, not the current user, and returns its chest ids as a
	/// JSON array with spaces and line breaks removed, so "3,,7" becomes "[3,7]". A missing entry
	/// logs the file path and returns "[]"; the entry must hold statistics.chest.
	/// </summary>
	public string ChestToJson(string platform, string id){
		var __player_pref_id = platform + "_" + id;
		if(!PlayerPrefs.HasKey(__player_pref_id)){
			Debug.Log("User file \"" + GetUserFilePath(platform, id) + "\" not found!");
			return "[]";
		}

		var json = PlayerPrefs.GetString(__player_pref_id);
		var raw_data = JObject.Parse(json);
		var chest_data = raw_data["statistics"]["chest"];
		var chest_arr = ((string)chest_data.ToString()).Split(',').ToList();

		var arr = new JArray();

		foreach(var _chest in chest_arr)
		{
			if(_chest != string.Empty)
				arr.Add(Convert.ToInt32(_chest));
		}

		var replaced = arr.ToString();
		var string_to_send = replaced.Replace(" ", string.Empty);
		string_to_send = string_to_send.Replace("\n", string.Empty);
		string_to_send = string_to_send.Replace("\r", string.Empty);

		return string_to_send;
	}

    private int SerializeViralityCount()
    {
        return ViralityCount;
    }

    /// <summary>
    /// Returns text rather than an object, so the save nests this as a string that
    /// ParseDataToDailyBonus parses again; needs dataToDailyBonus to hold two slots, as Init gives
    /// it.
    /// </summary>
    private string SerializeDataToDailyBonus()
	{
		var dataToDailyBonusValue = new JObject();

		int id = dataToDailyBonus[0];
		int score = dataToDailyBonus[1];
		
		dataToDailyBonusValue.Add("id", id);
		dataToDailyBonusValue.Add("score", score);
		
		return dataToDailyBonusValue.ToString();
	}

	private string SerializeTutorial()
	{
		return tutorial.ToJson();
	}

	/// <summary>
	/// Stored as JSON array text of {id,time} objects, which ParseViralityFriends parses back.
	/// </summary>
	private string SerializeFriendsRequestLife()
	{
		return Concat(friendsRequestLife);
	}

    /// <summary>
    /// Builds one {id,time} object per dictionary key and returns the array's indented text; an
    /// empty dictionary gives an empty array.
    /// </summary>
    public static string Concat(Dictionary<string, string> array)
    {
        var concated = new JArray();
        foreach(string key in array.Keys){
            var container = new JObject{
                {"id", key},
                {"time", array[key]}
            };
            concated.Add(container);
        }

		return concated.ToString();
    }

    /// <summary>
    /// Joins with commas and trims the last one: ["a","b"] gives "a,b", and no items give an empty
    /// string. Values holding commas split into more items when read back.
    /// </summary>
    public static string Concat(IEnumerable<string> array)
    {
        var concated = new StringBuilder();
        foreach (var s in array)
        {
            concated.Append(s + ",");
        }

        if (concated.Length > 0)
	        concated.Remove(concated.Length-1, 1);

        return concated.ToString();
    }

	/// <summary>
	/// Same join for ints: [3,7] gives "3,7".
	/// </summary>
	public static string Concat(IEnumerable<int> array)
	{
		var concated = new StringBuilder();
		foreach (var s in array)
		{
			concated.Append(s + ",");
		}

		if (concated.Length > 0)
			concated.Remove(concated.Length-1, 1);

		return concated.ToString();
	}

	/// <summary>
	/// Key names must match what ParseData reads. Boosts, life, money and statistics nest as
	/// objects; dataToDailyBonus, tutorial and friendsRequestLife nest as strings; DateTimes go out
	/// as Ticks and the offer state as its int value.
	/// </summary>
	public String MakeJsonData(){
		var object_data = new JObject{
			{"session_count", session},
			{"boosts", SerializeBoosts()},
			{"life", SerializeLife()},
			{"money", SerializeMoney()},
			{"statistics", SerializeStatistics()},
			{"virality", SerializeViralityCount()},
			{"dataToDailyBonus", SerializeDataToDailyBonus()},
			{"tutorial", SerializeTutorial()},
			{"uid", uid},
			{"socialID", socialID},
			{"socialUID", socialUID},
			{"paid_sum", paidSum},
			{"platformMobileLogId", platformMobileLogId},
			{"name", name},
			{"bulbulyator", bulbulyatorActive},
			{"appRate", appRateDone},
			{"shareFriends", shareFriendsDone},
			{"firstName", firstName},
			{"lastName", lastName},
			{"bdate", bdate},
			{"sex", sex},
			{"avatar", avatar},
			{"localTimestamp", initTimestamp},
			{"sendRequestCount", sendRequestCount},
			{"secondaryPanel_reqCount", secondaryPanel_requestCount},
			{"friendsRequestLife", SerializeFriendsRequestLife()},
			{"secondaryPanelLastReq", secondaryPanel_lastRequest.Ticks},

			{"dailyBonusLastTaken", dailyBonusLastTaken.Ticks},
			{"dailyBonusLastSeen", dailyBonusLastSeen.Ticks},
			{"dailyBonusLastInc", dailyBonusLastInc.Ticks},
			{"dailyBonusGrade", dailyBonusGrade},

			{"isShowTutorial", isShowTutorial},
			{"needShowRateApp", needShowRateApp},
			{"supersaleRewardGiven", supersaleRewardGiven},
			{"lastShowRateApp", lastShowRateApp},

			{"MainNotification", mainNotification},
			{"LiveNotification", liveNotification},
			{"NewsNotification", newsNotification},
			{"SpecialNotification", specialNotification},
			{"PostsNotification", postsNotification},

			{"isCloudAuthSynced", isCloudAuthSynced},

			{"lastHyperAdXShow", lastHyperAdXShow},
			{"lastSpecialOfferTimestamp", lastSpecialOfferTimestamp},
			{"specialOfferState", (int)lastSpecialOfferState},
			{"integrations", Concat(integrations)},

			{"advRevardLastTakeTime", advRevardLastTakeTime},
			{"country", country}
		};
		return object_data.ToString();
		}

	protected void SaveData(string data){
			UserDataManager.SetUserData(data);
	}
		
	/// <summary>
	/// Adds only when the old count is positive; otherwise the count is replaced: 2 plus 3 gives 5,
	/// 0 plus 3 gives 3, and -1 plus 3 also gives 3.
	/// </summary>
	public void AddBoost(int id, int count){
		var oldBoostCount = boosts.ContainsKey(id) ? boosts[id] : 0;
		boosts[id] = oldBoostCount > 0 ? oldBoostCount + count : count;

		if(onBoostCountChange != null){
			onBoostCountChange();
		}
	}

	/// <summary>
	/// Has no effect while a TutorialLevel exists with its tutorial unfinished. Counts never go
	/// below 0, and the id must already be in boosts or the indexer throws.
	/// </summary>
	public void DecrementBoost(int boost){
		if (TutorialLevel.instance != null && !TutorialLevel.instance.tutorialComplete)
		{
			return;
		}
		var oldBoostCount = boosts[boost];
		boosts[boost] = oldBoostCount > 0 ? oldBoostCount - 1 : 0;

		if(onBoostCountChange != null){
			onBoostCountChange();
		}
	}

	protected static string GetCurrentUserFilePath(){
		return GetUserFilePath(SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform), SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id));
	}

	/// <summary>
	/// Builds persistent-data path/UserData/platform_id; the static readers below use it only in
	/// their not-found log message.
	/// </summary>
	protected static string GetUserFilePath(string platform, string id){
		var file_path = FileManager.GetPersistentDataPath() + "/UserData/" + platform + "_" + id;
		return file_path;
	}

	public LevelLibItem CurrentUnlockedLevel{
		get{
			return LevelLibrary.instance.GetItem(levelStatistics.currentLevel);
		}
	}

	protected static JObject LoadData()
	{
		var json = UserDataManager.GetUserData();
		var dataObject = JObject.Parse(json);

		return dataObject;
	}

	/// <summary>
	/// Checks the same PlayerPrefs key that LoadFromSave reads.
	/// </summary>
	public static bool HasLocalCopy(){
		return PlayerPrefs.HasKey(UserDataManager.GetCurrentUserDataPlatform());
	}

	public PlayerLifeData life {get; private set;}
	public PlayerMoneyData money {get; private set;}
	public LevelStatisticsData levelStatistics {get; private set;}
	public PlayerTutorialData tutorial {get; private set;}

	public string GetLevelStatistics(){
		return levelStatistics.ToAuthorizeJson();
	}

	public void ApplyDrops(Drops drops){
		foreach(var item in drops.items){
			ApplyDrop(item);
		}
	}

	/// <summary>
	/// Money is added to the named currency; a life drop changes the count only when lives are not
	/// full but always restarts the auto-increment clock; boosts go through AddBoost and its
	/// callback. Other drop types are ignored.
	/// </summary>
	public void ApplyDrop(BaseDropItem drop){
		if(drop is MoneyDropItem){
			var itemElement = drop as MoneyDropItem;
			money.AddCount(itemElement.currency, itemElement.count);
		}else if(drop is LifeDropItem){
			var itemElement = drop as LifeDropItem;
			if(!life.isFull){
				life.ChangeCount(itemElement.count);
			}
			life.UpdateLastAutoIncrementTime();
		}else if(drop is BoostDropItem){
			var itemElement =  drop as BoostDropItem;
			AddBoost(itemElement.libItem, itemElement.count);
		}
	}

	/// <summary>
	/// Replaces level statistics with a fresh object and sets ViralityCount to 0, firing its
	/// callback; no other field changes.
	/// </summary>
	private void Clean(){
		this.levelStatistics = new LevelStatisticsData ();
		this.ViralityCount = 0;
	}

	/// <summary>
	/// Returns the first property of the stored money object as an int, going by JSON order, e.g.
	/// {"currency":160} gives 160; a missing entry or an empty money object gives 0.
	/// </summary>
	public static int GetMoneyToAuthorizeFromJson(string platform, string id){
		var __player_pref_id = platform + "_" + id;
		if(!PlayerPrefs.HasKey(__player_pref_id)){
			Debug.Log("User file \"" + GetUserFilePath(platform, id) + "\" not found!");
			return 0;
		}

		var json = PlayerPrefs.GetString(__player_pref_id);
		var raw_data = JObject.Parse(json);
		var money_data = raw_data["money"];
		var money_obj = JObject.Parse(money_data.ToString());

		foreach(var pair in money_obj)
		{
			int container_value = Convert.ToInt32(pair.Value);
	
			return container_value;
		}
			
		return 0;
	}

	public bool needShowRateApp {get; set;}
	public int lastShowRateApp {get; set;}

	public bool isShowTutorial{get; set;}

	/// <summary>
	/// While the singleton has unsent levels in levelsForSynchronize, those are returned and
	/// platform and id are ignored. Otherwise the stored statistics.level object for platform_id is
	/// turned into [level,bestScore,type] triples such as [[1,5000,2]], with whitespace removed; a
	/// missing entry gives "[]".
	/// </summary>
	public static string GetLevelStatisticToAuthorizeFromJson(string platform, string id){
		if (instance.levelStatistics.levelsForSynchronize != null && instance.levelStatistics.levelsForSynchronize.Count > 0)
		{
			var arr = new JArray();

			foreach (var levelstat in instance.levelStatistics.levelsForSynchronize)
			{
				var sentArray = new JArray
				{
					levelstat.level,
					levelstat.bestScore,
					levelstat.type
				};
				arr.Add(sentArray);
			}

			var substr = arr.ToString();
			var stringToSend = substr.Replace(" ", string.Empty);
			stringToSend = stringToSend.Replace("\n", string.Empty);
			stringToSend = stringToSend.Replace("\r", string.Empty);

			return stringToSend;
		}
		
		
		var __player_pref_id = platform + "_" + id;
		if(!PlayerPrefs.HasKey(__player_pref_id)){
			Debug.Log("User file \"" + GetUserFilePath(platform, id) + "\" not found!");
			return "[]";
		}

		var json = PlayerPrefs.GetString(__player_pref_id);
		var raw_data = JObject.Parse(json);
		var levels_data = raw_data["statistics"]["level"];
		var levels_obj = JObject.Parse(levels_data.ToString());

		var arr2 = new JArray();

		foreach(var pair in levels_obj){
			var sentArray = new JArray{
				pair.Value["level"], pair.Value["bestScore"], pair.Value["type"]
			};
			arr2.Add(sentArray);
		}

		string substr2 = arr2.ToString();
		string stringToSend2 = substr2.Replace(" ", string.Empty);
		stringToSend2 = stringToSend2.Replace("\n", string.Empty);
		stringToSend2 = stringToSend2.Replace("\r", string.Empty);

		return stringToSend2;
	}

	/// <summary>
	/// interval is in minutes. Both times go through SecondsToTime and DateTime.Parse before
	/// comparing; once now is past start plus interval the window restarts and sendRequestCount
	/// goes back to 0. With interval 60, a window begun at 10:00 is reset by a call at 11:05.
	/// </summary>
	public void CheckLocalTimestamp(double interval){
		if(initTimestamp == 0){
			initTimestamp = PFExtension.GetTimestamp();
		}

		var initTime2 = PFExtension.SecondsToTime(initTimestamp, true, true, true);
		var localTimeContainer = DateTime.Parse(initTime2);
		var localTimeContainer2  = localTimeContainer.AddMinutes(interval);

		var compareTime = DateTime.Parse(PFExtension.SecondsToTime(PFExtension.GetTimestamp(), true, true, true));
	
		if(compareTime > localTimeContainer2){
			initTimestamp = PFExtension.GetTimestamp();
			sendRequestCount = 0;
		}
	}

	/// <summary>
	/// Iterates a copy of the keys so the dictionary can change while looping; each recorded id is
	/// checked against both lists, and the lists passed in are changed in place.
	/// </summary>
	public void InitializeViralityFriends(List<BaseFriendData> appFriends, List<BaseFriendData> appNotFriends){

		var list = friendsRequestLife.Keys.ToList();

		foreach (string friendId in list)
		{
			InitializeViralityFriend(appFriends, friendId, false);
			InitializeViralityFriend(appNotFriends, friendId, true);
		}
	}

	/// <summary>
	/// A friend asked within Controls.instance.viralityLifetime seconds is removed from the list;
	/// with a lifetime of 86400, a request 3600 seconds old removes them. An id with no recorded
	/// time counts as time 0.
	/// </summary>
	private void InitializeViralityFriend(List<BaseFriendData> friends, string friendId, bool isInvite)
	{
		int time = 0;
		
		if (friendsRequestLife.ContainsKey(friendId))
		{
			time = Convert.ToInt32(friendsRequestLife[friendId]);
		}

		var fr = FindFriend(friends, friendId, isInvite);
		if (fr == null)
			return;
		
		if (PFExtension.GetTimestamp() - time <= Controls.instance.viralityLifetime)
		{
			friends.Remove(fr);
		}
	}

	/// <summary>
	/// On the Facebook platform invite candidates are matched by Name instead of SocialId; the
	/// first match is returned, or null.
	/// </summary>
	private static BaseFriendData FindFriend(List<BaseFriendData> friends, string friendId, bool isInvite)
	{
		foreach (var friend in friends)
		{
			var idContainer = friend.SocialId;
			if (SettingsManager.IsPlatform(PlatformFB.name) && isInvite)
			{
				idContainer = friend.Name;
			}

			if (idContainer == friendId)
			{
				return friend;
			}
		}

		return null;
	}

	/// <summary>
	/// Records the current timestamp as a string, replacing any earlier time for the same friend.
	/// </summary>
	public void AddFriendsRequestLife(string friendId){
		if (!friendsRequestLife.ContainsKey(friendId))
		{
			friendsRequestLife.Add(friendId, PFExtension.GetTimestamp().ToString());
		}
		else
		{
			friendsRequestLife[friendId] = PFExtension.GetTimestamp().ToString();
		}
	}

	/// <summary>
	/// Sets defaults: 160 currency, two each of ghost fire, fire drops and magic cross, and the
	/// other listed boosts at 0. A second call replaces life, money, boosts, statistics and
	/// tutorial but leaves uid, session, paidSum and the profile strings alone.
	/// </summary>
	public void Init(){

		life = new PlayerLifeData ();
		money = new PlayerMoneyData ();
		money.AddCount ("currency", 160);
		var boosts = new Dictionary<int, int> ();
		boosts.Add (BoostLibrary.ID_GHOST_FIRE, 2);
		boosts.Add (BoostLibrary.ID_FIRE_DROPS, 2);
		boosts.Add (BoostLibrary.ID_MAGIC_CROSS, 2);
		boosts.Add (BoostLibrary.ID_MAGIC_WAND, 0);
		boosts.Add (BoostLibrary.ID_MOVING_GEMS, 0);
		boosts.Add (BoostLibrary.ID_MYSTICAL_VORTEX, 0);
		boosts.Add (BoostLibrary.ID_COLOR_BOMB, 0);
		boosts.Add (BoostLibrary.ID_NUT_CRACKER, 0);
		this.boosts = boosts;
		this.levelStatistics = new LevelStatisticsData ();
		this.tutorial = new PlayerTutorialData();
		socialID = "0";
        name = "GarmeRel";
        bulbulyatorActive = true;
		appRateDone = false;
		shareFriendsDone = false;
        initTimestamp = 0;
		sendRequestCount = 0;
		secondaryPanel_requestCount = 0;
		friendsRequestLife = new Dictionary<string, string>();
		dailyBonusGrade = 1;
		chests = new List<int>();
		completedTaskLevels = new List<int>();
		dailyBonus = new DailyBonus();
		isShowTutorial = false;
		needShowRateApp = true;
		supersaleRewardGiven = false;
		lastShowRateApp = 0;
        
		postIdTales = new List<int>{ 2 };

		dataToDailyBonus = new int[2];

		lastHyperAdXShow = 0;
		lastSpecialOfferTimestamp = PFExtension.GetTimestamp();
		lastSpecialOfferState = SpecialOfferState.show;

		mainNotification = true;
		newsNotification = true;
		liveNotification = true;
		specialNotification = true;
		postsNotification = true;
	}

	public Dictionary<int, int> boosts { get; internal set; }
	/// <summary>
	/// The setter fires onMessageCountChange on every assignment, even when the value does not
	/// change.
	/// </summary>
	public int ViralityCount
	{
		get => messageCount;
		set
		{
			messageCount = value;
			if (onMessageCountChange != null)
			{
				onMessageCountChange();
			}

		}
	}
	/// <summary>
	/// addLife is added as given, so a negative value lowers the count; the callback fires
	/// afterwards.
	/// </summary>
	public void LifesAcceptChange(int addLife)
	{
		lifeAcceptCount += addLife;
		if (onLifesAcceptChange != null)
		{
			onLifesAcceptChange();
		}

	}
	public string name {get; private set;}
	public int buffTurnsBonus {get; private set;}
	public bool bulbulyatorActive {get; set;}
	public bool appRateDone {get; set;}
	public bool shareFriendsDone {get; set;}
	public bool mainNotification {get; set;}
	public bool liveNotification {get; set;}
	public bool newsNotification {get; set;}
	public bool specialNotification {get; set;}
	public bool postsNotification {get; set;}
	public string uid {get; private set;}
	public string socialUID {get; private set;}
	public string platformMobileLogId{get; private set;}
	public bool justRegister {get; private set;}
	public string firstName {get; set;}
	public string lastName {get; set;}
	public string bdate {get; set;}
	public string sex {get; set;}
	public string country {get; set;}
	public string city {get; set;}
	public string avatar {get; set;}
	public int initTimestamp {get; set;}
	public double serverTimestamp {get; set;}
	public double deltaTime {get; set;}
	public int sendRequestCount {get; set;}
	public int secondaryPanel_requestCount {get; set;}
	public DateTime secondaryPanel_lastRequest {get; set;}
	public Dictionary<string, string> friendsRequestLife {get; private set;}
	public int dailyBonusGrade {get; set;}
	public DateTime dailyBonusLastTaken {get; set;}
	public DateTime dailyBonusLastSeen {get; set;}
	public DateTime dailyBonusLastInc {get; set;}
    public List<int> chests {get; set;}
	public List<int> completedTaskLevels { get; set; }
    public DailyBonus dailyBonus {get; set;}
    public bool showDailyBonus {get; set;}
	public int paidSum { get; set; }
	public int lastSpecialOfferTimestamp {get; set;}
	public SpecialOfferState lastSpecialOfferState {get; set;}
	public List<string> integrations = new List<string>();
	
	public List<int> postIdTales { get; set; }

	/// <summary>
	/// Slot 0 is an id and slot 1 a score, as written by ParseDataToDailyBonus and read by
	/// SerializeDataToDailyBonus.
	/// </summary>
	public int[] dataToDailyBonus { get; set; }

	public int lastHyperAdXShow { get; set; }

	public bool supersaleRewardGiven { get; set; }

	public int advRevardLastTakeTime { get; set; }

	public int lifeAcceptCount { get; set; }

	/// <summary>
	/// Refills the pool only when it is empty and LevelLibrary exists, using the dot ids of usual
	/// levels flagged as quests; a non-empty pool is left as it is.
	/// </summary>
	public void TryInitCompletedTaskLevels()
	{
		if (completedTaskLevels == null)
		{
			completedTaskLevels = new List<int>();
		}
		
		if (LevelLibrary.instance != null && completedTaskLevels.Count == 0)
		{
			foreach (var levelLibItem in LevelLibrary.instance.items)
			{
				if (levelLibItem.type == LevelLibItem.TYPE_USUAL && levelLibItem.isQuest)
				{
					completedTaskLevels.Add(levelLibItem.dotID);
				}
			}
		}
	}

	/// <summary>
	/// Draws taskAmount levels without repeats, removing each id from completedTaskLevels, which
	/// the save keeps. If the pool runs dry mid-draw, the picks so far are dropped, the pool is
	/// refilled and drawing restarts; with 2 ids left and taskAmount 3, the third draw refills the
	/// pool and three fresh picks follow. An empty refill ends with an empty list.
	/// </summary>
	public List<LevelLibItem> GetRandomTaskLevelList(int taskAmount)
	{
		TryInitCompletedTaskLevels();

		List<LevelLibItem> lll = new List<LevelLibItem>();
		for (int i = 0; i < taskAmount; i++)
		{
			int randomTaskLevelDotId = GetRandomTaskLevelDotIdAndRemoveItFromList();
			if (randomTaskLevelDotId == -1)
			{
				lll.Clear();
				completedTaskLevels.Clear();
				TryInitCompletedTaskLevels();
				if (completedTaskLevels.Count == 0)
				{
					break;
				}
				// Set to -1 so the loop increment brings the counter back to 0 for a full fresh
				// draw.
				i = -1;
				continue;
			}

			LevelLibItem ll = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, randomTaskLevelDotId);
			Debug.Log("quest dot id = " + randomTaskLevelDotId);
			lll.Add(ll);
		}

		return lll;
	}

	/// <summary>
	/// Returns -1 when the pool is null or empty; otherwise picks a uniform random index and
	/// removes that id.
	/// </summary>
	private int GetRandomTaskLevelDotIdAndRemoveItFromList()
	{
		int levelDotId = -1;
		if (completedTaskLevels != null && completedTaskLevels.Count > 0)
		{
			int randomElementIndex = UnityEngine.Random.Range(0, completedTaskLevels.Count);
			levelDotId = completedTaskLevels[randomElementIndex];
			completedTaskLevels.RemoveAt(randomElementIndex);
		}

		return levelDotId;
	}
}

/*
 * Lazily created singleton that holds daily bonus state parsed from server JSON: the week's tasks,
 * the current day's tasks, per-day drop rewards, and day and week ratings. LoadDbInfo is the entry
 * point; it clears old state, parses tasks, drops and the day index, then narrows tasks to the
 * current day and runs SyncData to upload a locally stored task result. Ratings load separately
 * through LoadRatingInfo, which appends to lists that only LoadDbInfo clears. Task lookup, reward
 * granting and drop-claim status all key on CurrentDayNumber, so they are meaningful only after
 * LoadDbInfo succeeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class DailyBonus
{
    private static DailyBonus _instance;

    /// <summary>
    /// Once loaded, this holds the current day's tasks as a filtered list of the same objects held
    /// in weekTaskList, so edits to a task show in both.
    /// </summary>
    private List<DailyTaskInfo> dayTaskList = new List<DailyTaskInfo>();
    private List<DailyTaskInfo> weekTaskList = new List<DailyTaskInfo>();
    private DropInfoContainer dropInfos;

    public List<RatingPlaceInfo> dayRatingList = new List<RatingPlaceInfo>(); 
    public List<RatingPlaceInfo> weekRatingList = new List<RatingPlaceInfo>(); 
    public string userRatingDayPoints;
    public string userRatingWeekPoints;

    public int TASK_REWARD = 10;
    public int CurrentDayNumber { get; private set; }
    /// <summary>
    /// Index into today's task list of the level being played; -1 means no daily task level is
    /// loaded, which IsLoadedLevelForDailyTask reads.
    /// </summary>
    public int currentTaskNumber = -1;

    #region Singleton realization
    /// <summary>
    /// Only warns when another instance exists; it neither blocks creation nor replaces the stored
    /// instance.
    /// </summary>
    public DailyBonus()
    {
        if (_instance != null && _instance != this)
        {
            Debug.LogWarning("You're trying to create additional instance of DailyBonus! It is not expected.");
        }
    }

    public static DailyBonus Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DailyBonus();
            }
            return _instance;
        }
    }
    #endregion

    public void LoadDbInfo(string dbInfo)
    {
        Clear();
        // An empty data array ("[]") means no daily bonus is active; state stays cleared and
        // nothing is parsed or synced.
        string s = JToken.Parse(dbInfo)["response"]["data"].ToString();
        if (s == "[]")//no DailyBonus
            return;

        ParseTasks(dbInfo);
        dropInfos = new DropInfoContainer(dbInfo);
        CurrentDayNumber = ParseDayIndex(dbInfo);
        Debug.Log("Daily bonus current day = " + CurrentDayNumber);

        // Must run after ParseDayIndex, since filtering uses CurrentDayNumber; a fresh filtered
        // list is built here because Clear just emptied dayTaskList.
        dayTaskList = GetTasksForToday();
        
        SyncData();
    }

    public void LoadRatingInfo(string ratingInfo)
    {
        ParseDayRating(ratingInfo);
        ParseWeekRating(ratingInfo);
    }

    public DailyTaskInfo GetTaskInfo(int taskNum, int dayNum)
    {
        DailyTaskInfo taskInfo = null;
        List<DailyTaskInfo> taskList = GetTasksForSpecificDay(dayNum);
        // Out-of-range indexes, including the -1 reset value, yield null instead of throwing.
        if (taskNum >= 0 && taskNum < taskList.Count)
        {
            taskInfo = taskList[taskNum];  
        }
        return taskInfo;
    }

    public DailyTaskInfo GetCurrentTaskInfo()
    {
        return GetTaskInfo(currentTaskNumber);
    }

    public DailyTaskInfo GetTaskInfo(int taskNum)
    {
        return GetTaskInfo(taskNum, CurrentDayNumber);
    }

    public List<DailyTaskInfo> GetTasksForSpecificDay(int dayNum)
    {
        // The cached today list is reused only when it is non-empty; any other day is rebuilt from
        // weekTaskList on every call.
        if (dayNum == CurrentDayNumber && dayTaskList.Count > 0)
        {
            return dayTaskList;
        }

        List<DailyTaskInfo> taskList = new List<DailyTaskInfo>();
        foreach (DailyTaskInfo task in weekTaskList)
        {
            if (task.day == dayNum)
            {
                taskList.Add(task);
            }
        }
        return taskList;
    }

    public List<DailyTaskInfo> GetTasksForToday()
    {
        return GetTasksForSpecificDay(CurrentDayNumber);
    }

    public void ResetCurrentTaskNumber()
    {
        currentTaskNumber = -1;
    }

    /// <summary>
    /// Uploads a result stored locally in dataToDailyBonus (level id, then points) when that level
    /// is one of the week's tasks. It then marks the matching today task as attempted, grants the
    /// daily quest currency, saves, and zeroes the stored pair. Example: a stored [42, 300] with a
    /// week task for level 42 sends "[[42,300]]".
    /// </summary>
    public void SyncData()
    {
        int localLevelId = UserData.instance.dataToDailyBonus[0];
        int localPoints = UserData.instance.dataToDailyBonus[1];
        DailyTaskInfo taskInfo = weekTaskList.Find(w => w.levelId == localLevelId);
        if (taskInfo != null)
        {
            string dataToSend = string.Format("[[{0},{1}]]", localLevelId, localPoints);
            TALTETRA.RequestDailyBonus.SendTaskData(UserData.instance.socialID, dataToSend, null);
            
            DailyTaskInfo dayTask = dayTaskList.Find(d => d.levelId == localLevelId);
            if (dayTask != null)
            {
                dayTask.points = localPoints;
                dayTask.attempts = 1;
            }
            UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, Controls.instance.dailyQuestDrop.GetCurrency2Count());

            UserData.instance.Save(true);
            UserData.instance.dataToDailyBonus[0] = 0;
            UserData.instance.dataToDailyBonus[1] = 0;
        }
    }

    public bool IsLoadedLevelForDailyTask
    {
        get { return (currentTaskNumber >= 0); }
    }

    #region private metods
    /// <summary>
    /// Parse failures are logged and swallowed, leaving in weekTaskList any tasks added before the
    /// bad entry.
    /// </summary>
    private void ParseTasks(string dbInfo)
    {
        try
        {
            JArray jTask = (JArray)JToken.Parse(dbInfo)["response"]["data"]["points"];
            if (jTask != null)
            {
                for (int i = 0; i < jTask.Count; i++)
                {
                    DailyTaskInfo taskInfo = new DailyTaskInfo();
                    taskInfo.levelId = int.Parse(jTask[i]["id"].ToString());
                    taskInfo.attempts = int.Parse(jTask[i]["count"].ToString());
                    taskInfo.points = int.Parse(jTask[i]["point"].ToString());
                    taskInfo.day = int.Parse(jTask[i]["day"].ToString());
                    weekTaskList.Add(taskInfo);
                }
            }
        }
        catch
        {
            Debug.LogWarning("Can't parse tasks");
        }
    }

    /// <summary>
    /// Appends one entry per week record, with name fields assigned only when present; unlike task
    /// parsing, errors here are not caught and reach the caller.
    /// </summary>
    private void ParseWeekRating(string ratingInfo)
    {
        JArray rating = (JArray)JToken.Parse(ratingInfo)["response"]["data"]["week"];
        if (rating != null)
        {
            for (int i = 0; i < rating.Count; i++)
            {
                RatingPlaceInfo playerInfo = new RatingPlaceInfo();
                playerInfo.avaUrl = ParseAvatar(rating[i]["platform_avatar_info"]);
				
                playerInfo.platformID = rating[i]["platform_id"].ToString();
                if (rating[i]["platform_last_name"] != null)
                    playerInfo.lastName = rating[i]["platform_last_name"].ToString();

                if (rating[i]["platform_first_name"] != null)
                    playerInfo.firstName = rating[i]["platform_first_name"].ToString();
                
                playerInfo.scores = rating[i]["mobile_quest_points_weekly"].ToString();

                weekRatingList.Add(playerInfo);
            }
        }

        userRatingWeekPoints = JToken.Parse(ratingInfo)["response"]["data"]["self"]["week"].ToString();
    }

    /// <summary>
    /// Returns an empty string for an empty token or empty array; otherwise returns the first
    /// entry's link with each "%26" turned back into "&amp;".
    /// </summary>
    private string ParseAvatar(JToken token)
    {
        string url = string.Empty;
        if (token.ToString() != "[]" && token.ToString() != string.Empty)
        {
            url = JArray.Parse(token.ToString())[0]["link"].ToString();
            url = url.Replace("%26", "&");
        }
        return url;
    }

    /// <summary>
    /// Same as the week parse, but reads the daily points field and the self day total.
    /// </summary>
    private void ParseDayRating(string ratingInfo)
    {
        JArray rating = (JArray)JToken.Parse(ratingInfo)["response"]["data"]["day"];
        if (rating != null)
        {
            for (int i = 0; i < rating.Count; i++)
            {
                RatingPlaceInfo playerInfo = new RatingPlaceInfo();
                playerInfo.avaUrl = ParseAvatar(rating[i]["platform_avatar_info"]);
				
                playerInfo.platformID = rating[i]["platform_id"].ToString();
                if (rating[i]["platform_last_name"] != null)
                    playerInfo.lastName = rating[i]["platform_last_name"].ToString();

                if (rating[i]["platform_first_name"] != null)
                    playerInfo.firstName = rating[i]["platform_first_name"].ToString();

                playerInfo.scores = rating[i]["mobile_quest_points_daily"].ToString();

                dayRatingList.Add(playerInfo);
            }
        }

        userRatingDayPoints = JToken.Parse(ratingInfo)["response"]["data"]["self"]["day"].ToString();
    }

    
    private int ParseDayIndex(string dbInfo)
    {
        return int.Parse(JToken.Parse(dbInfo)["response"]["data"]["day_index"].ToString());
    }

    private void Clear()
    {
        weekTaskList.Clear();
        dayTaskList.Clear();

        weekRatingList.Clear();
        dayRatingList.Clear();
        CurrentDayNumber = 0;
        ResetCurrentTaskNumber();
    }
    #endregion

    /// <summary>
    /// Available only when today's bonus is not yet taken and every today task has a nonzero
    /// attempts count; an empty task list counts as available.
    /// </summary>
    public bool CheckDailyBonusAvailability() // Показывать ли ДБК при открытии карты
    {
        bool bAvailable = !IsDailyBonusTaken();
        if (bAvailable)
        {
            
            foreach (DailyTaskInfo task in dayTaskList)
            {
                if (task.attempts == 0)
                {
                    bAvailable = false;
                    break;
                }
            }
        }
        return bAvailable;
    }

    /// <summary>
    /// Reports false when drops or today's drop entry are missing, so a missing entry reads as not
    /// taken.
    /// </summary>
    public bool IsDailyBonusTaken()
    {
        bool bTaken = false;
        if (dropInfos != null)
        {
            DropInfo dropInfo = dropInfos.GetDropInfoByDay(CurrentDayNumber);
            if (dropInfo != null)
            {
                bTaken = dropInfo.bTaken;
            }
        }
        return bTaken;
    }

    /// <summary>
    /// Grants the daily quest currency only for a task with zero attempts; requires
    /// currentTaskNumber to point at a valid today task.
    /// </summary>
    public void GiveTaskReward()
    {
        DailyTaskInfo taskInfo = DailyBonus.Instance.GetCurrentTaskInfo();
        if (taskInfo.attempts == 0)
        {
            UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, Controls.instance.dailyQuestDrop.GetCurrency2Count());
            UserData.instance.Save(true);
        }
    }

    /// <summary>
    /// Applies the library drops for today's drop id, saves, marks the entry taken and reports it,
    /// for example "[[3,1]]" for day 3. It returns false and gives nothing when the entry is
    /// missing, already taken, or its drop id is not in the library.
    /// </summary>
    public bool GiveDailyBonus()
    {
        DropInfo dropInfo = dropInfos != null ? dropInfos.GetDropInfoByDay(CurrentDayNumber) : null;
        if (dropInfo != null)
        {
            if (!dropInfo.bTaken)
            {
                int dropId = dropInfo.dropId;
                DailyBonusLibItem item = DailyBonusLibrary.instance.GetItem(dropId);
                if (item != null)
                {
                    Drops drops = item.drops;
                    UserData.instance.ApplyDrops(drops);
                    UserData.instance.Save(true);

                    dropInfo.bTaken = true;
                    TALTETRA.RequestDailyBonus.SendDropStatus(UserData.instance.socialID, dropInfo.ConverToDailyBonusFormat(), null);
                    Debug.Log("Daily bonus was successfully given");
                    return true;
                }
                else
                {
                    Debug.LogWarning("Can't give daily bonus! There is no drop with id = " + dropId);
                }
            }
            else
            {
                Debug.Log(string.Format("Daily bonus for day {0} with drop id = {1} is already taken", dropInfo.day, dropInfo.dropId));
            }
        }
        else
        {
            Debug.LogWarning("Can't find drop info for day = " + CurrentDayNumber);
        }
        return false;
    }
    
    /// <summary>
    /// Uses the first boost in today's drop, so dropInfos must be loaded and the drop must hold at
    /// least one boost; returns an empty string when the entry or library item is missing.
    /// </summary>
    public string GetRewardBoostName()
    {
        DropInfo dropInfo = dropInfos.GetDropInfoByDay(CurrentDayNumber);
        if (dropInfo != null)
        {
            int dropId = dropInfo.dropId;
            DailyBonusLibItem item = DailyBonusLibrary.instance.GetItem(dropId);
            if (item != null)
            {
                Drops drops = item.drops;
                return BoostLibrary.instance.GetItem(drops.GetBoostItems()[0].libItem).getSpriteName();                
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Count of that same first boost, or 0 when the entry or library item is missing.
    /// </summary>
    public int GetRewardBoostAmount()
    {
        DropInfo dropInfo = dropInfos.GetDropInfoByDay(CurrentDayNumber);
        if (dropInfo != null)
        {
            int dropId = dropInfo.dropId;
            DailyBonusLibItem item = DailyBonusLibrary.instance.GetItem(dropId);
            if (item != null)
            {
                Drops drops = item.drops;
                return drops.GetBoostItems()[0].count;
            }
        }
        return 0;
    }
}

/// <summary>
/// The day field groups tasks for GetTasksForSpecificDay, and a zero attempts value gates both
/// GiveTaskReward and CheckDailyBonusAvailability.
/// </summary>
public class DailyTaskInfo
{
    public int levelId;
    public int attempts;
    public int points;
    public int day;    

    public DailyTaskInfo()
    {
    }

    public override string ToString()
    {
        return string.Format("Daily task info: levelId = {0}; attempts = {1}; points = {2}; day = {3}",
         levelId, attempts, points, day);
    }
}

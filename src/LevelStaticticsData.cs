/*
 * Keeps the player's per-level results in a dictionary keyed by level id, along with the current
 * level and the last passed level. Two load paths fill it. Load takes a list of positional records
 * and then works out the current and last passed levels from the kept entries. LoadFromSave takes
 * the saved object and trusts its stored current and last passed values. AddCompletionResult
 * records each play, advances the current level and queues the record in levelsForSynchronize.
 * ToJson writes the shape LoadFromSave reads, and ToAuthorizeJson writes a compact array of id,
 * point and type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class LevelStatisticsData
{
    public LevelStatisticsData()
    {
        currentLevel = 1;
    }

    public int currentLevel { get; internal set; }
    /// <summary>
    /// The getter ignores the stored value and derives the zone from the unlocked level's
    /// globalMapID through BundleLibrary; the setter discards what it is given.
    /// </summary>
    public int currentZoneID
    {
        get
        {
            int globalMapID = UserData.instance.CurrentUnlockedLevel.globalMapID;
            return BundleLibrary.instance.GetItemByZone(globalMapID).zoneID;
        }
        set { }
    }
    public int lastPassedLevel { get; internal set; }

    /// <summary>
    /// Null until the first AddCompletionResult call creates it.
    /// </summary>
    public List<CompletedLevelStatisticsStruct> levelsForSynchronize { get; private set; }

    public Dictionary<int, CompletedLevelStatisticsStruct> dict = new Dictionary<int, CompletedLevelStatisticsStruct>();

    /// <summary>
    /// Each item is a positional record read by CompletedLevelStatisticsStruct.Load. Records with a
    /// zero score are skipped. Records are kept only if their type is 3 or their level id is at or
    /// below the usual level found for the under-construction trigger. A duplicate level id in
    /// source makes dict.Add throw.
    /// </summary>
    public void Load(JToken source)
    {
        if (source == null) return;

        var underConstructionLevel = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, Controls.instance.underConstructionTriggerLevel);

        foreach (var item in source)
        {
            var completeRecord = new CompletedLevelStatisticsStruct();
            completeRecord.Load(item);

            if (completeRecord.bestScore == 0) continue;

            if (completeRecord.type == 3 || completeRecord.level <= underConstructionLevel.id)
                dict.Add(completeRecord.level, completeRecord);
        }

        LoadLastPassedAndCurrentLevels();
    }

    /// <summary>
    /// Unlike Load, this path keeps the saved current and last passed levels without recomputing
    /// them. It uses the indexer, so a repeated key overwrites the earlier entry. Entries whose
    /// level is missing from LevelLibrary are dropped because LoadFromSave returns false.
    /// </summary>
    public void LoadFromSave(JToken source)
    {
        var level = Convert.ToInt32(source["currentLevel"]);
        currentLevel = level;

        var zoneID = Convert.ToInt32(source["currentZoneID"]);
        currentZoneID = zoneID;

        var lastPassed = Convert.ToInt32(source["lastPassedLevel"]);
        lastPassedLevel = lastPassed;

        var levelDic = source["level"];

        var data = Newtonsoft.Json.Linq.JObject.Parse(levelDic.ToString());

        foreach (var item in data)
        {
            int key = Convert.ToInt32(item.Key);
            var state = new CompletedLevelStatisticsStruct();

            if (state.LoadFromSave(item.Value))
                dict[key] = state;
        }
    }

    /// <summary>
    /// Picks the usual-type level with the highest dotID among the kept entries, then sets the
    /// current level to the usual level at the next dot. For example, with passed dots 3 and 7, the
    /// last passed level is the dot-7 level and the current level is the dot-8 level. If there is
    /// no dot 8, the current level stays at the dot-7 level.
    /// </summary>
    private void LoadLastPassedAndCurrentLevels()
    {
        lastPassedLevel = 0;

        //NOTE: Определяем последний пройденный левел
        foreach (var id in dict.Keys)
        {
            LevelLibItem level = LevelLibrary.instance.GetItem(id);
            if (level == null) continue;
            if (level.isUsualType == false) continue;

            if (lastPassedLevel == 0 || level.dotID > LevelLibrary.instance.GetItem(lastPassedLevel).dotID)
            {
                if (dict[id].bestScore == 0)
                    break;

                lastPassedLevel = id;
            }
        }

        if (lastPassedLevel == 0)
        {
            //NOTE: Если не было ни одного пройденного уровня то это - первый уровень в игре
            currentLevel = 1;
        }
        else
        {
            LevelLibItem lastLevelLib = LevelLibrary.instance.GetItem(lastPassedLevel);
            LevelLibItem nextLevelLib = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, lastLevelLib.dotID + 1);

            currentLevel = nextLevelLib != null ? nextLevelLib.id : 0;

            if (currentLevel == 0)
                currentLevel = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, lastLevelLib.dotID).id;
        }
    }

    /// <summary>
    /// Returns null, not a new record, for a level that has never been completed.
    /// </summary>
    public CompletedLevelStatisticsStruct GetStatistics(int level)
    {
        return dict.ContainsKey(level) ? dict[level] : null;
    }

    /// <summary>
    /// Only usual and bonus levels count toward the total, and ids unknown to LevelLibrary are
    /// skipped.
    /// </summary>
    public int GetTotalStarCount()
    {
        int totalStarCount = 0;

        foreach (var level in dict.Keys)
        {
            LevelLibItem curLevel = LevelLibrary.instance.GetItem(level);

            if (curLevel == null)
                continue;

            if (!curLevel.isUsualType && !curLevel.isBonusType)
                continue;

            CompletedLevelStatisticsStruct levelStatistics = dict[curLevel.id];
            totalStarCount += levelStatistics.bestStarCount;
        }

        return totalStarCount;
    }

    /// <summary>
    /// Reads UserData.instance.levelStatistics rather than this object, and adds stars only for the
    /// zone's levels that have a record.
    /// </summary>
    public int GetZoneStarCount(ZoneLibItem zone)
    {
        int zoneStart = 0;

        foreach (var id in zone.levels)
        {
            CompletedLevelStatisticsStruct levelResults = UserData.instance.levelStatistics.GetStatistics(id);

            if (levelResults != null)
                zoneStart += levelResults.bestStarCount;
        }

        return zoneStart;
    }

    /// <summary>
    /// Keeps the best score through the existing record, or creates one. The current level advances
    /// only when the completed level is the current one; at the last dot, the current level stays
    /// the same. Every call appends the record to the sync list, so one level can be queued more
    /// than once.
    /// </summary>
    public void AddCompletionResult(LevelLibItem level, int score)
    {
        CompletedLevelStatisticsStruct statistics = GetStatistics(level.id);

        if (statistics != null)
        {
            statistics.AddCompletionResult(score);
        }
        else
        {
            statistics = CompletedLevelStatisticsStruct.CreateNew(level.id, score);
            dict.Add(level.id, statistics);
        }

        if (level.id == currentLevel)
        {
            lastPassedLevel = currentLevel;

            LevelLibItem nextLevel = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, level.dotID + 1);

            if (nextLevel != null)
                currentLevel = nextLevel.id;
        }

        if (levelsForSynchronize == null)
            levelsForSynchronize = new List<CompletedLevelStatisticsStruct>();

        levelsForSynchronize.Add(statistics);
    }

    public JToken CurrentLevelJson()
    {
        // A zero current level is written as 1.
        return currentLevel != 0 ? currentLevel : 1;
    }

    public JToken LastPassedLevelJson()
    {
        return lastPassedLevel != 0 ? lastPassedLevel : 0;
    }

    public JToken CurrentZoneId()
    {
        return currentZoneID != 0 ? currentZoneID : 2; //NOTE: 2 - первая карта мира
    }

    /// <summary>
    /// Keys are level ids as strings and values follow CompletedLevelStatisticsStruct.ToJson, the
    /// shape LoadFromSave reads back.
    /// </summary>
    public JObject ToJson()
    {
        var data = new JObject();

        foreach (var item in dict)
        {
            var key = item.Key.ToString();
            var value = item.Value.ToJson();

            data.Add(key, value);
        }

        return data;
    }

    public string ToAuthorizeJson()
    {
        var data = new JArray();

        foreach (var item in dict)
        {
            var node = new JObject
            {
              { "id", item.Key },
              { "point", item.Value.bestScore },
              { "type", item.Value.type }
            };

            data.Add(node);
        }

        string json = data.ToString();
        // Stripping spaces and newlines turns the indented output into one compact line; the
        // values are numbers, so no text inside them is altered.
        string newJson = json.Replace(" ", string.Empty);
        newJson = newJson.Replace("\n", string.Empty);

        return newJson;
    }

    public void ClearLevelsForSync()
    {
        levelsForSynchronize.Clear();
    }
}

/// <summary>
/// Holds one level's result: its id, best score, type and the star count derived from the best
/// score through LevelLibrary.
/// </summary>
public class CompletedLevelStatisticsStruct
{
    public CompletedLevelStatisticsStruct()
    {
    }

    public int level { get; internal set; }
    public int bestScore { get; internal set; }
    public int bestStarCount { get; internal set; }
    public int type { get; private set; }

    /// <summary>
    /// Requires the level to exist in LevelLibrary, since its typeID is read without a null check.
    /// </summary>
    public static CompletedLevelStatisticsStruct CreateNew(int level, int score)
    {
        var state = new CompletedLevelStatisticsStruct { level = level, bestScore = score, type = LevelLibrary.instance.GetItem(level).typeID };
        state.UpdateBestStarCount();

        return state;
    }

    /// <summary>
    /// Reads the record by position as level, score and type. The star count is recomputed from the
    /// library only when the level is non-zero and known.
    /// </summary>
    public void Load(JToken source)
    {
        level = (int)source[0];
        bestScore = (int)source[1];
        type = (int)source[2];

        var database = LevelLibrary.instance.GetItem(level);

        if (database != null)
        {
            bestStarCount = database.GetCompleteStarsCount(bestScore);
        }

        if (level != 0)
            UpdateBestStarCount();
    }

    /// <summary>
    /// Returns false when the level is unknown to LevelLibrary, which tells
    /// LevelStatisticsData.LoadFromSave to drop the entry.
    /// </summary>
    public bool LoadFromSave(JToken source)
    {
        level = Convert.ToInt32(source["level"]);
        bestScore = Convert.ToInt32(source["bestScore"]);
        type = Convert.ToInt32(source["type"]);

        var database = LevelLibrary.instance.GetItem(level);

        if (database != null)
        {
            bestStarCount = database.GetCompleteStarsCount(bestScore);
            return true;
        }

        return false;
    }

    private void UpdateBestStarCount()
    {
        if (LevelLibrary.instance.GetItem(level) == null) return;

        bestStarCount = LevelLibrary.instance.GetItem(level).GetCompleteStarsCount(bestScore);
    }

    /// <summary>
    /// A lower score leaves the best score unchanged, but the stars are still recomputed from the
    /// library.
    /// </summary>
    public void AddCompletionResult(int score)
    {
        if (score > bestScore)
            bestScore = score;

        UpdateBestStarCount();
    }

    public JObject ToJson()
    {
        var data = new JObject
        {
            { "level", level },
            { "bestScore", bestScore },
            { "type", type }
        };

        return data;
    }

}

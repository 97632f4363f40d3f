using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// One level. The library reads it from the same keys TutorialLevelJsonLoader reads, plus title,
/// is_quest, tornado_delay, tornado_period, generate_movable_garbage and the nuts generator.
/// </summary>
[Serializable]
public class LevelLibItem : LibItem
{
	public const string TYPE_USUAL = "usual";

	public const int ID_TIMER_BOMB_GENERATOR = 1;
	public const int ID_CRYSTALL_GENERATOR = 2;
	public const int ID_SPHERE_GENERATOR = 3;
	public const int ID_BUBBLE_GENERATOR = 4;
	public const int ID_NUTS_GENERATOR = 5;
	public const int ID_MOVABLE_GARBAGE_GENERATOR = 6;
	public const int ID_ANTILINE_GARBAGE_GENERATOR = 7;

	/// <summary>
	/// "usual" (a map level), "bonus" or "adv" (an event level).
	/// </summary>
	public string type;
	/// <summary>
	/// The level's number on the map; usual levels count on across the zones.
	/// </summary>
	public int dotID;
	/// <summary>
	/// The zone id.
	/// </summary>
	public int globalMapID;
	public bool isQuest;
	public string title;
	public string additionalDescription;

	/// <summary>
	/// The scores for one, two and three stars.
	/// </summary>
	public List<int> gradingPoints;
	public LevelConditions conditions;
	public LevelRestriction restriction;
	public Needs needs;

	public List<FieldCellStruct> cells;
	public int rowCount;
	public int colCount;
	public int rowOffset;
	public int colOffset;

	public List<int> colors;
	public List<CustomFillColorStruct> customFillColors;
	public bool isFreeGreneration;
	public List<int> boostsByCondition;

	public List<int> specialGeneratorIDs;
	public bool generateTimerBombs;
	public int timerBombMaxInterval;
	public int timerBombTurnsCount;
	public bool generateCrystall;
	public int maxCrystallCount;
	public float crystallProbability;
	public bool generateSphere;
	public int maxSphereCount;
	public float sphereProbability;
	public float nutProbability;
	public bool isGenerateMovableGarbage;

	public int tornadoDelay;
	public int tornadoPeriod;

	public Drops dropsPoints1;
	public Drops dropsPoints2;
	public Drops dropsPoints3;

	public LevelLibItem()
	{
	}

	public LevelLibItem(JToken source) : base(source)
	{
		type = (string)source["type"];
		dotID = (int)source["dot_id"];
		globalMapID = (int)source["zone_id"];
		isQuest = source.Value<bool>("is_quest");
		title = (string)source["title"];
		additionalDescription = (string)source["desc"];
		gradingPoints = new List<int> { (int)source["grading_points1"], (int)source["grading_points2"], (int)source["grading_points3"] };
		restriction = new LevelRestriction(source["restriction_turns"]);
		tornadoDelay = source.Value<int>("tornado_delay");
		tornadoPeriod = source.Value<int>("tornado_period");
		isGenerateMovableGarbage = source.Value<bool>("generate_movable_garbage");

		specialGeneratorIDs = new List<int>();
		if (source["special_generator"] != null)
		{
			foreach (JToken sg in source["special_generator"])
			{
				int generatorId = (int)sg["id"];
				specialGeneratorIDs.Add(generatorId);
				if (generatorId == ID_TIMER_BOMB_GENERATOR)
				{
					generateTimerBombs = true;
					timerBombMaxInterval = (int)sg["interval"];
					timerBombTurnsCount = (int)sg["value"];
				}
				else if (generatorId == ID_CRYSTALL_GENERATOR)
				{
					generateCrystall = true;
					maxCrystallCount = (int)sg["count"];
					crystallProbability = (float)sg["probability"];
				}
				else if (generatorId == ID_SPHERE_GENERATOR)
				{
					generateSphere = true;
					maxSphereCount = (int)sg["count"];
					sphereProbability = (float)sg["probability"];
				}
				else if (generatorId == ID_NUTS_GENERATOR)
				{
					nutProbability = (float)sg["probability"];
				}
			}
		}

		// "field" is JSON text inside the JSON: the cells, moved so the grid starts at row 0,
		// column 0.
		cells = new List<FieldCellStruct>();
		int minRow = int.MaxValue, maxRow = 0, minCol = int.MaxValue, maxCol = 0;
		foreach (JToken cell in JToken.Parse((string)source["field"]))
		{
			FieldCellStruct cellStruct = new FieldCellStruct(cell);
			cells.Add(cellStruct);
			minRow = Mathf.Min(minRow, cellStruct.row);
			maxRow = Mathf.Max(maxRow, cellStruct.row);
			minCol = Mathf.Min(minCol, cellStruct.col);
			maxCol = Mathf.Max(maxCol, cellStruct.col);
		}
		rowCount = maxRow - minRow + 1;
		colCount = maxCol - minCol + 1;
		rowOffset = minRow;
		colOffset = minCol;
		foreach (FieldCellStruct cell in cells)
			cell.TranslatePos(minRow, minCol);

		colors = new List<int>();
		foreach (JToken color in source["color_list"])
			colors.Add((int)color["id"]);

		// A custom fill places the listed gems and turns free generation off.
		customFillColors = new List<CustomFillColorStruct>();
		isFreeGreneration = source["custom_fill"] == null;
		if (!isFreeGreneration)
		{
			foreach (JToken cfc in JToken.Parse((string)source["custom_fill"]))
			{
				CustomFillColorStruct cfStruct = new CustomFillColorStruct(cfc);
				cfStruct.TranslatePos(rowOffset, colOffset);
				customFillColors.Add(cfStruct);
			}
		}

		conditions = new LevelConditions((JObject)source);
		needs = new Needs(source["needs"]);

		boostsByCondition = new List<int>();
		if (source["condition_boost"] != null)
		{
			foreach (JToken bbc in source["condition_boost"])
				boostsByCondition.Add((int)bbc["id"]);
		}

		dropsPoints1 = new Drops(source["drops_points1"]);
		dropsPoints2 = new Drops(source["drops_points2"]);
		dropsPoints3 = new Drops(source["drops_points3"]);
	}

	public bool isUsualType { get { return type == TYPE_USUAL; } }
	public bool isBonusType { get { return type == "bonus"; } }
	public bool isAdvType { get { return type == "adv"; } }

	/// <summary>
	/// The record type sent with the level's statistics: 1 usual, 2 bonus, 3 event level.
	/// </summary>
	public int typeID { get { return isUsualType ? 1 : isBonusType ? 2 : 3; } }

	/// <summary>
	/// The number of star thresholds the score reaches, 0 to 3.
	/// </summary>
	public int GetCompleteStarsCount(int score)
	{
		return gradingPoints.FindAll(points => score >= points).Count;
	}

	/// <summary>
	/// The level's goal of this type (BaseLevelCondition.LevelConditionType); null when it has none.
	/// </summary>
	public BaseLevelCondition FindCondition(int type)
	{
		return conditions.allConditions.Find(c => c.type == type);
	}

	public bool HasGeneratorID(int id)
	{
		return specialGeneratorIDs.Contains(id);
	}
}

/// <summary>
/// The levels, from the library's "levels" section.
/// </summary>
public class LevelLibrary : LibraryBase<LevelLibItem>
{
	public static LevelLibrary instance;

	public LevelLibrary(JToken source) : base(source, i => new LevelLibItem(i))
	{
	}

	/// <summary>
	/// The level of this type with this dot id; null when there is none.
	/// </summary>
	public LevelLibItem FindLevel(string type, int dotID)
	{
		return items.Find(l => l.type == type && l.dotID == dotID);
	}

	/// <summary>
	/// The level after this one: the same type, the next dot id. Null after the last level.
	/// </summary>
	public LevelLibItem GetNextAvailableLevel(LevelLibItem level)
	{
		return FindLevel(level.type, level.dotID + 1);
	}
}

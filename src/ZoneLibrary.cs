using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// A map zone (a tale). Its levels are the library levels whose zone_id is this zone, in dot
/// order, so the level library must load first.
/// </summary>
[Serializable]
public class ZoneLibItem : LibItem
{
	/// <summary>
	/// "common" for a tale of the map; other zones hold event levels.
	/// </summary>
	public string type;
	/// <summary>
	/// Locale key.
	/// </summary>
	public string title;
	public List<int> levels;
	public List<int> chests = new List<int>();
	public int chest_type;
	/// <summary>
	/// The virality id of the wall post told when the tale is opened.
	/// </summary>
	public int openedVirality;
	public string googleAchievement;
	public List<ZoneTrigger> triggers = new List<ZoneTrigger>();

	public ZoneLibItem(JToken source) : base(source)
	{
		type = (string)source["type"];
		title = (string)source["title"];
		chest_type = source.Value<int>("chest_type");
		openedVirality = source.Value<int>("opened_virality");
		googleAchievement = (string)source["google_achievement"];

		levels = LevelLibrary.instance.items.Where(l => l.globalMapID == id).OrderBy(l => l.dotID).Select(l => l.id).ToList();

		if (source["chests"] != null)
		{
			foreach (JToken chest in source["chests"])
				chests.Add((int)chest["id"]);
		}

		if (source["triggers"] != null)
		{
			foreach (JToken trigger in source["triggers"])
				triggers.Add(new ZoneTrigger(trigger));
		}
	}
}

/// <summary>
/// Map characters shown or hidden in a zone, at once (empty eventId) or once the player is past
/// the level whose id is eventId.
/// </summary>
[Serializable]
public class ZoneTrigger
{
	public string eventId;
	public List<ZoneTriggerParameter> parameters = new List<ZoneTriggerParameter>();

	public ZoneTrigger(JToken source)
	{
		eventId = (string)source["event_id"];

		foreach (JToken parameter in source["parameters"])
			parameters.Add(new ZoneTriggerParameter(parameter));
	}
}

[Serializable]
public class ZoneTriggerParameter
{
	public string charName;
	public bool isShow;

	public ZoneTriggerParameter(JToken source)
	{
		charName = (string)source["char_name"];
		isShow = (bool)source["is_show"];
	}
}

/// <summary>
/// The zones, from the library's "zones" section, in map order.
/// </summary>
public class ZoneLibrary : LibraryBase<ZoneLibItem>
{
	public static ZoneLibrary instance;

	public ZoneLibrary(JToken source) : base(source, i => new ZoneLibItem(i))
	{
	}

	/// <summary>
	/// The zone that holds the level; null when none does.
	/// </summary>
	public ZoneLibItem GetItemByLevel(int levelId)
	{
		return items.Find(z => z.levels.Contains(levelId));
	}

	/// <summary>
	/// The usual level of the zone with the highest dot id; null when the zone has none.
	/// </summary>
	public LevelLibItem FindMaxLevelOfZone(int zoneId)
	{
		return GetUsualLevels(zoneId).LastOrDefault();
	}

	public int FindMinUsualLevelDotIdOfZone(int zoneId)
	{
		return GetUsualLevels(zoneId).First().dotID;
	}

	public int FindMaxLevelDotIdOfZone(int zoneId)
	{
		return FindMaxLevelOfZone(zoneId).dotID;
	}

	private IEnumerable<LevelLibItem> GetUsualLevels(int zoneId)
	{
		return LevelLibrary.instance.items.Where(l => l.globalMapID == zoneId && l.isUsualType).OrderBy(l => l.dotID);
	}
}

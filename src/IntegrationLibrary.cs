using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// A timed event: the levels of its zone, the stars over them that win its drops, and its end
/// (UTC seconds since 1970).
/// </summary>
[Serializable]
public class IntegrationLibItem : LibItem
{
	public string integrationId;
	/// <summary>
	/// Locale key.
	/// </summary>
	public string title;
	public int zoneId;
	public int stars;
	public double dateFinish;
	public Drops drops;

	public IntegrationLibItem(JToken source) : base(source)
	{
		integrationId = (string)source["integration_id"];
		title = (string)source["title"];
		zoneId = (int)source["zone_id"];
		stars = (int)source["stars"];
		dateFinish = (double)source["date_finish"];
		drops = new Drops(source["drops"]);
	}
}

/// <summary>
/// The events, from the library's "integrations" section.
/// </summary>
public class IntegrationLibrary : LibraryBase<IntegrationLibItem>
{
	public static IntegrationLibrary instance;

	public IntegrationLibrary(JToken source) : base(source, i => new IntegrationLibItem(i))
	{
	}

	public IntegrationLibItem GetIntegrationByTextId(string integrationId)
	{
		return items.Find(i => i.integrationId == integrationId);
	}

	/// <summary>
	/// The event whose zone holds the level; null for a level of no event.
	/// </summary>
	public IntegrationLibItem GetIntegrationByLevel(int levelId)
	{
		return items.Find(i => GetZoneLevels(i.zoneId).Contains(levelId));
	}

	/// <summary>
	/// The events that have not ended yet.
	/// </summary>
	public List<IntegrationLibItem> GetCurrentLiveIntegrations()
	{
		double now = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		return items.FindAll(i => i.dateFinish > now);
	}

	/// <summary>
	/// The ids of the zone's levels in dot order.
	/// </summary>
	public List<int> GetZoneLevels(int zoneId)
	{
		return LevelLibrary.instance.items.Where(l => l.globalMapID == zoneId).OrderBy(l => l.dotID).Select(l => l.id).ToList();
	}
}

using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A star chest of a zone map: it stands at the map point named pointId and opens for the stars
/// its needs ask in its zone (star_zone), paying its drops.
/// </summary>
[Serializable]
public class ChestLibItem : LibItem
{
	public string pointId;
	public Needs needs;
	public Drops drops;

	public ChestLibItem(JToken source) : base(source)
	{
		pointId = (string)source["point_id"];
		needs = new Needs(source["needs"]);
		drops = new Drops(source["drops"]);
	}
}

/// <summary>
/// The chests, from the library's "chests" section.
/// </summary>
public class ChestLibrary : LibraryBase<ChestLibItem>
{
	public static ChestLibrary instance;

	public ChestLibrary(JToken source) : base(source, i => new ChestLibItem(i))
	{
	}
}

using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A daily bonus pack, by the drop id the daily bonus server names for a day. Its drops hold at
/// least one boost, the one the window shows.
/// </summary>
[Serializable]
public class DailyBonusLibItem : LibItem
{
	public Drops drops;

	public DailyBonusLibItem(JToken source) : base(source)
	{
		drops = new Drops(source["drops"]);
	}
}

/// <summary>
/// The daily bonus packs, from the library's "daily_bonus" section.
/// </summary>
public class DailyBonusLibrary : LibraryBase<DailyBonusLibItem>
{
	public static DailyBonusLibrary instance;

	public DailyBonusLibrary(JToken source) : base(source, i => new DailyBonusLibItem(i))
	{
	}
}

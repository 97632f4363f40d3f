using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A reward for reaching a goal; goal 1 is the referral bonus.
/// </summary>
[Serializable]
public class GoalLibItem : LibItem
{
	public Drops drops;

	public GoalLibItem(JToken source) : base(source)
	{
		drops = new Drops(source["drops"]);
	}
}

/// <summary>
/// The goals, from the library's "goals" section.
/// </summary>
public class GoalLibrary : LibraryBase<GoalLibItem>
{
	public static GoalLibrary instance;

	public GoalLibrary(JToken source) : base(source, i => new GoalLibItem(i))
	{
	}
}

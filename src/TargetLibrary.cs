using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A group of players a special offer is made to: payers or non-payers who have reached the
/// level with dot id minLevel.
/// </summary>
[Serializable]
public class TargetLibItem : LibItem
{
	public bool payer;
	public int minLevel;

	public TargetLibItem(JToken source) : base(source)
	{
		payer = (bool)source["payer"];
		minLevel = (int)source["min_level"];
	}
}

/// <summary>
/// The special offer targets, from the library's "targets" section; the offer of a target is the
/// bank product with its targetId.
/// </summary>
public class TargetLibrary : LibraryBase<TargetLibItem>
{
	public static TargetLibrary instance;

	public TargetLibrary(JToken source) : base(source, i => new TargetLibItem(i))
	{
	}

	/// <summary>
	/// The first target the player belongs to that has an offer; 0 when there is none.
	/// </summary>
	public int FindTargetId()
	{
		UserData user = UserData.instance;
		TargetLibItem target = items.Find(t => t.payer == (user.paidSum > 0)
			&& user.CurrentUnlockedLevel.dotID >= t.minLevel
			&& BankLibrary.instance.items.Exists(b => b.targetId == t.id));

		return target != null ? target.id : 0;
	}

	public bool IsAnySaleAvailable()
	{
		return FindTargetId() != 0;
	}
}

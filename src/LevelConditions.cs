using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// A level's goals, from the level's "conditions" list; each entry becomes the goal class of its
/// type. A level without the key has no goals but the score.
/// </summary>
[Serializable]
public class LevelConditions
{
	/// <summary>
	/// Every parsed goal, in source order. The guide, color, goods and bads lists hold subsets of
	/// these same objects, not copies.
	/// </summary>
	public List<BaseLevelCondition> allConditions = new List<BaseLevelCondition>();
	public List<GuideLevelCondition> guide = new List<GuideLevelCondition>();
	public List<ColorLevelCondition> color = new List<ColorLevelCondition>();
	/// <summary>
	/// Good mechanics (type 8) and bad mechanics (type 9) goals.
	/// </summary>
	public List<BaseLevelCondition> goods = new List<BaseLevelCondition>();
	public List<BaseLevelCondition> bads = new List<BaseLevelCondition>();

	public LevelConditions(JObject level)
	{
		// Without the key every list stays empty rather than null, so callers can count them
		// without null checks.
		if (level["conditions"] == null) return;

		foreach (JToken source in level["conditions"])
		{
			// Create throws on an unknown type, so one bad entry aborts the whole constructor and
			// no partly filled object is returned.
			BaseLevelCondition condition = Create(source);
			allConditions.Add(condition);

			if (condition is GuideLevelCondition)
				guide.Add((GuideLevelCondition)condition);
			if (condition is ColorLevelCondition)
				color.Add((ColorLevelCondition)condition);
			// goods takes the BAD_MECHANICS entries, which Create builds as
			// GoodMechanicsLevelCondition. bads, below, takes the DARK_MATTER ones, which Create
			// builds as BadMechanicsLevelCondition. Keep these checks matched with Create when
			// changing a type.
			if (condition.type == BaseLevelCondition.LevelConditionType.BAD_MECHANICS)
				goods.Add(condition);
			if (condition.type == BaseLevelCondition.LevelConditionType.DARK_MATTER)
				bads.Add(condition);
		}
	}

	private static BaseLevelCondition Create(JToken source)
	{
		// Case labels must be compile-time constants, so the LevelConditionType members are int
		// constants. The ConditionTypes enum is not consulted here.
		switch ((int)source["type"])
		{
		case BaseLevelCondition.LevelConditionType.GUIDE: return new GuideLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.SHELL: return new ShellLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.COLOR: return new ColorLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.COLOR_BIRD: return new ColorBirdLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.BIRD: return new BirdLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.BOMB: return new TimerBombLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.BAD_MECHANICS: return new GoodMechanicsLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.DARK_MATTER: return new BadMechanicsLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.MOUSE: return new MouseMechanicsLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.IVY: return new IvyMechanicsLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.NUT: return new NutLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.WREATH: return new BubbleLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.RAVEL: return new RavelLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.PEARLS: return new PearlLevelCondition(source);
		case BaseLevelCondition.LevelConditionType.HPOLOSAT: return new HPolosatCondition(source);
		case BaseLevelCondition.LevelConditionType.VPOLOSAT: return new VPolosatCondition(source);
		case BaseLevelCondition.LevelConditionType.BOMB_BONUS: return new BombCondition(source);
		case BaseLevelCondition.LevelConditionType.COLOR_BOMB: return new ColorBombCondition(source);
		}
		// Reached only when no case matched. The message carries the raw type token, for example
		// "Unknown level condition type 42".
		throw new ArgumentException("Unknown level condition type " + source["type"]);
	}
}

/// <summary>
/// The goal types as LevelData numbers them.
/// </summary>
public enum ConditionTypes
{
	/// <summary>
	/// There are no members for 4 or for 8 to 11. Casting those numbers gives an unnamed enum
	/// value, which ToString prints as the bare number.
	/// </summary>
	GUIDE = 1,
	SHELL = 2,
	COLOR = 3,
	COLOR_BIRD = 5,
	BIRD = 6,
	TIME_BOMB = 7,
	NUT = 12,
	BUBBLE = 13,
	RAVEL_WALL = 14,
	PEARL = 15,
	H_POLOSAT = 16,
	V_POLOSAT = 17,
	BOMB = 18,
	COLOR_BOMB = 19,
}

/// <summary>
/// Runes to lead to the rune receivers: counts by rune gem id.
/// </summary>
[Serializable]
public class GuideLevelCondition : BaseLevelCondition
{
	public GuideLevelCondition(JToken source) : base(source) { }

	public override string localeName { get { return "guide"; } }

	/// <summary>
	/// A level with one guide goal shows its rune's icon; the last of runes 10, 6, 11 it counts wins.
	/// </summary>
	public override string GetSpriteName(LevelLibItem level)
	{
		// The default icon. It is kept when the level has more or fewer than one guide goal, or
		// when this goal counts none of runes 10, 6 and 11.
		string spriteName = "ico_condition_28";
		if (level.conditions.guide.Count == 1)
		{
			// The checks run in this order and later ones overwrite earlier ones. Counts for 10
			// and 11 give ico_condition_26; 10 alone gives ico_condition_27.
			if (counts.GetDict().ContainsKey(10)) spriteName = "ico_condition_27";
			if (counts.GetDict().ContainsKey(6)) spriteName = "ico_condition_28";
			if (counts.GetDict().ContainsKey(11)) spriteName = "ico_condition_26";
		}
		return spriteName;
	}
}

/// <summary>
/// Gems to clear: counts by colour id.
/// </summary>
[Serializable]
public class ColorLevelCondition : BaseLevelCondition
{
	public ColorLevelCondition(JToken source) : base(source) { }

	public override string localeName { get { return "color"; } }

	/// <summary>
	/// A level with one colour goal shows the icon of its lowest colour 1 to 6.
	/// </summary>
	public override string GetSpriteName(LevelLibItem level)
	{
		// Only a level with exactly one colour goal gets a colour-specific icon; otherwise colour
		// 1's icon is shown.
		if (level.conditions.color.Count == 1)
		{
			for (int colorId = 1; colorId <= 6; colorId++)
			{
				// The icon number is 15 plus the colour: colour 1 gives ico_condition_16 and 6
				// gives 21. With colours 3 and 5 the loop stops at 3 and gives 18.
				if (counts.GetDict().ContainsKey(colorId))
					return "ico_condition_" + (15 + colorId);
			}
		}
		// Also reached when none of colours 1 to 6 is counted, so the result matches colour 1's
		// icon.
		return "ico_condition_16";
	}
}

/// <summary>
/// Birds to bring down: counts by colour id.
/// </summary>
[Serializable]
public class ColorBirdLevelCondition : BaseLevelCondition
{
	public ColorBirdLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "colorBird"; } }
}

[Serializable]
public class BirdLevelCondition : BaseLevelCondition
{
	public BirdLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "bird"; } }
}

[Serializable]
public class ShellLevelCondition : BaseLevelCondition
{
	public ShellLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "shell"; } }
}

[Serializable]
public class PearlLevelCondition : BaseLevelCondition
{
	public PearlLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "pearl"; } }
}

[Serializable]
public class RavelLevelCondition : BaseLevelCondition
{
	public RavelLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "ravel"; } }
}

[Serializable]
public class BubbleLevelCondition : BaseLevelCondition
{
	public BubbleLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "bubble"; } }
}

[Serializable]
public class ColorBombCondition : BaseLevelCondition
{
	public ColorBombCondition(JToken source) : base(source) { }
	public override string localeName { get { return "colorBomb"; } }
}

[Serializable]
public class HPolosatCondition : BaseLevelCondition
{
	public HPolosatCondition(JToken source) : base(source) { }
	public override string localeName { get { return "hPolosat"; } }
}

[Serializable]
public class VPolosatCondition : BaseLevelCondition
{
	public VPolosatCondition(JToken source) : base(source) { }
	public override string localeName { get { return "vPolosat"; } }
}

[Serializable]
public class BombCondition : BaseLevelCondition
{
	public BombCondition(JToken source) : base(source) { }
	public override string localeName { get { return "bomb"; } }
}

[Serializable]
public class IvyMechanicsLevelCondition : BaseLevelCondition
{
	public IvyMechanicsLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "ivy"; } }
}

[Serializable]
public class GoodMechanicsLevelCondition : BaseLevelCondition
{
	public GoodMechanicsLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "goodMechanics"; } }
}

[Serializable]
public class BadMechanicsLevelCondition : BaseLevelCondition
{
	public BadMechanicsLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "badMechanics"; } }
}

[Serializable]
public class MouseMechanicsLevelCondition : BaseLevelCondition
{
	public MouseMechanicsLevelCondition(JToken source) : base(source) { }
	public override string localeName { get { return "mouse"; } }
}

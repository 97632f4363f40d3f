using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// One goal of a level, read from an entry of the level's "conditions" list:
/// {"type": 3, "value": 0, "counts": [{"id": 1, "count": 10}]}. Goals on kinds of gems (guide:
/// rune gem id, color and color bird: colour id) keep a count per id; the others keep one value.
/// </summary>
[Serializable]
public abstract class BaseLevelCondition
{
	/// <summary>
	/// The goal types, as ConditionItemFactory and LevelConditionItemController number them.
	/// </summary>
	public static class LevelConditionType
	{
		public const int GUIDE = 1;
		public const int SHELL = 2;
		public const int COLOR = 3;
		public const int COLOR_BIRD = 5;
		public const int BIRD = 6;
		/// <summary>
		/// Timer bombs.
		/// </summary>
		public const int BOMB = 7;
		/// <summary>
		/// Good mechanics (spheres) to collect.
		/// </summary>
		public const int BAD_MECHANICS = 8;
		/// <summary>
		/// Bad mechanics (crystals) to destroy.
		/// </summary>
		public const int DARK_MATTER = 9;
		public const int MOUSE = 10;
		public const int IVY = 11;
		public const int NUT = 12;
		/// <summary>
		/// Bubbles to burst.
		/// </summary>
		public const int WREATH = 13;
		public const int RAVEL = 14;
		public const int PEARLS = 15;
		public const int HPOLOSAT = 16;
		public const int VPOLOSAT = 17;
		/// <summary>
		/// Bomb gems to set off.
		/// </summary>
		public const int BOMB_BONUS = 18;
		public const int COLOR_BOMB = 19;
	}

	private static readonly Dictionary<int, string> spriteNames = new Dictionary<int, string>
	{
		{ LevelConditionType.GUIDE, "ico_condition_28" },
		{ LevelConditionType.SHELL, "ico_condition_29" },
		{ LevelConditionType.COLOR, "ico_condition_16" },
		{ LevelConditionType.COLOR_BIRD, "ico_condition_02" },
		{ LevelConditionType.BIRD, "ico_condition_02" },
		{ LevelConditionType.BOMB, "ico_condition_42" },
		{ LevelConditionType.BAD_MECHANICS, "ico_condition_49" },
		{ LevelConditionType.DARK_MATTER, "ico_condition_57" },
		{ LevelConditionType.MOUSE, "mouse (1)" },
		{ LevelConditionType.IVY, "telce" },
		{ LevelConditionType.NUT, "ico_nut" },
		{ LevelConditionType.WREATH, "ico_conditions_wreath_60x60" },
		{ LevelConditionType.RAVEL, "ico_conditions_ravel_60x60" },
		{ LevelConditionType.PEARLS, "ico_condition_pearl" },
		{ LevelConditionType.HPOLOSAT, "ico_conditions_hpolosat_60x60" },
		{ LevelConditionType.VPOLOSAT, "ico_conditions_vpolosat_60x60" },
		{ LevelConditionType.BOMB_BONUS, "ico_conditions_bomb_60x60" },
		{ LevelConditionType.COLOR_BOMB, "ico_conditions_colorbomb_60x60" },
	};

	public int type;
	public int value;
	public IntIntDict counts = new IntIntDict();

	public BaseLevelCondition(JToken source)
	{
		type = (int)source["type"];
		value = source.Value<int>("value");

		if (source["counts"] != null)
		{
			foreach (JToken count in source["counts"])
				counts.Set((int)count["id"], (int)count["count"]);
		}
	}

	/// <summary>
	/// Locale key of the goal's name.
	/// </summary>
	public abstract string localeName { get; }

	/// <summary>
	/// The sum of the counts, or the value for a goal without counts.
	/// </summary>
	public int GetTotalCount()
	{
		int total = 0;
		foreach (int count in counts.Values)
			total += count;

		return counts.Keys.Count > 0 ? total : value;
	}

	/// <summary>
	/// The goal's icon, the one the goal list shows.
	/// </summary>
	public virtual string GetSpriteName(LevelLibItem level)
	{
		string spriteName;
		spriteNames.TryGetValue(type, out spriteName);
		return spriteName;
	}
}

[Serializable]
public class IntIntDict : SerializeDictionary<int, int, IntIntPair>
{
	public void Set(int key, int value)
	{
		Set(new IntIntPair(key, value));
	}
}

[Serializable]
public class IntIntPair : SerializeKeyAndValue<int, int>
{
	public IntIntPair(int key, int value) : base(key, value) { }
}

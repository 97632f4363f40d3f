using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A boost ("spell") or a pack the game sells: "action" boosts are used on the board, others add
/// turns or time after a lost level, queue coins at the start, or hold lives. Its effect names
/// what it does on use.
/// </summary>
[Serializable]
public class BoostLibItem : LibItem
{
	public string type;
	/// <summary>
	/// Locale keys.
	/// </summary>
	public string title;
	public string description;
	public string effect;
	public Price price;
	/// <summary>
	/// After a lost level each purchase on the same level costs priceProgress more, never below
	/// minPrice; each adds effectCounter turns or seconds.
	/// </summary>
	public int minPrice;
	public int priceProgress;
	public int effectCounter;
	public Drops drops;
	/// <summary>
	/// Shown on the board only on levels that list it in condition_boost.
	/// </summary>
	public bool isCondition;
	/// <summary>
	/// Not bought on the board: when out, the market opens instead.
	/// </summary>
	public bool isLevelBuyForbiden;

	public BoostLibItem(JToken source) : base(source)
	{
		type = (string)source["type"];
		title = (string)source["title"];
		description = (string)source["description"];
		effect = (string)source["effect"];
		price = new Price(source["price"]);
		minPrice = source.Value<int>("min_price");
		priceProgress = source.Value<int>("price_progress");
		effectCounter = source.Value<int>("effect_counter");
		drops = new Drops(source["drops"]);
		isCondition = source.Value<bool>("condition");
		isLevelBuyForbiden = source.Value<bool>("level_buy_forbidden");
	}

	public bool isGhostFire { get { return effect == "ghost_fire"; } }
	public bool isMovingGems { get { return effect == "moving_gems"; } }
	public bool isLineTransformer { get { return effect == "line_transformer"; } }
	public bool isMagicCross { get { return effect == "magic_cross"; } }
	public bool isColorBomb { get { return effect == "color_bomb"; } }
	public bool isMysticalVortex { get { return effect == "mystical_vortex"; } }
	public bool isFireDrops { get { return effect == "fire_drops"; } }
	public bool isNutCracker { get { return effect == "nut_cracker"; } }
	public bool isAddTurnBoost { get { return effect == "add_turn"; } }
	public bool isAdditionalTurnsAfterLose { get { return effect == "additional_turns_after_lose"; } }
	public bool isAddTurnAfterLoseBomb { get { return effect == "add_turn_after_lose_bomb"; } }
	public bool isTimerSkip { get { return effect == "timer_skip"; } }

	public string getSpriteName()
	{
		return "item_market_" + id;
	}

	/// <summary>
	/// The spellbook lists the boosts used on the board.
	/// </summary>
	public bool IsFromSpellbook()
	{
		return type == "action";
	}
}

/// <summary>
/// The boosts, from the library's "boosts" section.
/// </summary>
public class BoostLibrary : LibraryBase<BoostLibItem>
{
	public static BoostLibrary instance;

	public static int ID_GHOST_FIRE = 1;
	public static int ID_MAGIC_WAND = 7;
	public static int ID_MOVING_GEMS = 8;
	public static int ID_MAGIC_CROSS = 9;
	public static int ID_COLOR_BOMB = 10;
	public static int ID_FIRE_DROPS = 11;
	public static int ID_MYSTICAL_VORTEX = 12;
	public static int ID_NUT_CRACKER = 13;
	public static int ID_MAGIC_WAVE = 14;
	public static int ID_ADDITIONAL_TURN_AFTER_LOSE_BOMB = 15;

	public BoostLibrary(JToken source) : base(source, i => new BoostLibItem(i))
	{
	}

	/// <summary>
	/// The pack that gives exactly livesCount lives; null when there is none.
	/// </summary>
	public BoostLibItem GetLivePurchase(int livesCount)
	{
		return items.Find(i => i.drops.GetLivesItem() != null && i.drops.GetLivesItem().count == livesCount);
	}
}

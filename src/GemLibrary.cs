using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

[Serializable]
public class GemLibItem : LibItem
{
	/// <summary>
	/// A coloured gem takes one of the level's colours.
	/// </summary>
	public bool isColored;
	/// <summary>
	/// A rune, led to a rune receiver for the guide goal.
	/// </summary>
	public bool isGuidable;
	public int points;

	public GemLibItem(JToken source) : base(source)
	{
		isColored = (bool)source["colored"];
		isGuidable = (bool)source["guidable"];
		points = (int)source["points"];
	}
}

/// <summary>
/// The gem kinds, from the library's "gems" section. Each special kind has a fixed id; the runes are
/// the guidable gems.
/// </summary>
public class GemLibrary : LibraryBase<GemLibItem>
{
	public static GemLibrary instance;

	public static int ID_SIMPLE = 1;
	private const int ID_LINE = 2;
	private const int ID_BOMB = 3;
	private const int ID_COLOR_BOMB = 4;
	private const int ID_BIRD = 5;
	private const int ID_CLEW = 7;
	public static int ID_COIN = 8;
	public static int ID_TIMER_BOMB = 9;
	private const int ID_SECONDARY_BOMB = 12;
	private const int ID_BUBBLE = 13;
	private const int ID_MOVABLE_GARBAGE = 14;
	private const int ID_ANTILINE_GARBAGE = 15;
	private const int ID_MOUSE = 16;
	private const int ID_NUT_STATE_1 = 21;
	private const int ID_NUT_STATE_2 = 22;

	public GemLibItem simpleItem;
	public GemLibItem lineItem;
	public GemLibItem bombItem;
	/// <summary>
	/// A bomb that has gone off once and goes off again.
	/// </summary>
	public GemLibItem secondaryBombItem;
	public GemLibItem colorBombItem;
	public GemLibItem birdItem;
	public GemLibItem bubbleItem;
	public GemLibItem clewItem;
	public GemLibItem coinItem;
	public GemLibItem timerBombItem;
	public GemLibItem nutItemState1;
	public GemLibItem nutItemState2;
	public GemLibItem movableGarbage;
	public GemLibItem antilineGarbage;
	private GemLibItem mouseItem;

	public List<int> guidableGemList = new List<int>();

	public GemLibrary(JToken source) : base(source, i => new GemLibItem(i))
	{
		simpleItem = GetItem(ID_SIMPLE);
		lineItem = GetItem(ID_LINE);
		bombItem = GetItem(ID_BOMB);
		secondaryBombItem = GetItem(ID_SECONDARY_BOMB);
		colorBombItem = GetItem(ID_COLOR_BOMB);
		birdItem = GetItem(ID_BIRD);
		bubbleItem = GetItem(ID_BUBBLE);
		clewItem = GetItem(ID_CLEW);
		coinItem = GetItem(ID_COIN);
		timerBombItem = GetItem(ID_TIMER_BOMB);
		nutItemState1 = GetItem(ID_NUT_STATE_1);
		nutItemState2 = GetItem(ID_NUT_STATE_2);
		movableGarbage = GetItem(ID_MOVABLE_GARBAGE);
		antilineGarbage = GetItem(ID_ANTILINE_GARBAGE);
		mouseItem = GetItem(ID_MOUSE);

		foreach (GemLibItem item in items)
		{
			if (item.isGuidable)
				guidableGemList.Add(item.id);
		}
	}

	public bool IsSimpleItem(GemLibItem item) { return item == simpleItem; }
	public bool IsLineItem(GemLibItem item) { return item == lineItem; }
	public bool IsBombItem(GemLibItem item) { return item == bombItem; }
	public bool IsSecondaryBombItem(GemLibItem item) { return item == secondaryBombItem; }
	public bool IsColorBombItem(GemLibItem item) { return item == colorBombItem; }
	public bool IsBirdItem(GemLibItem item) { return item == birdItem; }
	public bool IsBubbleItem(GemLibItem item) { return item == bubbleItem; }
	public bool IsClewItem(GemLibItem item) { return item == clewItem; }
	public bool IsCoinItem(GemLibItem item) { return item == coinItem; }
	public bool IsTimerBombItem(GemLibItem item) { return item == timerBombItem; }
	public bool IsMouseItem(GemLibItem item) { return item == mouseItem; }
	public bool IsMovableGarbageItem(GemLibItem item) { return item == movableGarbage; }
	public bool IsAntilineGarbageItem(GemLibItem item) { return item == antilineGarbage; }
	public bool IsNutItemState1(GemLibItem item) { return item == nutItemState1; }
	public bool IsNutItemState2(GemLibItem item) { return item == nutItemState2; }
	public bool IsNutItemState(GemLibItem item) { return IsNutItemState1(item) || IsNutItemState2(item); }

	/// <summary>
	/// Whether swapping these two gems sets off a combo rather than a match, as PlayPanel's
	/// TryProcessComboSwap handles them: a colour bomb with any gem that has a colour or is special,
	/// two of line and bomb, and a coin with any gem.
	/// </summary>
	public bool TestItemsCanMakeComboSwap(GemLibItem item1, GemLibItem item2)
	{
		if (IsCoinItem(item1) || IsCoinItem(item2))
			return true;

		if (IsColorBombItem(item1) || IsColorBombItem(item2))
		{
			GemLibItem other = IsColorBombItem(item1) ? item2 : item1;
			return IsSimpleItem(other) || IsBirdItem(other) || IsNutItemState(other) || IsTimerBombItem(other)
				|| IsBubbleItem(other) || IsLineItem(other) || IsBombItem(other) || IsColorBombItem(other);
		}

		return (IsLineItem(item1) || IsBombItem(item1)) && (IsLineItem(item2) || IsBombItem(item2));
	}

	/// <summary>
	/// The gems that make a combo swapped with one of their own kind, and so with some neighbour:
	/// line, bomb, colour bomb and coin.
	/// </summary>
	public bool TestItemCanMakeComboSwapWithSame(GemLibItem item)
	{
		return TestItemsCanMakeComboSwap(item, item);
	}
}

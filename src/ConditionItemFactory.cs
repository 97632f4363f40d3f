/*
 * Turns one level condition into the list of counter items the conditions panel shows, choosing
 * the item kind by the condition's numeric type. Most types give a single item. Types 1, 3 and 5
 * cast the condition to its subclass and give one item per key of its counts map, looking each key
 * up in the gem or color library.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionItemFactory
{
	/// <summary>
	/// A type with no case, such as 4 or anything above 19, falls through and returns null rather
	/// than an empty list. Types 13 to 19 pass only condition.value, which those items keep as
	/// their total, while the other types receive the whole condition.
	/// </summary>
	public static List<BaseConditionItem> CreateItems(BaseLevelCondition condition)
	{
		int type = condition.type;
		switch (type) {
		case 1:
			// The `as` cast yields null unless the object really is a GuideLevelCondition, so type
			// 1 must always come with that subclass.
			return CreateGuideItems(condition as GuideLevelCondition);
		case 2:
			return new List<BaseConditionItem> {new ShellConditionItem(condition)};
		case 3:
			return CreateColorItems(condition as ColorLevelCondition);
		case 5:
			return CreateColorBirdItems(condition as ColorBirdLevelCondition);
		case 6:
			return new List<BaseConditionItem> {new BirdConditionItem (condition)};
		case 7:
			return new List<BaseConditionItem> { new TimerBombConditionItem(condition) };
		case 8:
			return new List<BaseConditionItem> {new GoodMechanicsConditionItem(condition)};
		case 9:
			return new List<BaseConditionItem> {new BadMechanicsConditionItem(condition)};
		case 10:
			return new List<BaseConditionItem> {new MouseMechanicsConditionItem(condition)};
		case 11:
			return new List<BaseConditionItem> {new IvyMechanicsConditionItem(condition)};
		case 12:
			return new List<BaseConditionItem> {new NutMechanicsConditionItem(condition)};
		case 13:
			return new List<BaseConditionItem> { new BubbleConditionItem(condition.value) };
		case 14:
			return new List<BaseConditionItem> { new RavelConditionItem(condition.value) };
		case 16:
			return new List<BaseConditionItem> { new HPolosatConditionItem(condition.value) };
		case 17:
			return new List<BaseConditionItem> { new VPolosatConditionItem(condition.value) };
		case 18:
			return new List<BaseConditionItem> { new BombConditionItem(condition.value) };
		case 19:
			return new List<BaseConditionItem> { new ColorBombConditionItem(condition.value) };
		case 15:
			return new List<BaseConditionItem> { new PearlConditionItem(condition.value) };
		}
		return null;
	}

	private static List<BaseConditionItem> CreateGuideItems(GuideLevelCondition condition)
	{
		List<BaseConditionItem> list = new List<BaseConditionItem>();
		// Each gem id key becomes one guide item, with that key's count as its total. For example,
		// counts {10: 5, 6: 3} give two items with totals 5 and 3.
		foreach (int current in condition.counts.Keys)
		{
			list.Add(new GuideConditionItem(GemLibrary.instance.GetItem(current), condition.counts.GetValue(current), condition));
		}
		return list;
	}

	private static List<BaseConditionItem> CreateColorItems(ColorLevelCondition condition)
	{
		List<BaseConditionItem> list = new List<BaseConditionItem>();
		foreach (int current in condition.counts.Keys)
		{
			list.Add(new ColorConditionItem(ColorLibrary.instance.GetItem(current), condition.counts.GetValue(current), condition));
		}
		return list;
	}

	private static List<BaseConditionItem> CreateColorBirdItems(ColorBirdLevelCondition condition)
	{
		List<BaseConditionItem> list = new List<BaseConditionItem>();
		foreach (int current in condition.counts.Keys)
		{
			list.Add(new ColorBirdConditionItem(ColorLibrary.instance.GetItem(current), condition.counts.GetValue(current), condition));
		}
		return list;
	}
}

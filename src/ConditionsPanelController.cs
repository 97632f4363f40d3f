/*
 * Builds the conditions panel for the current level: a score item first, then the items
 * ConditionItemFactory makes for each level condition, laid out in a grid. The built list is also
 * stored in the static panel map under the normalized screen orientation, where ConditionRune
 * looks up its flight target. OnDestroy clears every item so that each one drops its event
 * subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionsPanelController : MonoBehaviour
{
	[SerializeField]
	private UISprite background;
	[SerializeField]
	private UIGrid conditionsGrid;
	private LevelData level;
	public List<BaseConditionItem> items = new List<BaseConditionItem>();

    /// <summary>
    /// Shared by all instances, with one list per orientation key, LandscapeLeft or Portrait.
    /// </summary>
    public static Dictionary<ScreenOrientation, List<BaseConditionItem>> panel =
        new Dictionary<ScreenOrientation, List<BaseConditionItem>>();

    private void Awake()
	{
	}

	private void Start()
	{
		Load(LevelScene.levelData);
	}

	private void OnDestroy()
	{
		using (List<BaseConditionItem>.Enumerator enumerator = this.items.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BaseConditionItem current = enumerator.Current;
				current.Clear();
			}
		}
	}

	private void Load(LevelData level)
	{
		this.level = level;
		this.items = this.CreateItems();
		foreach (BaseConditionItem current in this.items)
		{
			current.Load(this.level);
			current.item.transform.parent = this.conditionsGrid.transform;
			UISprite component = current.item.transform.Find("Icon").GetComponent<UISprite>();
			// Naming the object after its icon sprite lets ConditionRune find a counter by a name
			// such as ico_condition_27. This works only because Load has already set the icon.
			current.item.name = component.spriteName;
			current.item.transform.localScale = Vector3.one;
		}
		this.conditionsGrid.Reposition();
		this.ResizeBackground(); 
        ScreenOrientation orientation;

        if (Screen.orientation == ScreenOrientation.LandscapeLeft ||
            Screen.orientation == ScreenOrientation.LandscapeRight ||
            Screen.orientation == ScreenOrientation.Landscape)
        {
            orientation = ScreenOrientation.LandscapeLeft;
        }else
        {
            orientation = ScreenOrientation.Portrait;
        }

        // Remove then Add replaces a list left by an earlier load, where Add alone would throw on
        // the duplicate key.
        panel.Remove(orientation);
        panel.Add(orientation, items);
    }

    private List<BaseConditionItem> CreateItems()
	{
		List<BaseConditionItem> list = new List<BaseConditionItem>();
		list.Add(new ScoreConditionItem());
		foreach (BaseLevelCondition current in this.level.levelLib.conditions.allConditions)
		{
			list.AddRange(ConditionItemFactory.CreateItems(current));
		}
		return list;
	}

	private void ResizeBackground()
	{
	}
}

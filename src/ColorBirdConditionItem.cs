/*
 * Tracks birds of one color for a level goal: Load picks an icon by the color's id, sets the
 * total, and shows the total minus birds of that color still to collect, refreshing on the shared
 * bird-count event until Clear removes the handler.
 */
using UnityEngine;

public class ColorBirdConditionItem : BaseConditionItem
{
    private ColorLibItem color;
    private int totalCount;
	
    public ColorBirdConditionItem(ColorLibItem color, int totalCount, BaseLevelCondition condition)
    {
        this.color = color;
        this.totalCount = totalCount;
    }

    public override void Load(LevelData level)
    {
        base.Load(level);

        string iconName = string.Empty;
        // Ids 1 to 6 map to ico_condition_03 through ico_condition_08; any other id leaves the
        // icon name empty.
        if (color.id == 1)
        {
            iconName = "ico_condition_03";
        }
        else if (color.id == 2)
        {
            iconName = "ico_condition_04";
        }
        else if (color.id == 3)
        {
            iconName = "ico_condition_05";
        }
        else if (color.id == 4)
        {
            iconName = "ico_condition_06";
        }
        else if (color.id == 5)
        {
            iconName = "ico_condition_07";
        }
        else if (color.id == 6)
        {
            iconName = "ico_condition_08";
        }
        item.SetIcon(iconName);

        item.SetTotalValue(totalCount);
        // For example, a total of 12 with 5 still to collect shows 7.
        item.SetCurrentValue(totalCount - this.level.GetColorBirdCountToCollect(color));

        LevelScene.levelData.onBirdCollectedCountChange += Update;
    }

    public void Update()
    {
        item.SetCurrentValue(totalCount - level.GetColorBirdCountToCollect(color));
    }

    public override void Clear()
    {
        base.Clear();
        LevelScene.levelData.onBirdCollectedCountChange -= Update;
    }
}

/*
 * Shows progress toward collecting one color in a level: the icon comes from the color's id, the
 * current value is the total minus the count of that color still to collect, and it is recomputed
 * whenever the level data's color count event fires, until Clear detaches it.
 */
using UnityEngine;
public class ColorConditionItem : BaseConditionItem {
    ColorLibItem color;
    int totalCount;

    public ColorConditionItem(ColorLibItem color, int totalCount, BaseLevelCondition condition) {
        this.color = color;
        this.totalCount = totalCount;
    }
    public override void Load(LevelData level) {
        base.Load(level);

        string iconName = string.Empty;
        // Ids 1 to 6 select ico_condition_16 through ico_condition_21; any other id leaves the
        // icon name empty.
        if (color.id == 1) {
            iconName = "ico_condition_16";
        } else if (color.id == 2) {
            iconName = "ico_condition_17";
        } else if (color.id == 3) {
            iconName = "ico_condition_18";
        } else if (color.id == 4) {
            iconName = "ico_condition_19";
        } else if (color.id == 5) {
            iconName = "ico_condition_20";
        } else if (color.id == 6) {
            iconName = "ico_condition_21";
        }
        item.SetIcon(iconName);

        item.SetTotalValue(totalCount);
        // For example, a total of 20 with 8 still to collect shows 12.
        item.SetCurrentValue(totalCount - this.level.GetColorCountToCollect(color));

        LevelScene.levelData.onColorCollectedCountChange += Update;
    }

    public void Update() {
        item.SetCurrentValue(totalCount - level.GetColorCountToCollect(color));
    }

    public override void Clear() {
        base.Clear();

        LevelScene.levelData.onColorCollectedCountChange -= Update;
    }
}

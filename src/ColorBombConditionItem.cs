/*
 * Counts destroyed color bombs against a total given at construction, reading
 * currentDestroyedColorBombCount on Load and again each time the matching level event fires, until
 * Clear detaches that handler.
 */
using UnityEngine;

public class ColorBombConditionItem : BaseConditionItem
{
    private int totalCount;
	
    public ColorBombConditionItem(int totalCount)
    {
        this.totalCount = totalCount;
    }

    public override void Load(LevelData level)
    {
        base.Load(level);
        string iconName = "ico_conditions_colorbomb_60x60";
        item.SetIcon(iconName);

        item.SetTotalValue(totalCount);
        item.SetCurrentValue(this.level.currentDestroyedColorBombCount);

        LevelScene.levelData.onDestroyedColorBombsCollectedCountChange += Update;
    }

    void Update()
    {
        item.SetCurrentValue(level.currentDestroyedColorBombCount);
    }

    public override void Clear()
    {
        base.Clear();

        // The handler is removed only when the event currently has subscribers.
        if (LevelScene.levelData.onDestroyedColorBombsCollectedCountChange != null)
            LevelScene.levelData.onDestroyedColorBombsCollectedCountChange -= Update;
    }
}

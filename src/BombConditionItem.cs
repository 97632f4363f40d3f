/*
 * Counts destroyed bombs against a total given at construction, reading currentDestroyedBombCount
 * on Load and again each time the level's destroyed-bomb event fires, until Clear detaches that
 * handler.
 */
using UnityEngine;

public class BombConditionItem : BaseConditionItem
{
    private int totalCount;
	
    public BombConditionItem(int totalCount)
    {
        this.totalCount = totalCount;
    }

    public override void Load(LevelData level)
    {
        base.Load(level);
        string iconName = "ico_conditions_bomb_60x60";
        item.SetIcon(iconName);

        item.SetTotalValue(totalCount);
        item.SetCurrentValue(this.level.currentDestroyedBombCount);

        LevelScene.levelData.onDestroyedBombCollectedCountChange += Update;
    }

    void Update()
    {
        item.SetCurrentValue(level.currentDestroyedBombCount);
    }

    public override void Clear()
    {
        base.Clear();

        // The handler is removed only when the event currently has subscribers.
        if (LevelScene.levelData.onDestroyedBombCollectedCountChange != null)
            LevelScene.levelData.onDestroyedBombCollectedCountChange -= Update;
    }
}

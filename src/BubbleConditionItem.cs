/*
 * Counts burst bubbles against a total given at construction, reading currentBurstBubbleCount on
 * Load and again each time the level's burst-bubble event fires, until Clear detaches that
 * handler.
 */
using UnityEngine;

public class BubbleConditionItem : BaseConditionItem
{
    private int totalCount;
	
    public BubbleConditionItem(int totalCount)
    {
        this.totalCount = totalCount;
    }

    public override void Load(LevelData level)
    {
        base.Load(level);
        string iconName = "ico_conditions_wreath_60x60";
        item.SetIcon(iconName);

        item.SetTotalValue(totalCount);
        item.SetCurrentValue(this.level.currentBurstBubbleCount);

        LevelScene.levelData.onBurstBubblesCollectedCountChange += Update;
    }

    void Update()
    {
        item.SetCurrentValue(level.currentBurstBubbleCount);
    }

    public override void Clear()
    {
        base.Clear();

        // The handler is removed only when the event currently has subscribers.
        if (LevelScene.levelData.onBurstBubblesCollectedCountChange != null)
            LevelScene.levelData.onBurstBubblesCollectedCountChange -= Update;
    }
}

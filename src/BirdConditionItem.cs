/*
 * Shows how many birds are collected out of the level's bird total, recomputing the shown figure
 * as total minus the level's bird count whenever the level data raises its bird count event.
 */
using UnityEngine;

public class BirdConditionItem : BaseConditionItem
{
    private int totalCount;
	
    public BirdConditionItem(BaseLevelCondition condition)
    {

    }
    public override void Load(LevelData level)
    {
        base.Load(level);

        item.SetIcon("ico_condition_02");
        totalCount = this.level.birdCondition.GetTotalCount();
        item.SetTotalValue(totalCount);
        // For example, a total of 10 with GetBirdCount returning 3 shows 7.
        item.SetCurrentValue(totalCount - this.level.GetBirdCount());

        LevelScene.levelData.onBirdCollectedCountChange += Update;
    }

    public void Update()
    {
        item.SetCurrentValue(totalCount - level.GetBirdCount());
    }

    public override void Clear()
    {
        base.Clear();
        LevelScene.levelData.onBirdCollectedCountChange -= Update;
    }
}

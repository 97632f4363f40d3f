/*
 * Shows the collected and goal counts of the level's good-mechanics data, then updates the
 * collected count from its change event until Clear detaches the handler. The condition argument
 * is ignored; all values come from LevelScene.levelData.
 */
using System;
using UnityEngine;

public class GoodMechanicsConditionItem : BaseConditionItem
{
	public GoodMechanicsConditionItem(BaseLevelCondition condition)
	{
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
		this.item.SetIcon("ico_condition_49");
		this.item.SetCurrentValue(LevelScene.levelData.goodMechanicsConditionData.CollectedCount);
		this.item.SetTotalValue(LevelScene.levelData.goodMechanicsConditionData.GoalCount);
		LevelScene.levelData.goodMechanicsConditionData.onCollectedCountChange += new System.Action<int>(this.Update);
	}

	public void Update(int count)
	{
		this.item.SetCurrentValue(count);
	}

	public override void Clear()
	{
		base.Clear();
		LevelScene.levelData.goodMechanicsConditionData.onCollectedCountChange -= new System.Action<int>(this.Update);
	}
}

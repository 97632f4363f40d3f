/*
 * Mirrors the ivy mechanics data on LevelScene.levelData: the collected and goal counts at load,
 * then the count passed by each change event until Clear detaches the handler. The condition
 * argument is unused.
 */
using System;
using UnityEngine;

public class IvyMechanicsConditionItem : BaseConditionItem
{
	public IvyMechanicsConditionItem(BaseLevelCondition condition)
	{
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
		this.item.SetIcon("telce");
		this.item.SetCurrentValue(LevelScene.levelData.ivyMechanicsConditionData.CollectedCount);
		this.item.SetTotalValue(LevelScene.levelData.ivyMechanicsConditionData.GoalCount);
		LevelScene.levelData.ivyMechanicsConditionData.onCollectedCountChange += new System.Action<int>(this.Update);
	}

	public void Update(int count)
	{
		this.item.SetCurrentValue(count);
	}

	public override void Clear()
	{
		base.Clear();
		LevelScene.levelData.ivyMechanicsConditionData.onCollectedCountChange -= new System.Action<int>(this.Update);
	}
}

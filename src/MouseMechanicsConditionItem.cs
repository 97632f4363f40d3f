/*
 * Mirrors the mouse mechanics data on LevelScene.levelData: the collected and goal counts at load,
 * then the count passed by each change event until Clear detaches the handler. The condition
 * argument is unused.
 */
using System;
using UnityEngine;

public class MouseMechanicsConditionItem : BaseConditionItem
{
	public MouseMechanicsConditionItem(BaseLevelCondition condition)
	{
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
		this.item.SetIcon("mouse (1)");
		this.item.SetCurrentValue(LevelScene.levelData.mouseMechanicsConditionData.CollectedCount);
		this.item.SetTotalValue(LevelScene.levelData.mouseMechanicsConditionData.GoalCount);
		LevelScene.levelData.mouseMechanicsConditionData.onCollectedCountChange += new System.Action<int>(this.Update);
	}

	public void Update(int count)
	{
		this.item.SetCurrentValue(count);
	}

	public override void Clear()
	{
		base.Clear();
		LevelScene.levelData.mouseMechanicsConditionData.onCollectedCountChange -= new System.Action<int>(this.Update);
	}
}

/*
 * Counts collected mechanics against a goal and notifies listeners one frame after each increase.
 */
using System;
using UnityEngine;

public class MechanicsConditionData
{
	public System.Action<int> onCollectedCountChange;
	public virtual int GoalCount
	{
		get;
		private set;
	}
	public int CollectedCount
	{
		get;
		private set;
	}
	public virtual void IncreaseCollectedCount()
	{
		this.CollectedCount++;
        // A notification needs a subscriber and an active PlayPanel. The delayed callback reads
        // CollectedCount when it runs, so two increases in one frame both report the later value.
        if (this.onCollectedCountChange != null && PlayPanel.instance.gameObject.activeInHierarchy)
        {
            PlayPanel.instance.InvokeAfterWaitFrame(delegate ()
            {
                onCollectedCountChange(CollectedCount);
            }, 1);
        }
    }
	public void IncreaseGoalCount()
	{
		this.GoalCount++;
	}
	public bool TestGoalDone()
	{
		return this.CollectedCount >= this.GoalCount;
	}
}
public class BadMechanicsConditionData : MechanicsConditionData
{
	/// <summary>
	/// The goal comes from the first bad condition's total, not from IncreaseGoalCount, and is 0
	/// when there is none.
	/// </summary>
	public override int GoalCount
	{
		get
		{
			if (LevelScene.levelLib.conditions.bads.Count > 0)
			{
				return LevelScene.levelLib.conditions.bads[0].GetTotalCount();
			}
			return 0;
		}
	}
}
public class GoodMechanicsConditionData : MechanicsConditionData
{
	public override int GoalCount
	{
		get
		{
			if (LevelScene.levelLib.conditions.goods.Count > 0)
			{
				return LevelScene.levelLib.conditions.goods[0].GetTotalCount();
			}
			return 0;
		}
	}
}

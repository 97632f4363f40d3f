/*
 * Shows the first grading point as the score target, with no total and no event subscription.
 */
using UnityEngine;

public class ScoreConditionItem : BaseConditionItem
{
	public ScoreConditionItem()
	{
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
		this.item.SetIcon("ico_condition_01");
		this.item.SetCurrentValue(level.levelLib.gradingPoints[0], false);
	}

	public override void Clear()
	{
		base.Clear();
	}
}

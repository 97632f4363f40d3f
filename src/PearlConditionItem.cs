/*
 * Displays the level's currentCatchedPearlCount against the total passed in from the condition
 * value, and reads it again on each pearl event. Clear detaches the handler only when the event
 * has any handlers.
 */
using UnityEngine;

public class PearlConditionItem : BaseConditionItem
{
	private int totalCount;

    public PearlConditionItem(int totalCount)
	{
		this.totalCount = totalCount;
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
		string icon = "ico_condition_pearl";
		this.item.SetIcon(icon);
		this.item.SetTotalValue(this.totalCount);
		// Starts from the count already reached, so a panel built mid-level shows progress
		// straight away.
		this.item.SetCurrentValue(this.level.currentCatchedPearlCount);
		LevelScene.levelData.onCatchedPearlDelegate += new LevelData.CatchedPearlDelegate(this.Update);
	}

	private void Update()
	{
		this.item.SetCurrentValue(this.level.currentCatchedPearlCount);
	}

	public override void Clear()
	{
		base.Clear();
		if (LevelScene.levelData.onCatchedPearlDelegate != null)
		{
			LevelScene.levelData.onCatchedPearlDelegate -= new LevelData.CatchedPearlDelegate(this.Update);
		}
	}
}

/*
 * Displays the level's currentDestroyedHPolosatCount against the total passed in from the
 * condition value. The count is read again whenever the matching LevelData event fires. Clear
 * detaches that handler, skipping the removal when the event has no handlers.
 */
using UnityEngine;

public class HPolosatConditionItem : BaseConditionItem
{
	private int totalCount;

	public HPolosatConditionItem(int totalCount)
	{
		this.totalCount = totalCount;
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
		string icon = "ico_conditions_hpolosat_60x60";
		this.item.SetIcon(icon);
		this.item.SetTotalValue(this.totalCount);
		this.item.SetCurrentValue(this.level.currentDestroyedHPolosatCount);
		LevelScene.levelData.onDestroyedHPolosatCollectedCountChange += new LevelData.DestroyedHPolosatCollectedChangeDelegate(this.Update);
	}

	private void Update()
	{
		this.item.SetCurrentValue(this.level.currentDestroyedHPolosatCount);
	}

	public override void Clear()
	{
		base.Clear();
		if (LevelScene.levelData.onDestroyedHPolosatCollectedCountChange != null)
		{
			LevelScene.levelData.onDestroyedHPolosatCollectedCountChange -= new LevelData.DestroyedHPolosatCollectedChangeDelegate(this.Update);
		}
	}
}

/*
 * Displays the level's currentDestroyedVPolosatCount against the total passed in from the
 * condition value. The count is read again whenever the matching LevelData event fires. Clear
 * detaches that handler, skipping the removal when the event has no handlers.
 */
using UnityEngine;

public class VPolosatConditionItem : BaseConditionItem
{
	private int totalCount;

	public VPolosatConditionItem(int totalCount)
	{
		this.totalCount = totalCount;
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
        string icon = "ico_conditions_vpolosat_60x60";
		this.item.SetIcon(icon);
		this.item.SetTotalValue(this.totalCount);
		// Initial value read from the level, so progress made before loading is shown at once.
		this.item.SetCurrentValue(this.level.currentDestroyedVPolosatCount);
		LevelScene.levelData.onDestroyedVPolosatCollectedCountChange += new LevelData.DestroyedVPolosatCollectedChangeDelegate(this.Update);
	}

	private void Update()
	{
		this.item.SetCurrentValue(this.level.currentDestroyedVPolosatCount);
	}

	public override void Clear()
	{
		base.Clear();
		if (LevelScene.levelData.onDestroyedVPolosatCollectedCountChange != null)
		{
			LevelScene.levelData.onDestroyedVPolosatCollectedCountChange -= new LevelData.DestroyedVPolosatCollectedChangeDelegate(this.Update);
		}
	}
}

/*
 * Displays the level's currentRavelCount against the readonly total taken from the condition
 * value. It reads the count again on each ravel change event, and Clear detaches the handler.
 */
using UnityEngine;

public class RavelConditionItem : BaseConditionItem
{
	private readonly int totalCount;

	public RavelConditionItem(int totalCount)
	{
		this.totalCount = totalCount;
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
        string	icon = "ico_conditions_ravel_60x60";
		this.item.SetIcon(icon);
		this.item.SetTotalValue(this.totalCount);
		// Read from the level when loading, so a panel loaded later still shows the current count.
		this.item.SetCurrentValue(this.level.currentRavelCount);
		LevelScene.levelData.onRavelCollectedCountChange += new LevelData.RavelCollectedCountChangeDelegate(this.Update);
	}

	private void Update()
	{
		this.item.SetCurrentValue(this.level.currentRavelCount);
	}

	public override void Clear()
	{
		base.Clear();
		LevelScene.levelData.onRavelCollectedCountChange -= new LevelData.RavelCollectedCountChangeDelegate(this.Update);
	}
}

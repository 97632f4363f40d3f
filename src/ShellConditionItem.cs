/*
 * Tracks shells against the board's total shell count; the current value is the total minus the
 * shells left.
 */
using UnityEngine;

public class ShellConditionItem : BaseConditionItem
{
	public ShellConditionItem(BaseLevelCondition condition)
	{
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
		this.item.SetIcon("ico_condition_29");
		// Example: 10 shells in total with shellCount 4 shows 6.
		this.item.SetCurrentValue(level.cells.TotalShell() - level.cells.shellCount);
		this.item.SetTotalValue(level.cells.TotalShell());
		LevelScene.levelData.cells.onShellCountChange += new CellListData.ShellCountChangeDelegate(this.Update);
	}

	/// <summary>
	/// Takes the count the event passes in as the new current value.
	/// </summary>
	public void Update(int count)
	{
		this.item.SetCurrentValue(count);
	}

	public override void Clear()
	{
		base.Clear();
		LevelScene.levelData.cells.onShellCountChange -= new CellListData.ShellCountChangeDelegate(this.Update);
	}
}

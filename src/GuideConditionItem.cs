/*
 * Counts the collected runes of one gem for a guide condition. The shown value is the total minus
 * the runes still left to collect, and it is refreshed on every drop-down count change until Clear
 * detaches the handler.
 */
using UnityEngine;

public class GuideConditionItem : BaseConditionItem
{
	private int totalCount;
	private GemLibItem gem;

    public GuideConditionItem(GemLibItem gem, int totalCount, BaseLevelCondition condition)
	{
		this.gem = gem;
		this.totalCount = totalCount;
	}

	public override void Load(LevelData level)
	{
		base.Load(level);
		// Gem ids 10, 6 and 11 map to the icon names ConditionRune searches for; any other id
		// leaves the icon empty.
		string icon = string.Empty;
        if (gem.id == 10)
        {
            icon = "ico_condition_27";
        }
        else if (gem.id == 6)
        {
            icon = "ico_condition_28";
        }
        else if (gem.id == 11)
        {
            icon = "ico_condition_26";
        }
		this.item.SetIcon(icon);
		this.item.SetTotalValue(this.totalCount);
		// Example: a total of 5 with 2 runes still to collect shows 3.
		this.item.SetCurrentValue(this.totalCount - this.level.GetRuneCountToCollect(this.gem));
		LevelScene.levelData.onDropDownCountChange += new LevelData.DropDownCountChangeDelegate(this.Update);
	}

	public void Update()
	{
		this.item.SetCurrentValue(this.totalCount - this.level.GetRuneCountToCollect(this.gem));
	}

	public override void Clear()
	{
		base.Clear();
		LevelScene.levelData.onDropDownCountChange -= new LevelData.DropDownCountChangeDelegate(this.Update);
	}
}

/// <summary>
/// Condition-panel entry for nuts. Load sets the icon and the current and total counts from the
/// level and subscribes Update to count changes, and Clear unsubscribes, so each Load needs a
/// matching Clear.
/// </summary>
public class NutMechanicsConditionItem : BaseConditionItem
{
	public NutMechanicsConditionItem (BaseLevelCondition condition)
	{
	}

	public override void Load (LevelData level)
	{
		base.Load (level);

		item.SetIcon ("ico_nut");
		item.SetCurrentValue (LevelScene.levelData.GetNutCollectedCount (), true);
		item.SetTotalValue (LevelScene.levelData.GetNutTotalCount ());

		LevelScene.levelData.onNutCollectedCountChange += Update;
	}

	public void Update(int count) 
	{
		item.SetCurrentValue (count, true);
	}

	public override void Clear ()
	{
		base.Clear ();

		LevelScene.levelData.onNutCollectedCountChange -= Update;
	}
}

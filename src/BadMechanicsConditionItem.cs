/*
 * Shows a level goal counter for the bad-mechanics condition, seeding it from the level data's
 * collected and goal counts and then following count changes through an event that Load subscribes
 * and Clear unsubscribes.
 */
using UnityEngine;
public class BadMechanicsConditionItem : BaseConditionItem {
    public BadMechanicsConditionItem(BaseLevelCondition condition) {

    }
    public override void Load(LevelData level) {
        base.Load(level);

        item.SetIcon("ico_condition_57");
        item.SetCurrentValue(LevelScene.levelData.badMechanicsConditionData.CollectedCount);
        item.SetTotalValue(LevelScene.levelData.badMechanicsConditionData.GoalCount);

        LevelScene.levelData.badMechanicsConditionData.onCollectedCountChange += Update;
    }

    /// <summary>
    /// Receives the new collected count from the event and shows it as is.
    /// </summary>
    public void Update(int count) {
        item.SetCurrentValue(count);
    }

    public override void Clear() {
        base.Clear();

        LevelScene.levelData.badMechanicsConditionData.onCollectedCountChange -= Update;
    }
}

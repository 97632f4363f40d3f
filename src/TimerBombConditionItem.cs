/*
 * Shows timer bombs cleared against the number that had to be destroyed when the item loaded. It
 * recomputes the count on every timer bomb event, and Clear detaches the handler, drops the level
 * and resets the completion flag.
 */
using UnityEngine;

public class TimerBombConditionItem : BaseConditionItem
{
    int totalCount;
    bool conditionComplete;
    public TimerBombConditionItem(BaseLevelCondition condition)
    {
    }

    public override void Load(LevelData level)
    {
        base.Load(level);
        this.level = level;
        

        // The total is taken once here; later calls to updateCount measure against this fixed
        // value.
        totalCount = level.TimerBombsToDestroy();
        item.SetIcon("ico_condition_42");
        updateCount();
        item.SetTotalValue(totalCount);

        LevelScene.levelData.onTimerBombCollectedCountChange += updateCount;
    }

    void updateCount()
    {
        // Remaining bombs are floored at 0. For example, total 4, TimerBombsToDestroy 4 and 1
        // destroyed give 3 remaining, so it shows 1.
        int count = Mathf.Max(0, level.TimerBombsToDestroy() - level.TimerBombsDestroyed);
        item.SetCurrentValue(totalCount - count);

        if (count == 0 && conditionComplete==false)
        {
            conditionComplete = true;
        }
        
    }

        public override void Clear()
    {
        base.Clear();  
        LevelScene.levelData.onTimerBombCollectedCountChange -= updateCount;
        level = null;
        conditionComplete = false;
    }
}

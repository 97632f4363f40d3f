/*
 * Binds the shared mechanics to the GoodPet prefab, clips prefixed good and the level's good
 * condition data. Create attaches it to the play panel, registers it there, raises the goal count
 * and loads it on the given corner cell.
 */
using UnityEngine;

public class GoodMechanics : BadGoodMechanicsBase
{
    protected override string BadGoodSpritePrefabName
    {
        get { return "Mechanics/GoodPet"; }
    }

    protected override string AnimationName
    {
        get { return "good"; }
    }

    protected override MechanicsConditionData ConditionData
    {
        get { return LevelScene.levelData.goodMechanicsConditionData; }
    }

    public static void Create(CellData cell)
    {
        GoodMechanics goodMechanics = PlayPanel.instance.gameObject.AddComponent<GoodMechanics>();
        PlayPanel.instance.goodMechanics = goodMechanics;

        // Raised before Load, so the phase thresholds use the increased goal.
        LevelScene.levelData.goodMechanicsConditionData.IncreaseGoalCount();
        
        goodMechanics.Load(cell);
    }
}

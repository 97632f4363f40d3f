/*
 * Binds the shared mechanics to the BadPet prefab, clips prefixed bad and the level's bad
 * condition data. Create attaches it to the play panel, registers it there, raises the goal count
 * and loads it on the given corner cell.
 */
using UnityEngine;

public class BadMechanics : BadGoodMechanicsBase
{
    protected override string BadGoodSpritePrefabName
    {
        get { return "Mechanics/BadPet"; }
    }

    protected override string AnimationName
    {
        get { return "bad"; }
    }

    protected override MechanicsConditionData ConditionData
    {
        get { return LevelScene.levelData.badMechanicsConditionData; }
    }

    public static void Create(CellData cell)
    {
        BadMechanics badMechanics = PlayPanel.instance.gameObject.AddComponent<BadMechanics>();
        PlayPanel.instance.badMechanics = badMechanics;

        // Raised before Load, so the phase thresholds use the increased goal.
        LevelScene.levelData.badMechanicsConditionData.IncreaseGoalCount();
        
        badMechanics.Load(cell);
    }
}

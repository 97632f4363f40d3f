/*
 * Base for goal counters: Load keeps the level and instantiates the condition prefab, whose
 * ConditionController becomes item, so subclasses call base.Load before touching item.
 */
using UnityEngine;

public class BaseConditionItem {
    public ConditionController item;
    protected LevelData level;
	
    public BaseConditionItem() {
		
    }
    public virtual void Load(LevelData level) {
        this.level = level;

        GameObject prefab = PrefabHelper.InstantiatePrefab("Sprites/Condition");
        item = prefab.GetComponent<ConditionController>();
    }
    public virtual void Clear() {
		
    }
}

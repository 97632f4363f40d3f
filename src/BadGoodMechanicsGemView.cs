/*
 * Adds collectible bad and good mechanics art to crystal and sphere gems. Start reskins the gem
 * and prepares a hidden copy of it. When the component is disabled, it raises the matching level
 * counter and tweens that copy toward the panel's collection point. Start must run before
 * OnDisable, since it sets view and animatedPart.
 */
using System;
using UnityEngine;

public class BadGoodMechanicsGemView : MonoBehaviour
{
    GameObject animatedPart;
    GemView view;

    void Start()
    {
        view = GetComponent<GemView>();
        if (view.isCrystall)
        {
            Create("pir_0");
            view.GetSelectionTransform().localScale = new Vector3(0.55f, 0.55f);
        }
        if (view.isSphere)
        {
            Create("wisp_0");
            view.GetSelectionTransform().localScale = new Vector3(0.55f, 0.55f);

            transform.Find("gem").gameObject.AddComponent<tk2dSpriteAnimatorChanger>();

            // Divides the root scale by the gem child's scale, so root times child equals the old
            // root scale. For example, a gem child at 0.5 doubles the root. OnDisable resets the
            // root scale to one.
            transform.localScale /= transform.Find("gem").transform.localScale.x;
        }
    }

    void Create(string spriteName)
    {
        var mainSprite = transform.Find("gem").GetComponent<tk2dSprite>();
        mainSprite.SetSprite(spriteName + view.gem.color.id);
        mainSprite.ForceBuild();

        animatedPart = GameObject.Instantiate(Resources.Load("Mechanics/badGood")) as GameObject;
        animatedPart.transform.position = transform.position;
        animatedPart.GetComponentInChildren<tk2dSprite>().SetSprite(spriteName + view.gem.color.id);
        animatedPart.SetActive(false);
    }

    void AnimateRemoving(Vector3 pointForEating)
    {
        var partMover = animatedPart.GetComponent<BadGoodAnimatedPart>();
        // The X tween is relative and the Y tween absolute. For a gem at (1,2) and a target at
        // (5,8), X runs from 0 to 4 on x, while Y runs from (1,2) to (1,8) and keeps the gem's z.
        partMover.animatorX.from = partMover.animatorX.to = Vector3.zero;
        partMover.animatorY.from = partMover.animatorY.to = transform.position;
        partMover.animatorX.to.x = pointForEating.x - transform.position.x;
        partMover.animatorY.to.y = pointForEating.y;
        animatedPart.SetActive(true);

        partMover.Invoke(0.5f, () => Destroy(animatedPart));
    }

    void OnDisable()
    {
        transform.localScale = Vector3.one;
        this.enabled = false;
        try 
        {
            if (view.isCrystall)
            {
                LevelScene.levelData.badMechanicsConditionData.IncreaseCollectedCount();
                AnimateRemoving(PlayPanel.instance.badMechanics.pointForEating);
            }
            if (view.isSphere)
            {
                LevelScene.levelData.goodMechanicsConditionData.IncreaseCollectedCount();
                AnimateRemoving(PlayPanel.instance.goodMechanics.pointForEating);
            }
        } 
        catch (Exception) 
        {
        }
    }

}

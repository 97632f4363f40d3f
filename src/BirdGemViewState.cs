/*
 * Replaces a gem's normal art with a bird prefab picked by gem colour and plays a one-off hint
 * clip on request. On Blow it records the bird's gem id and cell in ConditionBird, spawns a flying
 * bird sprite under the rune panel and plays the fly clip. The bird under the gem is destroyed
 * once that clip ends.
 */
using System;
using UnityEngine;

public class BirdGemViewState : BaseGemViewState
{
    private GameObject bird;

    public BirdGemViewState()
    {
    }

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);
        view.transform.Find("gem").gameObject.SetActive(value: false);
        bird = UnityEngine.Object.Instantiate((Resources.Load("Gems/bird_" + gem.color.id) as GameObject));
        bird.transform.parent = view.transform;
        bird.transform.localPosition = new Vector3(0f, 0f, -2.8f);
        bird.name = "bird_" + gem.color.id;
    }

    public override void ShowHint()
    {
        base.ShowHint();
        GameObject normal = bird.transform.Find("normal").gameObject;
        GameObject hint = bird.transform.Find("hint").gameObject;
        tk2dSpriteAnimator animator = hint.GetComponent<tk2dSpriteAnimator>();
        // Clears its own completion handler first so it runs once, then swaps the normal pose back
        // in for the hint pose.
        Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> action = delegate (tk2dSpriteAnimator anim, tk2dSpriteAnimationClip clip)
        {
            animator.AnimationCompleted = null;
            normal.SetActive(value: true);
            hint.SetActive(value: false);
        };
        normal.SetActive(value: false);
        animator.AnimationCompleted = action;
        hint.SetActive(value: true);
        animator.PlayFromFrame(0);
    }

    public override void Blow()
    {
        base.Blow();
        Action Fly = delegate
        {
            Cleanup();
        };
        GameObject prefab = PrefabHelper.GetPrefab("Sprites/Bird");
        GameObject gameObject = UnityEngine.Object.Instantiate(prefab);
        gameObject.transform.parent = BaseUI.panelRune;
        gameObject.name = "bird_" + gem.color.id;
        ConditionBird.birdGem = gem.libItem.id;
        // Stored as (column, row), so x holds the column and y the row.
        ConditionBird.birdCell = new Vector2(gem.cell.col, gem.cell.row);
        GameObject normal = bird.transform.Find("normal").gameObject;
        GameObject fly = bird.transform.Find("fly").gameObject;
        tk2dSpriteAnimator animator = fly.GetComponent<tk2dSpriteAnimator>();
        // When the fly clip ends, Fly runs Cleanup, which destroys the bird under the gem. The
        // sprite spawned under panelRune is not destroyed here.
        Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> action = delegate (tk2dSpriteAnimator anim, tk2dSpriteAnimationClip clip)
        {
            Fly();
        };
        normal.SetActive(value: false);
        animator.AnimationCompleted = action;
        fly.SetActive(value: true);
        animator.PlayFromFrame(0);
    }

    public override void Cleanup()
    {
        base.Cleanup();
        UnityEngine.Object.Destroy(bird);
    }
}

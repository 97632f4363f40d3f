/*
 * Animates one star: after a delay it plays a sound, creates a full-star child and adds tweens
 * that fly it in from an offset and shrink it from scale 5 to 1 over 0.3 s.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarController : MonoBehaviour
{
    protected GameObject starFull;
    protected TweenPosition starFullTweenPosition;
    protected TweenScale starFullTweenScale;

    /// <summary>
    /// Activate the star with a certain time interval
    /// </summary>
    /// <param name="timeout"> Time interval.</param>
    public void Activate(float timeout)
    {
        // Unity calls Animate by its string name, so renaming that method breaks activation
        // without a compile error.
        Invoke("Animate", timeout);
    }

    /// <summary>
    /// Creates the full star prefab
    /// </summary>
    protected void CreateFullStar()
    {
        starFull = PrefabHelper.InstantiatePrefab("Sprites/Star/StarFull",this.gameObject,true);
        // Starts offset at (50, -100) and keeps z at -2, the same z as the tween target.
        starFull.transform.localPosition =  new Vector3(50, -100, -2);
    }

    /// <summary>
    /// Creates the tween for full star
    /// </summary>
    protected void CreateTween()
    {
        // Both tweens are added to the new full star and read its position, so CreateFullStar must
        // run first; Animate keeps that order.
        starFullTweenPosition = starFull.AddComponent<TweenPosition>();
        starFullTweenPosition.from = starFull.transform.localPosition;
        starFullTweenPosition.to = new Vector3(0, -0, -2);
        starFullTweenPosition.duration = 0.3f;
        starFullTweenPosition.PlayForward();

        starFullTweenScale = starFull.AddComponent<TweenScale>();
        starFullTweenScale.from = new Vector3(5f, 5f, 5);
        starFullTweenScale.to = new Vector3(1f, 1f, 1);
        starFullTweenScale.duration = 0.3f;
        starFullTweenScale.PlayForward();
    }

    protected tk2dSpriteCollectionData GetCollectionData()
    {
        // Returns the sprite collection of this object's tk2dSprite component.
        return this.gameObject.GetComponent<tk2dSprite>().Collection;
    }

    protected void Animate()
    {
        AudioManager.instance.Play("star_got");
        CreateFullStar();
        CreateTween();
    }
}

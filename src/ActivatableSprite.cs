/*
 * Places a disabled-state sprite under this object at Start. Activate then schedules, after a set
 * delay, an enabled-state sprite that tweens from its original position and scale to its final
 * ones. Both sprites are prefab instances parented here, with set local position, scale, rotation
 * and widget depth. The disabled sprite is never removed here, so the two overlap and their depths
 * decide which is drawn on top.
 */
using UnityEngine;

public class ActivatableSprite : MonoBehaviour
{
    /// <summary>
    /// Created once in Start from spriteDisabled and kept for the component's lifetime.
    /// </summary>
    private GameObject
        spriteDisabledInstance;
    [SerializeField]
    public GameObject
        spriteDisabled;
    [SerializeField]
    public Vector3
        spriteDisabledScale;
    [SerializeField]
    public Vector3
        spriteDisabledPosition;
    [SerializeField]
    public int
        spriteDisabledDepth;
    /// <summary>
    /// Set by CreateSpriteEnabled; the tween methods add their components to this object, so it
    /// must exist before they run.
    /// </summary>
    private GameObject
        spriteEnabledInstance;
    [SerializeField]
    public GameObject
        spriteEnabled;
    [SerializeField]
    public Vector3
        spriteEnabledScaleOriginal;
    [SerializeField]
    public Vector3
        spriteEnabledScaleFinal;
    [SerializeField]
    public Vector3
        spriteEnabledPositionOriginal;
    [SerializeField]
    public Vector3
        spriteEnabledPositionFinal;
    [SerializeField]
    public int
        spriteEnabledDepth;
    /// <summary>
    /// Seconds that Activate waits, through Invoke, before ActivateDelayed runs.
    /// </summary>
    [SerializeField]
    public float
        activateTimeoutDuration;
    [SerializeField]
    private float
        animationDuration;
    
    /// <summary>
    /// Each call schedules its own ActivateDelayed, so two calls create two enabled instances and
    /// the field keeps only the later one.
    /// </summary>
    public void Activate()
    {
        Invoke("ActivateDelayed", activateTimeoutDuration);
    }
    
    /// <summary>
    /// Creation must come first, because both tween methods read the new instance's local position
    /// and scale as their start values.
    /// </summary>
    protected void ActivateDelayed()
    {
        CreateSpriteEnabled();
        AnimateSpriteEnabled();
    }
    
    protected void CreateSpriteDisabled()
    {
        spriteDisabledInstance = PrefabHelper.InstantiatePrefab(spriteDisabled, gameObject, true);
        spriteDisabledInstance.transform.localPosition = spriteDisabledPosition;
        spriteDisabledInstance.transform.localScale = spriteDisabledScale;
        spriteDisabledInstance.transform.localRotation = new Quaternion(0, 0, 0, 0);
        spriteDisabledInstance.GetComponent<UIWidget>().depth = spriteDisabledDepth;
    }
    
    protected void CreateSpriteEnabled()
    {
        spriteEnabledInstance = PrefabHelper.InstantiatePrefab(spriteEnabled, gameObject, true);
        spriteEnabledInstance.transform.localPosition = spriteEnabledPositionOriginal;
        spriteEnabledInstance.transform.localScale = spriteEnabledScaleOriginal;
        spriteEnabledInstance.transform.localRotation = new Quaternion(0, 0, 0, 0);
        spriteEnabledInstance.GetComponent<UIWidget>().depth = spriteEnabledDepth;
    }
    
    protected void AnimateSpriteEnabled()
    {
        AnimateSpriteEnabledPosition();
        AnimateSpriteEnabledScale();
    }
    
    protected void AnimateSpriteEnabledPosition()
    {
        // The tween starts from the position CreateSpriteEnabled just set, so it moves from
        // spriteEnabledPositionOriginal to spriteEnabledPositionFinal over animationDuration.
        TweenPosition pos = spriteEnabledInstance.AddComponent<TweenPosition>();
        pos.duration = animationDuration;
        pos.from = spriteEnabledInstance.transform.localPosition;
        pos.to = spriteEnabledPositionFinal;
    }
    
    protected void AnimateSpriteEnabledScale()
    {
        // Scale runs alongside the position tween with the same duration, going from
        // spriteEnabledScaleOriginal to spriteEnabledScaleFinal.
        TweenScale scale = spriteEnabledInstance.AddComponent<TweenScale>();
        scale.duration = animationDuration;
        scale.from = spriteEnabledInstance.transform.localScale;
        scale.to = spriteEnabledScaleFinal;
    }
    
    /// <summary>
    /// Only the disabled sprite exists from the start; the enabled one waits for Activate.
    /// </summary>
    protected void Start()
    {
        CreateSpriteDisabled();
    }
}

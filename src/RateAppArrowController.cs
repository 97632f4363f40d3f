/*
 * Drives the pointer arrow in the rate window: an alpha tween fades it in and out, and position
 * tweens move it near the stars or near the button. A position tween only runs while it is
 * enabled, so enabling and disabling it starts and stops the motion.
 */
using UnityEngine;

public class RateAppArrowController : MonoBehaviour
{
    [SerializeField]
    private TweenPosition nearToStarAnimator; 

    [SerializeField]
    private TweenPosition androidNearToButtonAnimator;

    [SerializeField]
    private TweenPosition iosNearToButtonAnimator;

    [SerializeField]
    private TweenAlpha alphaAnimator;

    private void Awake()
    {
        StopMovingAnimations();
    }

    public void Hide()
    {
        alphaAnimator.PlayReverse();
    }

    public void Show()
    {
        alphaAnimator.PlayForward();
    }

    public void StopMovingAnimations()
    {
        nearToStarAnimator.enabled = false;
        iosNearToButtonAnimator.enabled = false;
        androidNearToButtonAnimator.enabled = false;
    }

    public void StartNearToStarAnimation()
    {
        TryRestartAnimator(nearToStarAnimator);
    }

    public void StartNearToButtonAnimation()
    {
        TryRestartAnimator(androidNearToButtonAnimator);
    }

    /// <summary>
    /// An animator that is already running is left alone. The star animation sends a start call on
    /// every step, and this keeps those repeated calls from rewinding it.
    /// </summary>
    private void TryRestartAnimator(TweenPosition animator)
    {
        if(animator.enabled)
        {
            return;
        }
        animator.ResetToBeginning();
        animator.enabled = true;
    }
}

/*
 * Holds the X and Y position tweens that BadGoodMechanicsGemView sets up separately.
 */
using UnityEngine;

public class BadGoodAnimatedPart : MonoBehaviour
{
    public TweenPosition animatorX;

    public TweenPosition animatorY;
}

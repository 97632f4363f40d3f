/*
 * Slides a window in and out with NGUI TweenPosition. Open recomputes the target positions from
 * the window and screen bounds, then tweens from closed to open over 0.3 s with a small overshoot.
 * Close tweens back over 0.15 s. Vertical mode keeps x fixed and moves y. Horizontal mode keeps y
 * fixed and moves x.
 */
using System.Linq;

using UnityEngine;

using Assets.Game.Scripts.SocialNetworking;

public class WindowAnimationSlide : WindowAnimation
{
    private Vector3 positionOpened;
    private Vector3 positionClosed;
    public bool isHorizontal;
    private float windowOpenedX;
    private float windowClosedX;
    private float windowOpenedY;
    private float windowClosedY;
    private float windowZ;

    public override void Open(EventDelegate completeDelegate)
    {
        // Positions are recomputed on every open so they follow the current window bounds and
        // screen size; close reuses them.
        UpdatePositions();

        transform.localPosition = positionClosed;
        // Alpha is forced to 1 so the panel is visible for the whole slide.
        GetComponent<UIPanel>().alpha = 1;
        TweenPosition tweenPosition = gameObject.AddComponent<TweenPosition>();
        // Keys reach 1.05 at the midpoint and settle to 1, so the window overshoots its open
        // position slightly before stopping.
        tweenPosition.animationCurve.AddKey(new Keyframe(0.0f, 0.0f));
        tweenPosition.animationCurve.AddKey(new Keyframe(0.5f, 1.05f));
        tweenPosition.animationCurve.AddKey(new Keyframe(0.99f, 1f));
        tweenPosition.animationCurve.AddKey(new Keyframe(1, 1f));
        tweenPosition.onFinished.Add(completeDelegate);
        tweenPosition.from = positionClosed;
        tweenPosition.to = positionOpened;
        tweenPosition.duration = 0.3f;
    }

    public override void Close(EventDelegate completeDelegate)
    {
        // Positions are recomputed only when both are equal, as when both are still (0,0,0)
        // because Close runs before any Open.
        if (positionOpened == positionClosed)
            UpdatePositions();

        TweenPosition tweenPosition = gameObject.AddComponent<TweenPosition>();
        tweenPosition.onFinished.Add(completeDelegate);
        tweenPosition.from = positionOpened;
        tweenPosition.to = positionClosed;
        tweenPosition.duration = 0.15f;
    }

    private void UpdatePositions()
    {
        Vector3 windowBounds = NGUIMath.CalculateRelativeWidgetBounds(transform).size;
        // Local position converted to screen pixels and scaled by -2.
        Vector2 screeenBound = NGUIMath.ScreenToPixels(transform.localPosition, transform) * -2;

        if (!isHorizontal)
        {
            // Vertical mode: x stays at minus half the width. Open y is half the height; closed y
            // is screeenBound.y plus the full height. A 300-high window opens at y 150.
            windowOpenedX = -windowBounds.x / 2;
            windowClosedX = -windowBounds.x / 2;
            windowOpenedY = windowBounds.y / 2;
            windowClosedY = screeenBound.y + windowBounds.y;
            windowZ = transform.localPosition.z;
        }
        else
        {
            // Horizontal mode closes at half of screeenBound.x and opens 0.84 widths left of it.
            // screeenBound.x 1000 and width 400 give closed 500 and opened 164.
            windowOpenedX = screeenBound.x / 2 - windowBounds.x * 0.84f;
            windowClosedX = screeenBound.x / 2;
            windowOpenedY = screeenBound.y / 2;
            windowClosedY = screeenBound.y / 2;
            windowZ = transform.localPosition.z;
        }

        positionOpened = new Vector3(windowOpenedX, windowOpenedY, windowZ);
        positionClosed = new Vector3(windowClosedX, windowClosedY, windowZ);
    }
}

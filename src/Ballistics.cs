/*
 * Moves this object along an arc from its current position to a target, in local or world space.
 * Throw ignores calls while a flight is running. It fixes the launch angle from h and the
 * distance, then the start speed from the range formula S = V0²·sin(2α)/g. A coroutine advances
 * the flight time each frame until the horizontal distance reaches S, then snaps to the target and
 * invokes the optional callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class Ballistics : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Feeds the launch-angle formula; larger values give a steeper throw.
    /// </summary>
    public float h = 50.0f;
    public float a = 27f;
    /// <summary>
    /// Scales how fast the flight time runs: each frame adds flyingAccel·deltaTime seconds.
    /// </summary>
    public float flyingAccel = 40f;
    public float g = 9.81f;
    
    private float S;
    private float alpha;
    private float t;
    private float V0;
    private float x;
    private float curS;
    private float y;
    private float z;
    private float flyTime;

    private Vector2 R;
    private Vector3 startPos;
    private Vector3 curPos;
    private Vector3 destPos;

    private bool bLocalSpace;

    private Transform cachedTransform;

    private Action OnFlyEnded;
    #endregion


    public bool IsFlying
    {
        get;
        private set;
    }

    public void Throw(Vector3 destinationPos, bool bInLocalSpace, Action OnFlyEndedCallback = null)
    {
        if (!IsFlying)
        {
            IsFlying = true;
            OnFlyEnded = OnFlyEndedCallback;
            bLocalSpace = bInLocalSpace;
            cachedTransform = transform;

            startPos = (bLocalSpace) ? cachedTransform.localPosition : cachedTransform.position;
            destPos = destinationPos;

            // The Vector2 cast drops z, so only the x/y offset sets the distance.
            R = (Vector2)(destPos - startPos);
            S = R.magnitude;
            t = 0f;
            curS = 0f;
            curPos = new Vector3();

            // With h=50 and S=1 this gives 160000, so alpha = atan((400+400)/4) = atan(200), which
            // is nearly vertical.
            float tempSquared = 64f * (h * h) - (4f * (S + 1f) * (1f - S));
            alpha = Mathf.Atan(((8f * h) + Mathf.Sqrt(tempSquared)) / (2 * (S + 1)));
            V0 = Mathf.Sqrt(S * g / Mathf.Sin(2 * alpha));
            flyTime = 2 * V0 * Mathf.Sin(alpha) / g;

            StartCoroutine(FlyCoroutine());
        }
    }

    IEnumerator FlyCoroutine()
    {
        // When S is 0 the loop is skipped, and the object just snaps to the target after one
        // frame.
        while (curS < S)
        {
            t += flyingAccel * Time.deltaTime;
            curS = V0 * t * Mathf.Cos(alpha);

            // Overshooting S in a single step snaps to destPos instead of drawing a point past it.
            if (curS >= S)
            {
                SetObjectPosition(destPos);
                break;
            }

            x = curS * R.normalized.x;
            y = curS * R.normalized.y;
            z = V0 * t * Mathf.Sin(alpha) - g * t * t / 2;

            curPos.x = x;
            curPos.y = 0.891f * y + 0.454f * z;

            Vector3 newPos = startPos + curPos;
            SetObjectPosition(newPos);

            yield return new WaitForEndOfFrame();
        }

        // IsFlying is cleared before the callback, so the callback may call Throw again.
        yield return new WaitForEndOfFrame();
        IsFlying = false;
        SetObjectPosition(destPos);

        if (OnFlyEnded != null)
        {
            OnFlyEnded();
        }
    }

    void SetObjectPosition(Vector3 newPos)
    {
        if (bLocalSpace)
        {
            cachedTransform.localPosition = newPos;
        }
        else
        {
            cachedTransform.position = newPos;
        }
    }
}

/*
 * Base of the gem view states. Load keeps the gem data and its view for subclasses, and the other
 * hooks do nothing. TransformOut returns the same state, so a gem with no transformation keeps its
 * state.
 */
using System;
using UnityEngine;

public class BaseGemViewState
{
    public static float SCALE = 0.4f;

    public static Vector3 SCALE_VECTOR = new Vector3(SCALE, SCALE);

    protected GemData gem;

    public GemView view;

    public BaseGemViewState()
    {
    }

    public virtual void Load(GemData gem, GemView view)
    {
        this.gem = gem;
        this.view = view;
    }

    public virtual BaseGemViewState TransformOut()
    {
        return this;
    }

    public virtual void TryForceTransformIn()
    {
    }

    public virtual void ShowHint()
    {
    }

    public virtual void Blow()
    {
    }

    public virtual void Blow(Action<GameObject, Action> showPartsFunc)
    {
    }

    public virtual void Blow(Action<GameObject, Action> showPartsFunc, Action callback)
    {
    }

    public virtual void Cleanup()
    {
    }
}

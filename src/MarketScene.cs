/*
 * Scene that only passes Awake and Start on to BaseScene.
 */
using UnityEngine;

public class MarketScene : BaseScene
{
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }
}

/*
 * A scene class whose overrides only forward Awake, Start and Update to BaseScene.
 */
using UnityEngine;

public class FortuneScene : BaseScene
{

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }
}

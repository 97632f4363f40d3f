/*
 * UI class for the fortune screen; on each orientation update it calls Resize after the BaseUI
 * handler.
 */
using UnityEngine;

public class FortuneUI : BaseUI 
{

	protected override void Awake () 
	{
		base.Awake();
	}

    protected override void Start()
    {
        base.Start();
    }

    protected override void UpdateOrientation(ScreenOrientation newOrientation)
    {
        base.UpdateOrientation(newOrientation);
        Resize();
    }

    void Resize()
    {

    }
}

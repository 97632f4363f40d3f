/*
 * A notification window that, on Start, activates the portrait or landscape UI matching the screen
 * orientation and opens. Update watches for the tracked UI going inactive, switches to whichever
 * one is now active and refreshes its NotificationPanel toggles, so both layouts show the same
 * flags.
 */
using UnityEngine;

public class NotificationWindowController : WindowController
{
	private GameObject currentUI;

	protected override void Start()
    {
		showHider = true;
		base.Start();
        Load();
        Open();
	}
	
	public void Load()
	{
        orientationCurrent = Screen.orientation;

        if (orientationCurrent == ScreenOrientation.Portrait || orientationCurrent == ScreenOrientation.PortraitUpsideDown)
        {
			currentUI = uiPortrait;
			uiPortrait.SetActive(true);
			uiLandscape.SetActive(false);
		}
		else
		{
			currentUI = uiLandscape;
			uiPortrait.SetActive(false);
			uiLandscape.SetActive(true);
		}
        Reposition();
        
    }

	protected override void Update()
	{
		base.Update();

		if ((currentUI == uiLandscape && !uiLandscape.activeInHierarchy) || (currentUI == uiPortrait && !uiPortrait.activeInHierarchy))
		{
			currentUI = uiLandscape.activeInHierarchy ? uiLandscape : uiPortrait;
			currentUI.GetComponent<NotificationPanel>().UpdateTriger();
		}
	}
}

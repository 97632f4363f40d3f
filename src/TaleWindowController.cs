/*
 * Holds the portrait and landscape cards for one zone and shows the one matching the screen
 * orientation. Init fills both cards from the same zone, and Update swaps them whenever the
 * orientation changes, wrapping the swap in the splash. Play on either card opens the map at this
 * zone.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmerel.Log;

public class TaleWindowController : MonoBehaviour
{
	[SerializeField] private TaleWindowUi portraitUi;
	[SerializeField] private TaleWindowUi landscapeUi;
	
	protected ScreenOrientation orientationCurrent;
	private int zoneID;

	public void Awake()
	{
		// Unknown is a sentinel that makes the first Update apply the orientation. If the screen
		// itself reports Unknown, no change is seen and neither card is toggled.
		orientationCurrent = ScreenOrientation.Unknown;
	}

	public bool Init(ZoneLibItem zone)
	{
		zoneID = zone.id;
		
		portraitUi.Init(zone, OnPlayClick);
		// Both cards get the same zone and user data, so the landscape card's result also stands
		// for the portrait card's.
		return landscapeUi.Init(zone, OnPlayClick);
	}
	
	private void OnPlayClick()
	{
		DebugLogger.StepTracking("Navigator", string.Format("OnPlayClick {0}", zoneID));
		SceneManager.instance.ShowMap(zoneID);
	}

	void Update()
	{
		if (orientationCurrent != Screen.orientation)
		{
			orientationCurrent = Screen.orientation;
			
			SceneManager.instance.ShowSplash();

			switch (Screen.orientation)
			{
				// AutoRotation and Unknown are handled like landscape.
				case ScreenOrientation.AutoRotation:
				case ScreenOrientation.LandscapeLeft:
				case ScreenOrientation.LandscapeRight:
				case ScreenOrientation.Unknown:
				{
					landscapeUi.gameObject.SetActive(true);
					portraitUi.gameObject.SetActive(false);
					break;
				}

				case ScreenOrientation.Portrait:
				case ScreenOrientation.PortraitUpsideDown:
				{
					landscapeUi.gameObject.SetActive(false);
					portraitUi.gameObject.SetActive(true);
					break;
				}
			}

			// HideSplash leaves the splash up while the DLC error flag is set.
			SceneManager.instance.HideSplash();
		}
	}
}

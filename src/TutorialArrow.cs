/*
 * Holds one tutorial arrow object through a static instance. The constructor subscribes to
 * orientation changes, and Clear removes that handler. Show with a Rect places the arrow under the
 * active PlayPanel with a rotation; Show with a Vector3 places it under the UIRoot, scaled by
 * SceneManager's ratio. While the arrow is visible, UpdateOrientation re-applies whichever
 * placement Show last used, and Hide destroys the arrow.
 */
using UnityEngine;

public class TutorialArrow 
{
	private static readonly TutorialArrow _instance = new TutorialArrow();

	public static TutorialArrow instance
	{ get { return _instance; } }

	private GameObject arrow;
	private Rect lastRect;
	private bool isVisible;
	private Vector3 lastPosition;
	private bool lastUseVector;

	public TutorialArrow()
	{
		SceneManager.instance.onScreenOrientationChange += UpdateOrientation;
	}
	
	public void Clear()
	{
		SceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
	}

	public void UpdateOrientation(ScreenOrientation newOrientation)
	{
		if (isVisible) Resize(lastPosition, lastUseVector);
	}

	public void Show(Rect rect, int rotation)
	{
		lastRect = rect;
		lastUseVector = false;
		isVisible = true;
		PlayPanel playPanel = NGUITools.FindActive<PlayPanel>()[0]; 
		arrow = PrefabHelper.InstantiatePrefab("Tutorial/TutorialArrow2",playPanel.gameObject,true);		
		// Resize reuses lastRect to repeat this exact placement.
		arrow.transform.localPosition = new Vector3(rect.xMin, -rect.yMin, -50.0f);
		arrow.transform.Rotate(new Vector3(0, 0, rotation));		
	}

	/// <summary>
	/// useVector picks between the stored rect and newPosition; UpdateOrientation passes the saved
	/// position and mode.
	/// </summary>
	public void Resize(Vector3 newPosition = new Vector3(), bool useVector = false)
	{
		if (isVisible)
		{
			if (!useVector)
			{
				arrow.transform.localPosition = new Vector3(lastRect.xMin, -lastRect.yMin, -50.0f);
			}
			else
			{
				arrow.transform.localPosition = newPosition * SceneManager.instance.ratio;
			}
		}
	}

	public void Show(Vector3 position)
	{
		isVisible = true;
		lastPosition = position;
		lastUseVector = true;
		UIRoot uiRoot = NGUITools.FindActive<UIRoot>()[0];
		arrow = PrefabHelper.InstantiatePrefab("Tutorial/TutorialArrow",uiRoot.gameObject,true);	
		arrow.transform.localPosition = position * SceneManager.instance.ratio;
		arrow.transform.localScale = new Vector3(1,1,1);
		arrow.layer = LayerMask.NameToLayer("UI");
	}

	public void Hide()
	{
		isVisible = false;
		NGUITools.Destroy(arrow);
	}
}

/*
 * Shows an overlay of eight sprites framing a square opening at a target point. Show converts the
 * target from tk2d world space to screen pixels, rescales those pixels to UI units, destroys any
 * previous overlay and places a new one under the UIRoot's first child. HiderResize then sets the
 * eight pieces around a fixed areaSize square and stretches the side pieces across its span. Hide
 * destroys the overlay and clears the reference.
 */
using System;
using UnityEngine;

public class TutorialHider
{
	private static readonly TutorialHider _instance = new TutorialHider();

	public static TutorialHider instance
	{ get { return _instance; } }

	private GameObject hider;
	Vector3 _lastTargetPosition;
	private float areaSize = 100f;

	public void Show(Vector3 targetPosition)
	{
		if(hider != null)
		{
			NGUITools.Destroy(hider);
		}

		_lastTargetPosition = targetPosition;

		Debug.Log("Target world position is " + targetPosition);
		Vector3 targetScreenPosition = NguiHelper.Tk2dWorldPointToScreenPoint(targetPosition);
		Debug.Log("Target screen position is " + targetScreenPosition);

		UIRoot uiRoot = UnityEngine.Object.FindObjectOfType<UIRoot>();
		// The ratio converts pixels to UI units from the root's activeHeight: activeHeight 640 on
		// a 1280x720 screen gives about 0.889, a view of 1137.8 by 640.
		float ratio = ((float)uiRoot.activeHeight / (float)Screen.height);
		float width = Screen.width * ratio;
		float height = Screen.height * ratio;

		Debug.Log(string.Format("View width = {0}, height = {1}, ratio = {2}", width, height, ratio));

		targetScreenPosition *= ratio;

		hider = PrefabHelper.InstantiatePrefab("Tutorial/TutorialHider2", uiRoot.transform.GetChild(0).gameObject, true);
		// Positions are measured from the view centre: the screen centre (640, 360) scales to
		// (568.9, 320) and lands at local (0, 0).
		hider.transform.localPosition = new Vector3(-width / 2 + targetScreenPosition.x, -height / 2 + targetScreenPosition.y, 0);
		hider.transform.localScale = Vector3.one;

		hider.layer = LayerMask.NameToLayer("UI");
		HiderResize();

	}

	/// <summary>
	/// rect is in PlayPanel space with y growing downward; the hole is put over its centre.
	/// </summary>
	public void Show(Rect rect)
	{
		Show(PlayPanel.instance.transform.TransformPoint(new Vector3(rect.x + rect.width / 2, -(rect.y + rect.height / 2), 0)));
	}

	public void Hide()
	{
		NGUITools.Destroy(hider);
		// Clearing the reference makes the next Show skip its destroy step.
		hider = null;
	}

	public void Clear()
	{
		Hide();
	}

	/// <summary>
	/// The eight pieces sit at the corners of an areaSize square centred on the overlay, at ±50
	/// units with the default of 100.
	/// </summary>
	private void HiderResize()
	{
		tk2dSprite leftTksprite = hider.transform.Find("LeftTexture").GetComponent<tk2dSprite>();
		leftTksprite.transform.localPosition = new Vector3(-areaSize / 2, areaSize / 2, 0);

		tk2dSprite rightTksprite = hider.transform.Find("RightTexture").GetComponent<tk2dSprite>();
		rightTksprite.transform.localPosition = new Vector3(areaSize / 2, areaSize / 2, 0);

		tk2dSprite topTksprite = hider.transform.Find("TopTexture").GetComponent<tk2dSprite>();
		topTksprite.transform.localPosition = new Vector3(-areaSize / 2, areaSize / 2, 0);

		tk2dSprite bottomTksprite = hider.transform.Find("BottomTexture").GetComponent<tk2dSprite>();
		bottomTksprite.transform.localPosition = new Vector3(-areaSize / 2, -areaSize / 2, 0);

		tk2dSprite topLeftTksprite = hider.transform.Find("TopLeftTexture").GetComponent<tk2dSprite>();
		topLeftTksprite.transform.localPosition = new Vector3(-areaSize / 2, areaSize / 2, 0);

		tk2dSprite topRightTksprite = hider.transform.Find("TopRightTexture").GetComponent<tk2dSprite>();
		topRightTksprite.transform.localPosition = new Vector3(areaSize / 2, areaSize / 2, 0);

		tk2dSprite bottomLeftTksprite = hider.transform.Find("BottomLeftTexture").GetComponent<tk2dSprite>();
		bottomLeftTksprite.transform.localPosition = new Vector3(-areaSize / 2, -areaSize / 2, 0);

		tk2dSprite bottomRightTksprite = hider.transform.Find("BottomRightTexture").GetComponent<tk2dSprite>();
		bottomRightTksprite.transform.localPosition = new Vector3(areaSize / 2, -areaSize / 2, 0);

		// Each side is scaled to span the square: the 100-unit gap between its paired pieces
		// divided by the sprite's bounds, so a sprite 20 units tall gets a vertical scale of 5;
		// the other axis is fixed at 10.
		float scale = (leftTksprite.transform.localPosition.y - bottomLeftTksprite.transform.localPosition.y) / leftTksprite.CurrentSprite.GetBounds().size.y;
		leftTksprite.scale = new Vector3(10f, System.Math.Abs(scale));

		scale = (rightTksprite.transform.localPosition.y - bottomRightTksprite.transform.localPosition.y) / rightTksprite.CurrentSprite.GetBounds().size.y;
		rightTksprite.scale = new Vector3(10f, System.Math.Abs(scale));

		// Here the difference is -50 - 50 = -100, so Abs keeps the scale positive.
		scale = (topTksprite.transform.localPosition.x - topRightTksprite.transform.localPosition.x) / topTksprite.CurrentSprite.GetBounds().size.x;
		topTksprite.scale = new Vector3(System.Math.Abs(scale), 10f);

		scale = (bottomTksprite.transform.localPosition.x - bottomRightTksprite.transform.localPosition.x) / bottomTksprite.CurrentSprite.GetBounds().size.x;
		bottomTksprite.scale = new Vector3(System.Math.Abs(scale), 10f);
	}
}

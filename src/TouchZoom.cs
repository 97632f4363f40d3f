/*
 * Turns two-finger pinches into a target zoom, clamped between minScale and an
 * orientation-dependent maximum, and eases the tk2d camera's ZoomFactor toward it each frame. The
 * easing pauses while TouchMove.ortographSizeReset is false, so TouchMove's zoom-back animation is
 * not overridden.
 */
using UnityEngine;

public class TouchZoom : MonoBehaviour 
{
	public tk2dCamera selectedCamera;
	public static bool touchAvailable;
	public static bool firstZoom;
	public static float minScale;
	public float tk2dCamSpeed = 0.005f;

	[Range(0.0f,5.0f)]
	public float maxScaleLandscape = 1.5f;

	[Range(0.0f,5.0f)]
	public float maxScalePortrait  = 2.5f; 
	private static float _maxScalePortrait;

	public static float tempZoomFactor;

	public  bool       editorMode = true;
	public static bool zoomPhase  = false;

	void Update () 
	{ 
		if(touchAvailable)
		{
			// ZOOM
			if(Input.touchCount == 2) 
			{
				zoomPhase = true;
				// Store both touches.
				Touch touchZero = Input.GetTouch(0);
				Touch touchOne  = Input.GetTouch(1);
				 
				// Find the position in the previous frame of each touch.
				Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
				Vector2 touchOnePrevPos  = touchOne.position - touchOne.deltaPosition;
					
				// Find the magnitude of the vector (the distance) between the touches in each frame.
				float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
				float touchDeltaMag     = (touchZero.position - touchOne.position).magnitude;
				
				// Find the difference in the distances between each frame.
				float deltaMagnitudeDiff =  prevTouchDeltaMag - touchDeltaMag;
				// Spreading the fingers makes the difference negative and raises the target:
				// moving from 300 to 340 pixels apart adds 40 × 0.005 = 0.2.
				tempZoomFactor    = tempZoomFactor - deltaMagnitudeDiff * tk2dCamSpeed;
		
				// Clamp camera size
				if(Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
				{
					tempZoomFactor    = Mathf.Clamp(tempZoomFactor, minScale, maxScalePortrait);
				}
				else
				{
					tempZoomFactor    = Mathf.Clamp(tempZoomFactor, minScale, maxScaleLandscape);
				}
			}
			else
			{
				zoomPhase = false;
			}
			if(tempZoomFactor != selectedCamera.ZoomFactor && TouchMove.ortographSizeReset)
			{
				// Lerp with deltaTime * 10 closes part of the remaining gap each frame rather than
				// jumping.
				selectedCamera.ZoomFactor = Mathf.Lerp(selectedCamera.ZoomFactor, tempZoomFactor, Time.deltaTime * 10f);
			}
		}
	}

	/// <summary>
	/// Called after the camera is fitted; it takes the current zoom as both the minimum and the
	/// target, and caches the portrait maximum for GetMaxScale.
	/// </summary>
	public void Refresh()
	{
		_maxScalePortrait  = maxScalePortrait;
		minScale           = selectedCamera.ZoomFactor;
		tempZoomFactor     = minScale;
	}

	public static float GetMaxScale()
	{
		return _maxScalePortrait;
	}
}

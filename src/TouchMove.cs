/*
 * Pans and bounds the tk2d camera for a map view and drives its return to a fitted default zoom.
 * On enable and on orientation change it computes the zoom at which a fixed map height fills the
 * screen between two UI panels, and stores it as defaultCamSize and, through TouchZoom, as the
 * pinch minimum. Each frame, while limitVector is set, a one-finger drag moves the camera, the
 * position is clamped to zoom-dependent bounds, and any pending zoom reset is animated. Statics
 * are shared with TouchZoom: zoomPhase blocks dragging, and ortographSizeReset decides whether
 * TouchZoom or this class drives the zoom.
 */
using UnityEngine;
using GarmeRel;

[DebugBuild("Zoom", version = 1.11)]
public class TouchMove : MonoBehaviour
{
	public static bool   touchAvailable = false;
	public   float   smoothCamSize = 20f;
	public   bool    lerpZoom = true;
	public   bool	 debugMode = true;
	public   bool     editorMode = true;

	private  Vector3 touchVelocity = Vector3.zero;
	private  Color   camBColor = Color.blue;
	private  Color   camBOColor = Color.yellow;

	public const   string TK2D_CAMERA = "tk2dCamera";
	public static  Vector3 startPos = Vector3.zero;

	/// <summary>
	/// These timing fields are static because ResetCam is static, so double-tap detection is shared
	/// across instances.
	/// </summary>
	public static bool movePhase = false;
	private static float timeBetweenDoubleTap = 0f;
	private static float timePrevTap = 0f;
	private static float timeCurrentTap = 0f;
	private static bool  firstTapDone = false;
	/// <summary>
	/// False while a zoom-back animation runs; TouchZoom leaves the camera zoom alone until this is
	/// true again.
	/// </summary>
	public static bool   ortographSizeReset = true;

	private Vector3 lastTouchPosition = Vector3.zero;
	private Vector3 limCamPos;
	private const float OFFSET = 110f;
	private float scaleUI = 1f;

	public static GameObject CamGO;
	private Vector3 defaultCamPos;
	public static tk2dCamera tk2dCam;
	public static float defaultCamSize;

	private const float doubleTapSpeedReg = 0.25f;
	private int   bottomCamPos;
	private float tempMinZoomL;
	private float tempMinZoomP;
	private float tempStartZF;
	private float tempStartExtP;
	private float tempStartExtL;
	private UICamera CameraPanel;
	private float twoPanelHeight;
	private float mapHeight;
	public static float ActiveHeight = 0f;

	/// <summary>
	/// Null disables all per-frame work in Update; its x, doubled, sets the width the camera may
	/// pan across.
	/// </summary>
	public static Vector2? limitVector;

	void Awake()
	{
		CamGO   = GameObject.Find(TK2D_CAMERA);
		tk2dCam = CamGO.GetComponent<tk2dCamera>();
	}

	void OnEnable()
	{
		SceneManager.instance.onScreenOrientationChange += ScaleToFit;
		tempStartZF      = tk2dCam.ZoomFactor;
		scaleUI          = GameObject.Find("UI Root").transform.localScale.x*ScalePanel();
		CameraPanel      = GameObject.Find("Camera").GetComponent<UICamera>(); //camera UI
		Vector3 pointFrom = CameraPanel.GetComponent<Camera>().WorldToScreenPoint(new Vector3(0f,0f,0f));
		Vector3 pointTo   = CameraPanel.GetComponent<Camera>().WorldToScreenPoint(new Vector3(0f,78f*scaleUI,0f));
		// Panel height in pixels, doubled to reserve room for two panels of that height.
		twoPanelHeight    = Mathf.Abs(pointTo.y - pointFrom.y)*2f;
		// Calculate tk2dCamera ZoomFactor
		pointFrom = tk2dCam.GetComponent<Camera>().WorldToScreenPoint(new Vector3(0f,0f,0f));
		pointTo   = tk2dCam.GetComponent<Camera>().WorldToScreenPoint(new Vector3(0f,620f/tk2dCam.ZoomFactor,0f));	
		mapHeight = Mathf.Abs(pointTo.y - pointFrom.y);
		// Example: Screen.height 1000, twoPanelHeight 200 and mapHeight 400 give a zoom of 2,
		// which fits the map span into the 800 pixels left over.
		float tmpZoom = ((float)Screen.height - twoPanelHeight) / mapHeight;
		tempMinZoomL    = tmpZoom;
		tempStartExtL   = tk2dCam.ScreenExtents.height;
		tk2dCam.ZoomFactor = tmpZoom;
		tk2dCam.UpdateCameraMatrix();
		defaultCamSize = tk2dCam.ZoomFactor;
		// Refresh must follow the new ZoomFactor, since it reads that value as TouchZoom's minimum
		// and starting target.
		tk2dCam.GetComponent<TouchZoom>().Refresh();
		SceneManager.OnChanging = false;
	}

	void OnDisable()
	{
		 SceneManager.instance.onScreenOrientationChange -= ScaleToFit;
		tempMinZoomL  = 0f;
		tempMinZoomP  = 0f;
		tempStartExtL = 0f;
		tempStartExtP = 0f;
		// Restores the zoom captured at enable time.
		tk2dCam.ZoomFactor = tempStartZF;
		tk2dCam.UpdateCameraMatrix();
	}

	/// <summary>
	/// Example: a width of 320 gives 0.45, 800 gives 1, and 1440 gives 1.5.
	/// </summary>
	private float ScalePanel()
	{
		if(Screen.width <= 320)
		{
			return 0.45f;
		}
		if(Screen.width < 640)
		{
			return 0.75f;
		}
		if(Screen.width > 1280)
		{
			return 1.5f;
		}
		return 1f;
	}

	private Vector3 GetWorldPoint(Vector2 screenPoint)
	{
		RaycastHit hit;
		// When the ray hits no collider, the default hit leaves point at Vector3.zero.
		Physics.Raycast(GetComponent<Camera>().ScreenPointToRay(screenPoint), out hit);
		return hit.point;
	}

	// Update is called once per frame
	void Update () 
	{
		if(limitVector != null)
		{	
			if(touchAvailable)
			{
				// Move
				if(Input.touchCount == 1)
				{
					if(Input.GetTouch(0).phase == TouchPhase.Began && !TouchZoom.zoomPhase)
					{
						lastTouchPosition = GetWorldPoint(Input.GetTouch(0).position);
					}
				}
				if(Input.touchCount == 1)
				{
					if(Input.GetTouch(0).phase == TouchPhase.Moved && !TouchZoom.zoomPhase)
					{
						movePhase = true;
						// Translating by the negative world delta keeps the same map point under
						// the finger; the point is sampled again after the move because the camera
						// has shifted.
						var delta = GetWorldPoint(Input.GetTouch(0).position) - lastTouchPosition;
						transform.Translate(-delta.x, -delta.y, 0);
						lastTouchPosition = GetWorldPoint(Input.GetTouch(0).position);
					}
				}
				if(Input.touchCount == 1)
				{
					if(Input.GetTouch(0).phase == TouchPhase.Ended)
					{
						movePhase = false;
					}
				}
				// Stop move with auto reset
				if(Input.touchCount == 1)
				{
					if(Input.GetTouch(0).phase == TouchPhase.Ended)
					{
						// Each single-finger release counts as a tap for double-tap detection in
						// ResetCam.
						ResetCam();
					}
				}
				// END Move
			}
			float tmp;

			// The vertical bounds sit symmetric around -310, with a half-range that grows with
			// zoom. At ZoomFactor 2 and default 1 the half-range is floor(155) = 155, giving
			// [-465, -155]. At the default zoom both bounds are -310, so y is fixed.
			float C3Y   = -310f + Mathf.Floor(310f * (tk2dCam.ZoomFactor - defaultCamSize)/tk2dCam.ZoomFactor);
			float C4Y   = -310f - Mathf.Floor(310f * (tk2dCam.ZoomFactor - defaultCamSize)/tk2dCam.ZoomFactor);
			// Above the default zoom C3Y comes out larger, as in the example, so the swap puts the
			// smaller bound first for Mathf.Clamp.
			if(C3Y > C4Y)
			{
				tmp = C3Y;
				C3Y = C4Y;
				C4Y = tmp;
			}

			float right_max_position  = MapScene.initPos.x + tk2dCam.ScreenExtents.width*0.5f;
			float left_max_position   = MapScene.initPos.x + ((float)limitVector.Value.x*2f - tk2dCam.ScreenExtents.width*0.5f);

			limCamPos   = CamGO.transform.position;   

			limCamPos.x         = Mathf.Clamp(CamGO.transform.position.x, right_max_position, left_max_position);
			limCamPos.y         = Mathf.Clamp(CamGO.transform.position.y, C3Y, C4Y);

			CamGO.transform.position = limCamPos;

			if(!ortographSizeReset && tk2dCam.ZoomFactor != defaultCamSize)
			{
				if(!lerpZoom)
				{
					tk2dCam.ZoomFactor    = defaultCamSize;
					TouchZoom.tempZoomFactor = tk2dCam.ZoomFactor;
					ortographSizeReset    = true;
				}
				else
				{
					// Eases toward the default; once within 0.085 above it, the zoom snaps,
					// TouchZoom's target is aligned and the reset ends.
					tk2dCam.ZoomFactor    = Mathf.Lerp(tk2dCam.ZoomFactor, defaultCamSize, Time.deltaTime * smoothCamSize);
					if(tk2dCam.ZoomFactor < (defaultCamSize + 0.085f))
					{
						tk2dCam.ZoomFactor    = defaultCamSize;
						TouchZoom.tempZoomFactor = tk2dCam.ZoomFactor;
						ortographSizeReset    = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// firstTapDone flips on every call, so calls alternately stamp timePrevTap and timeCurrentTap,
	/// and each tap is compared with the one before. The very first tap cannot trigger because
	/// timeCurrentTap is still zero. Example: taps at 10.0 and 10.2 give 0.2, under 0.25, which
	/// starts the zoom-back if zoomed; a third tap at 12.0 gives 1.8 and does nothing. Mathf.Abs
	/// covers either stamp being the later one.
	/// </summary>
	public static void ResetCam()
	{
		
		if(firstTapDone == false)
		{
			timePrevTap =  Time.time;
		}else
		{
			timeCurrentTap = Time.time;
		}
		// If not zero
		if(timePrevTap != 0 && timeCurrentTap != 0)
		{
			timeBetweenDoubleTap  = timeCurrentTap - timePrevTap;
			timeBetweenDoubleTap  = Mathf.Abs(timeBetweenDoubleTap);

			if(timeBetweenDoubleTap < doubleTapSpeedReg && tk2dCam.ZoomFactor != defaultCamSize)
			{
				Debug.Log("Return to default scale");
				TouchZoom.tempZoomFactor  = tk2dCam.ZoomFactor;
				ortographSizeReset        = false;
			}
		}
		firstTapDone = !firstTapDone;
	}

	/// <summary>
	/// Restores only x, to the position recorded by FocusOn.
	/// </summary>
	private static void ResetCamPos()
	{
		var pos = CamGO.transform.position;
		pos.x            = startPos.x;
		CamGO.transform.position = pos;
	}

	// update layout on screen orientation change
	void ScaleToFit(ScreenOrientation newOrientation)
	{
		Debug.Log("SCALE TO FIT");
		tempStartZF      = tk2dCam.ZoomFactor;
		tk2dCam.UpdateCameraMatrix();
		float tmpZoom = 0f;
		scaleUI      = GameObject.Find("UI Root").transform.localScale.x*ScalePanel();
		CameraPanel  = GameObject.Find("Camera").GetComponent<UICamera>(); //camera UI
		Vector3 pointFrom = CameraPanel.GetComponent<Camera>().WorldToScreenPoint(new Vector3(0f,0f,0f));
		Vector3 pointTo   = CameraPanel.GetComponent<Camera>().WorldToScreenPoint(new Vector3(0f,80f*scaleUI,0f));
		twoPanelHeight    = Mathf.Abs(pointTo.y - pointFrom.y)*2f;
		// Calculate tk2dCamera ZoomFactor
		pointFrom = tk2dCam.GetComponent<Camera>().WorldToScreenPoint(new Vector3(0f,0f,0f));
		pointTo   = tk2dCam.GetComponent<Camera>().WorldToScreenPoint(new Vector3(0f,620f/tk2dCam.ZoomFactor,0f));	
		mapHeight = Mathf.Abs(pointTo.y - pointFrom.y);
		tmpZoom = ((float)Screen.height - twoPanelHeight) / mapHeight;	

		tk2dCam.ZoomFactor = tmpZoom;
		// The refitted zoom also becomes the new pinch minimum and default, and as it is
		// already reached ortographSizeReset is set.
		TouchZoom.minScale = tmpZoom;
		defaultCamSize     = tmpZoom;
		TouchZoom.tempZoomFactor = tmpZoom;
		ortographSizeReset = true;
		SceneManager.OnChanging = false;
	}

	/// <summary>
	/// Starts the same zoom-back as a double tap, re-centring x on startPos first; does nothing at
	/// the default zoom.
	/// </summary>
	public static void ZoomOut()
	{
		if(tk2dCam.ZoomFactor != defaultCamSize)
		{
			Debug.Log("Return to default scale");
			ResetCamPos();
			TouchZoom.tempZoomFactor  = tk2dCam.ZoomFactor;
			ortographSizeReset        = false;
		}
	}

	public static void FocusOn(Vector2 objectPosition)
	{
		var pos = CamGO.transform.localPosition;
		pos.x            = objectPosition.x;
		pos.y            = objectPosition.y;
		CamGO.transform.localPosition = pos;
		// startPos is recorded in world space after the local move, for later use by ResetCamPos.
		startPos         = CamGO.transform.position;
	}
}

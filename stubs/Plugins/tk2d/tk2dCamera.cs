// Stand-in for 2D Toolkit 2: tk2dCamera (one world unit per screen pixel at zoom 1; drives the Camera's orthographic size).
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	static tk2dCamera inst;

	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;
	[SerializeField] float mZoomFactor = 1f;

	public static tk2dCamera Instance
	{
		get
		{
			if (inst == null) inst = Object.FindObjectOfType<tk2dCamera>();
			return inst;
		}
	}

	public float ZoomFactor { get { return mZoomFactor; } set { mZoomFactor = Mathf.Max(0.001f, value); } }

	public Camera ScreenCamera { get { return GetComponent<Camera>(); } }

	public Vector2 TargetResolution { get { return new Vector2(Screen.width, Screen.height); } }
	public Vector2 NativeResolution { get { return new Vector2(nativeResolutionWidth, nativeResolutionHeight); } }

	// The visible area in world units, centred on the camera.
	public Rect ScreenExtents
	{
		get
		{
			Vector2 size = TargetResolution / mZoomFactor;
			return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
		}
	}

	// World units per pixel.
	public float GetSizeAtDistance(float distance) { return 1f / mZoomFactor; }

	protected virtual void Awake()
	{
		if (inst == null) inst = this;
		if (GetComponent<Camera>() == null) gameObject.AddComponent<Camera>();
		UpdateCameraMatrix();
	}

	protected virtual void OnDestroy()
	{
		if (inst == this) inst = null;
	}

	public void UpdateCameraMatrix()
	{
		Camera cam = GetComponent<Camera>();
		if (cam == null) return;
		cam.orthographic = true;
		cam.orthographicSize = TargetResolution.y * 0.5f / mZoomFactor;
	}
}

/*
 * Persistent overlay that shows only in debug builds. It draws a draggable "DEBUG" window scaled
 * from a design resolution, and that window toggles debug widget prefabs. Each frame Update
 * instantiates every active widget that doesn't yet exist, once a one-finger touch has begun. It
 * destroys inactive widgets it finds by prefab name. OnGUI recomputes the public static ratioX and
 * ratioY on every GUI pass before it draws the window.
 */
using System;
using UnityEngine;

public class HUDMenu : MonoBehaviour
{
	public Vector2 targetResolution = new Vector2(960f, 640f);

	public HUDComponents[] hudWidgets;

	public float toolbarScale = 1.4f;

	public GUISkin menuSkin;

	private Rect menuWindowRect;

	[HideInInspector]
	public static float ratioX;

	[HideInInspector]
	public static float ratioY;

	private bool showMenu;

	private static HUDMenu _instance;

	/// <summary>
	/// Never reset once set, so after the first touch begins, widgets follow their toggles from
	/// then on.
	/// </summary>
	private bool firstTouchDone;

	private HUDMenu()
	{
	}

	public static HUDMenu Instance
	{
		get
		{
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		if (!Debug.isDebugBuild)
		{
			base.gameObject.SetActive(false);
		}
		// Initial height gives each widget one row. DoMyWindow resizes the window on every pass.
		menuWindowRect = new Rect(10f, 60f, 120f, (menuSkin.toggle.fixedHeight + 10f) * (float)hudWidgets.Length);
	}

	private void Update()
	{
		if (!firstTouchDone && Input.touchCount == 1)
		{
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Began)
			{
				firstTouchDone = true;
			}
		}
		foreach (HUDComponents hUDComponents in hudWidgets)
		{
			if (hUDComponents.isActive && firstTouchDone)
			{
				// Called every frame, but OpenWidget creates an instance only when no object with
				// the prefab's name exists.
				OpenWidget(hUDComponents.prefab);
			}
			else if (GameObject.Find(hUDComponents.prefab.name))
			{
				UnityEngine.Object.Destroy(GameObject.Find(hUDComponents.prefab.name));
			}
		}
	}

	private void OpenWidget(Transform prefab)
	{
		if (!GameObject.Find(prefab.name))
		{
			Transform transform = UnityEngine.Object.Instantiate(prefab) as Transform;
			// Instantiate appends "(Clone)" to the name, and resetting it keeps the name-based
			// Find and Destroy lookups working.
			transform.name = prefab.name;
			// EventRecorder stays at the scene root instead of becoming a child of this persistent
			// object.
			if (prefab.name != "EventRecorder")
			{
				transform.transform.parent = base.transform;
			}
		}
	}

	private void OnGUI()
	{
		ratioX = (float)Screen.width / targetResolution.x;
		ratioY = (float)Screen.height / targetResolution.y;
		// Example: on a 1920x1280 screen both ratios are 2, so with toolbarScale 1.4 the GUI draws
		// at 2.8 times its design size.
		GUI.matrix = Matrix4x4.TRS(new Vector3(0f, 0f, 0f), Quaternion.identity, new Vector3(ratioX, ratioY, 1f) * toolbarScale);
		menuWindowRect = GUI.Window(0, menuWindowRect, DoMyWindow, string.Empty, menuSkin.window);
	}

	private void DoMyWindow(int windowID)
	{
		// Collapsed, the window keeps two rows. Expanded, it has one row per widget plus the
		// button. With 3 widgets and toggle fixedHeight 30, the height is 40 × 4 = 160.
		int rows = 2;
		if (GUILayout.Button("DEBUG", menuSkin.button))
		{
			showMenu = !showMenu;
		}
		if (showMenu)
		{
			rows = hudWidgets.Length + 1;
			for (int i = 0; i < hudWidgets.Length; i++)
			{
				hudWidgets[i].isActive = GUILayout.Toggle(hudWidgets[i].isActive, hudWidgets[i].button_name, menuSkin.toggle);
			}
		}
		menuWindowRect.height = (menuSkin.toggle.fixedHeight + 10f) * (float)rows;
		GUI.DragWindow();
	}

	public Rect Scale(Rect rect, float scaleFactor)
	{
		return new Rect(rect.x * scaleFactor, rect.y * scaleFactor, rect.width * scaleFactor, rect.height * scaleFactor);
	}

	public int Scale(int ratio)
	{
		int result = ratio;
		try
		{
			// Integer division of the shorter screen side, so a 640x960 screen with ratio 10 gives
			// 64. A ratio of 0 throws, is caught, and returns 0.
			result = Mathf.Min(Screen.height, Screen.width) / ratio;
			return result;
		}
		catch (DivideByZeroException ex)
		{
			Debug.Log("Division by zero : " + ex.Message);
			return result;
		}
	}

	public bool isTablet()
	{
		// Example: 1536x2048 at 264 dpi is about 5.8 by 7.8 inches, a 9.7-inch diagonal, which
		// counts as a tablet. If dpi reads 0, the float division gives infinity and the result is
		// true.
		float widthInches = (float)Screen.width / Screen.dpi;
		float heightInches = (float)Screen.height / Screen.dpi;
		double diagonalInches = Mathf.Sqrt(Mathf.Pow(widthInches, 2f) + Mathf.Pow(heightInches, 2f));
		if (diagonalInches >= 6.0)
		{
			return true;
		}
		return false;
	}

	public void HideMenuItems()
	{
		showMenu = false;
	}
}

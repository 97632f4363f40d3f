/*
 * Shows an IMGUI window that lists stored log entries, colored by log type, with a fullscreen
 * toggle, a clear button and a settings page for dragging, auto-clear and collapsing duplicates.
 * Start places the window from anchor and from winSize scaled by the screen aspect. Each OnGUI
 * call draws the window through GUILayout.Window and keeps the rectangle it returns, clamped to
 * the screen when limitMoveByScreen is set. ConsoleLog appends an entry and has the parameter list
 * of Unity's Application.LogCallback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MobileConsole : MonoBehaviour
{
	private const float version = 0.02f;

	public enum Anchor
	{
		Top = 0,
		TopLeft = 1,
		TopRight = 2,
		Left = 3,
		Right = 4,
		Center = 5,
		BottomLeft = 6,
		Bottom = 7,
		BottomRight = 8
	}

	[System.Serializable]
	public class OutputColor
	{
		public Color Log = Color.white;
		public Color Warning = Color.yellow;
		public Color Error = Color.red;
	}

	public Anchor anchor;

	public OutputColor outputColor;

	/// <summary>
	/// Start multiplies both components by width/height. Example: (400, 300) on a 1920x1080 screen
	/// gives about 711 x 533.
	/// </summary>
	public Vector2 winSize = Vector2.zero;
	public bool limitMoveByScreen = true;
	Rect consoleRect;

	List<logStruct> logResults = new List<logStruct>();
	Vector2 scrollPos;

	float deviceAspect = 1;
	/// <summary>
	/// Fixed ID that IMGUI uses to tell this window apart from one frame to the next.
	/// </summary>
	const int windowID = 5456;

	Color logColor;

	bool isFullScreen = false;
	bool isSettingsRun = false;
	bool collapseLog = false;
	bool autoClearLog = false;


	private struct logStruct
	{
		public string message;
		public string stackTrace;
		public LogType type;
	}

	string resizeLabel = "FullScreen";
	string settingsLabel = "Settings";
	bool draggableConsole = true;

	/// <summary>
	/// Window rectangle saved when going fullscreen and restored by Minimize.
	/// </summary>
	Rect tempMinimizeRect;

	/// <summary>
	/// Holds either logResults itself or a collapsed copy, rebuilt on every draw.
	/// </summary>
	List<logStruct> resLogList = new List<logStruct>();

	public GUIStyle scrollViewStyle;
	public GUIStyle buttonStyle;
	public GUISkin consoleSkin;

	void Start()
	{
		deviceAspect = (float)Screen.width / Screen.height;
		consoleRect = AlignmentAnchor(winSize.x * deviceAspect, winSize.y * deviceAspect);
		buttonStyle.fontSize = 30;
	}

	void Update()
	{
		// Checked every frame, so the whole list is dropped once it reaches 1000 entries.
		if (autoClearLog && logResults.Count > 999)
		{
			logResults.Clear();
		}
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{
		
	}

	void ConsoleLog(string logString, string stackTrace, LogType type)
	{
		logStruct log = new logStruct();
		log.message = logString;
		log.stackTrace = stackTrace;
		log.type = type;

		logResults.Add(log);
	}

	void OnGUI()
	{
		if (limitMoveByScreen)
		{
			// GUILayout.Window returns the rectangle after dragging or layout, so storing it keeps
			// the window where the user left it.
			consoleRect = ClampByRect(GUILayout.Window(windowID, consoleRect, ConsoleWindow, "MobileConsole v." + version.ToString(),null));
		}
		else
		{
			consoleRect = GUILayout.Window(windowID, consoleRect, ConsoleWindow, "MobileConsole v." + version.ToString(), null);
		}
	}

	void ConsoleWindow(int winID)
	{
		if (GUILayout.Button(resizeLabel, buttonStyle, null))
		{
			if (!isFullScreen)
			{
				tempMinimizeRect = consoleRect;
				consoleRect = new Rect(0, 0, Screen.width, Screen.height);
				resizeLabel = "Minimize";
			}
			else
			{
				consoleRect = tempMinimizeRect;
				resizeLabel = "FullScreen";
			}
			isFullScreen = !isFullScreen;
		}

		// Because of the && order, the Settings button exists only in fullscreen and only while
		// settings are closed.
		if (isFullScreen && !isSettingsRun && GUILayout.Button(settingsLabel, buttonStyle, null))
		{
			isSettingsRun = true;
		}

		if (!isSettingsRun)
		{
			scrollPos = GUILayout.BeginScrollView(scrollPos, scrollViewStyle);

			if (collapseLog)
			{
				resLogList = Collapse(logResults);
			}
			else
			{
				resLogList = logResults;
			}

			foreach (var log in resLogList)
			{
				switch (log.type)
				{
					case LogType.Log:
						logColor = outputColor.Log;
						break;
					case LogType.Assert:
						logColor = Color.magenta;
						break;
					case LogType.Error:
						logColor = outputColor.Error;
						break;
					case LogType.Exception:
						logColor = outputColor.Error;
						break;
					case LogType.Warning:
						logColor = outputColor.Warning;
						break;
					default:
						logColor = Color.white;
						break;
				}

				// The color is set per entry before its label and reset to white after the loop,
				// so the buttons are not tinted.
				GUI.contentColor = logColor;
				GUILayout.Label(log.message, null);
			}

			GUILayout.EndScrollView();

			GUI.contentColor = Color.white;

			GUILayout.BeginHorizontal(null);
			if (GUILayout.Button("Clear", buttonStyle, null))
			{
				if (logResults.Count > 0)
				{
					logResults.Clear();
				}
			}

			GUILayout.EndHorizontal();
		}
		else
		{
			if (GUILayout.Button("OK", buttonStyle, null))
			{
				isSettingsRun = false;
			}

			GUILayout.Space(30);

			draggableConsole = GUILayout.Toggle(draggableConsole, "Enable console drag", consoleSkin.toggle, null);
			autoClearLog = GUILayout.Toggle(autoClearLog, "Auto Clear", consoleSkin.toggle, null);
			collapseLog = GUILayout.Toggle(collapseLog, "Collapse", consoleSkin.toggle, null);

			GUILayout.Label(">>> In develop <<<", null);
		}

		// Dragging uses a 1000 by 100 strip at the top of the window and is turned off in
		// fullscreen.
		if (draggableConsole && !isFullScreen)
		{
			GUI.DragWindow(new Rect(0, 0, 1000f, 100));
		}
	}

	/// <summary>
	/// Places a width x height rectangle at the chosen screen edge or at the center. Example:
	/// Center on 1920x1080 with 711 x 533 gives x 604.5, y 273.5. Values outside the enum give an
	/// empty rectangle at the origin.
	/// </summary>
	public Rect AlignmentAnchor(float width, float height)
	{
		Rect output;

		switch (anchor)
		{
			case Anchor.TopLeft:
				output = new Rect(0, 0, width, height);
				break;
			case Anchor.Top:
				output = new Rect((Screen.width - width) / 2, 0, width, height);
				break;
			case Anchor.TopRight:
				output = new Rect(Screen.width - width, 0, width, height);
				break;
			case Anchor.Left:
				output = new Rect(0, (Screen.height - height) / 2, width, height);
				break;
			case Anchor.Center:
				output = new Rect((Screen.width - width) / 2, (Screen.height - height) / 2, width, height);
				break;
			case Anchor.Right:
				output = new Rect(Screen.width - width, (Screen.height - height) / 2, width, height);
				break;
			case Anchor.BottomLeft:
				output = new Rect(0, Screen.height - height, width, height);
				break;
			case Anchor.Bottom:
				output = new Rect((Screen.width - width) / 2, Screen.height - height, width, height);
				break;
			case Anchor.BottomRight:
				output = new Rect(Screen.width - width, Screen.height - height, width, height);
				break;
			default:
				output = new Rect(0,0,0,0);
				break;
		}

		return output;
	}

	/// <summary>
	/// Keeps the whole window on screen when it fits. Example: a width of 711 on a 1920-wide screen
	/// limits x to 0..1209.
	/// </summary>
	Rect ClampByRect(Rect rect)
	{
		rect.x = Mathf.Clamp(rect.x, 0, Screen.width - rect.width);
		rect.y = Mathf.Clamp(rect.y, 0, Screen.height - rect.height);

		return rect;
	}

	// Simple collapse
	static List<logStruct> Collapse(List<logStruct> fullList)
	{
		List<logStruct> output = new List<logStruct>();

		// Default struct equality compares message, stackTrace and type, so only exact repeats
		// merge; first occurrences keep their order.
		IEnumerable<logStruct> collapseList = fullList.Distinct();
		output = collapseList.ToList();

		return output;
	}

	/// <summary>
	/// Computes the diagonal in inches from pixel size over dpi, and 6 or more counts as a tablet.
	/// Example: 1080x1920 at 440 dpi is about 5 inches, so the result is false. A dpi of 0 gives an
	/// infinite size and returns true.
	/// </summary>
	bool isTablet()
	{
		float screenWidth = Screen.width / Screen.dpi;
		float screenHeight = Screen.height / Screen.dpi;
		double screenInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

		if (screenInches >= 6.0)
			return true;

		return false;
	}
}

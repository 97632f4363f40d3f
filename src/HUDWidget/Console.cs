/*
 * In-game log console shown only in debug builds. It records every Unity log message from the log
 * callback into logResults and draws them in a draggable IMGUI window, coloured by type. Error
 * entries also show their stack trace. The window switches between minimized, normal and
 * full-screen modes, and full screen offers a settings page of toggles that replaces the log view.
 * The window is placed by AlignmentAnchor and, when limitMoveByScreen is set, clamped to the
 * screen on every pass. A Copy button appears in full screen only after ListenCopyEvent detects a
 * quick double click inside the window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Garmerel.Native.Crossplatform;

namespace HUDWidget{

	public class Console : MonoBehaviour {

		const float version = 0.02f;

		const int windowID = 5456;

		HUDMenu hudMenu;

		public enum Anchor{ Top, TopLeft, TopRight, Left, Right, Center, BottomLeft, Bottom, BottomRight };

		[System.Serializable]
		public class OutputColor{
			public Color Log = Color.white;
			public Color Warning = Color.yellow;
			public Color Error = Color.red;
		}

		/// <summary>
		/// A struct, so Distinct in Collapse compares all three fields by value.
		/// </summary>
		struct logStruct{
			public string message;
			public string stackTrace;
			public LogType type;
		}

		/// <summary>
		/// Grows until Clear is pressed or auto clear trips in Update.
		/// </summary>
		List<logStruct> logResults = new List<logStruct>();

		public Anchor anchor = Anchor.TopLeft;

		public Vector2 winSize = Vector2.zero;
		public Vector2 minSize = Vector2.zero;
		public bool limitMoveByScreen = true;
		public bool minimizeOnStart = false;

		[Range(0f, 1f)]
		public float winAlpha = 1.0f;

		public OutputColor outputColor = new OutputColor();

		public bool autoScroll = false;

		float deviceAspect = 1.0f;
		Rect consoleRect;
		Vector2 scrollPos = Vector2.zero;
		Color logColor = Color.white;

		string resizeLabel = "FullScreen";
		string settingsLabel = "Settings";
		bool isFullScreen = false;
		bool isSettingsRun = false;
		bool collapseLog = false;
		bool autoClearLog = false;
		bool draggableConsole = true;

		/// <summary>
		/// Window rect to return to when leaving full screen or restoring from minimized.
		/// </summary>
		Rect tempMiddleRect;

		List<logStruct> resLogList = new List<logStruct>();

		string consoleFontSize = string.Empty;

		public GUIStyle scrollViewStyle = null;
		public GUIStyle consoleText = null;
		public GUIStyle buttonStyle = null;
		public GUISkin consoleSkin = null;
		Color guiColor = Color.white;

		/// <summary>
		/// Counts Error and Exception entries and is shown on the minimized button. Clear does not
		/// reset it.
		/// </summary>
		int errorCount = 0;

		bool isClipboardAvailable = false;
		/// <summary>
		/// prevTime, currentTime and order hold the alternating click timestamps that
		/// ListenCopyEvent uses for double-click detection.
		/// </summary>
		float prevTime = 0.0f;
		float currentTime = 0.0f;
		int order = 0;

		bool isMinimize = false;
		/// <summary>
		/// Set only in Init when minimizeOnStart is true, otherwise it keeps its default empty
		/// Rect.
		/// </summary>
		Rect minisizeRect;

		GUILayoutOption buttonOption;

		/// <summary>
		/// Init runs even when the object is deactivated here, because Awake keeps executing after
		/// SetActive(false).
		/// </summary>
		void Awake(){
			DontDestroyOnLoad (gameObject);

			if(!UnityEngine.Debug.isDebugBuild){
				gameObject.SetActive(false);
			}

			Init ();
		}

		/// <summary>
		/// Needs buttonStyle to be assigned, since its fontSize is written in both branches.
		/// </summary>
		void Init(){
			if (minimizeOnStart) {
				buttonStyle.fontSize = 20;
				consoleRect = AlignmentAnchor (minSize.x, minSize.y);
				minisizeRect = consoleRect;
				isMinimize = true;
			} else {
				buttonStyle.fontSize = 20;
				consoleRect = AlignmentAnchor (winSize.x, winSize.y);
			}
		}

		void Update () {
			// Drops the whole list once it passes 999 entries, that is at 1000.
			if (autoClearLog && logResults.Count > 999) {
				logResults.Clear ();
			}
		}

		void ConsoleLog(string logString, string stackTrace, LogType type){
			logStruct structure = new logStruct();
			structure.message = logString;
			structure.stackTrace = stackTrace;
			structure.type = type;

			logResults.Add(structure);

			if(type == LogType.Error || type == LogType.Exception){
				errorCount++;
			}
		}

		static List<logStruct> Collapse( List<logStruct> fullList ){
			List<logStruct> dstList = new List<logStruct> ();
			IEnumerable<logStruct> query = fullList.Distinct();
			dstList = query.ToList<logStruct> ();
			return dstList;
		}

		void OnEnable(){
			Application.RegisterLogCallback(ConsoleLog);
		}

		void OnDisable(){
			Application.RegisterLogCallback(null);
		}

		/// <summary>
		/// Clicks are checked before the window draws, so a double click in this pass can show Copy
		/// straight away.
		/// </summary>
		void OnGUI(){
			ListenCopyEvent ();
			if(limitMoveByScreen){
				consoleRect = ClampByRect(GUILayout.Window(windowID, consoleRect, ConsoleWindow, string.Empty, consoleSkin.window));
			} else {
				consoleRect = GUILayout.Window(windowID, consoleRect, ConsoleWindow, string.Empty, consoleSkin.window);
			}
		}

		void ConsoleWindow(int winID){

			guiColor.a = winAlpha;
			GUI.color = guiColor;

			if (isMinimize) {
				GUILayout.Label ("Console", consoleSkin.label);
				if (GUILayout.Button (errorCount.ToString (), buttonStyle)) {
					consoleRect = AlignmentAnchor (winSize.x, winSize.y);
					tempMiddleRect = consoleRect;
					resizeLabel = "FullScreen";
					isMinimize = false;
				}
			} else {
				GUILayout.BeginHorizontal ();

				if (isFullScreen)
					buttonOption = GUILayout.Height (50);
				else
					buttonOption = GUILayout.Height (buttonStyle.lineHeight );
				if (!isSettingsRun) {

					// In full screen this row skips Minimize, because the full-screen row below
					// draws its own.
					if (!isFullScreen && GUILayout.Button ("Minimize", buttonStyle, buttonOption)) {
						consoleRect = minisizeRect;
						isFullScreen = false;
						isMinimize = true;
					}
					if (GUILayout.Button (resizeLabel, buttonStyle, buttonOption)) {
						if(!isFullScreen){
							tempMiddleRect = consoleRect;
							// The label becomes the text for the button that leaves full screen.
							consoleRect = new Rect(0,0, Screen.width,Screen.height);
							resizeLabel = "2x size";
						} else {
							consoleRect = tempMiddleRect;
							resizeLabel = "FullScreen";
						}
						isFullScreen = !isFullScreen;
					}
				}
				if(isFullScreen && !isSettingsRun){

					if (GUILayout.Button ("Minimize", buttonStyle, GUILayout.Height (50))) {
						consoleRect = minisizeRect;
						isFullScreen = false;
						isMinimize = true;
						resizeLabel = "FullScreen";
					}

					if (GUILayout.Button (settingsLabel, buttonStyle, GUILayout.Height (50))) {
						isSettingsRun = true;
					}
					// Copies only the messages, one per line, without stack traces. Copy is hidden
					// again afterwards, so a new double click is needed to copy again.
					if (isClipboardAvailable && GUILayout.Button ("Copy", buttonStyle, GUILayout.Height (50))) {
						if (logResults.Count > 0) {
							string resultString = string.Empty;
							foreach (logStruct structure in logResults) {
								resultString += structure.message + "\n";
							}
							CopyToClipboard (resultString);
						}
						isClipboardAvailable = false;
					}
				}
				GUILayout.EndHorizontal ();

				if (!isSettingsRun) {
					scrollPos = GUILayout.BeginScrollView (scrollPos, false, true, scrollViewStyle, consoleSkin.verticalScrollbar, scrollViewStyle);

					// Collapse builds a new list on every GUI pass, while the other branch reuses
					// logResults itself.
					if (collapseLog) {
						resLogList = Collapse (logResults);
					} else {
						resLogList = logResults;
					}

					foreach (logStruct structure in resLogList) {
						switch (structure.type) {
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

						GUI.contentColor = logColor;
						GUILayout.Label (structure.message);
						// Only Error entries show a stack trace, not Exception.
						if (structure.type == LogType.Error) {
							GUILayout.Label (structure.stackTrace);
						}
					}
					GUILayout.EndScrollView ();

					// Setting y to infinity pins the view to the bottom after scroll clamping.
					// This is skipped while the mouse button is held so the user can scroll by
					// hand.
					if (autoScroll && !Input.GetMouseButton (0)) {
						scrollPos.y = Mathf.Infinity;
					}


					GUI.contentColor = Color.white;

					GUILayout.BeginHorizontal ();
					if (GUILayout.Button ("Clear", buttonStyle)) {
						if (logResults.Count > 0) {
							logResults.Clear ();
						}
					}
					GUILayout.EndHorizontal ();
				} else {
					if (GUILayout.Button ("OK", buttonStyle, buttonOption)) {
						isSettingsRun = false;
					}

					GUILayout.Space (30);

					draggableConsole = GUILayout.Toggle (draggableConsole, "Enable console drag", consoleSkin.toggle);
					autoClearLog = GUILayout.Toggle (autoClearLog, "Auto Clear", consoleSkin.toggle);
					collapseLog = GUILayout.Toggle (collapseLog, "Collapse", consoleSkin.toggle);
					autoScroll = GUILayout.Toggle (autoScroll, "Auto Scroll", consoleSkin.toggle);
				}
			}
			
	// Dragging is off in full screen, since the window already covers the screen.
	if(draggableConsole && !isFullScreen){
        GUI.DragWindow();
			}
		}

		/// <summary>
		/// Example: Center on a 1280x720 screen with a 400x300 window gives x = 440 and y = 210.
		/// </summary>
		public Rect AlignmentAnchor(float width, float height){

			Rect result = new Rect();

			switch(anchor){
			case Anchor.TopLeft:
				result = new Rect(0,0,width,height);
				break;
			case Anchor.Top:
				result = new Rect((Screen.width - width) / 2,0,width,height);
				break;
			case Anchor.TopRight:
				result = new Rect(Screen.width - width,0,width,height);
				break;
			case Anchor.Left:
				result = new Rect(0,(Screen.height - height) / 2 ,width,height);
				break;
			case Anchor.Center:
				result = new Rect((Screen.width - width) / 2,(Screen.height - height) / 2 ,width,height);
				break;
			case Anchor.Right:
				result = new Rect(Screen.width - width,(Screen.height - height) / 2 ,width,height);
				break;
			case Anchor.BottomLeft:
				result = new Rect(0,Screen.height - height,width,height);
				break;
			case Anchor.Bottom:
				result = new Rect((Screen.width - width) / 2,Screen.height - height,width,height);
				break;
			case Anchor.BottomRight:
				result = new Rect(Screen.width - width,Screen.height - height,width,height);
				break;
			}

			return result;
		}

		Rect ClampByRect(Rect rect){
			rect.x = Mathf.Clamp(rect.x, 0, Screen.width - rect.width);
			rect.y = Mathf.Clamp(rect.y, 0, Screen.height - rect.height);
			return rect;
		}

		void CopyToClipboard(string message){
			Clipboard.Push(message);
		}

		/// <summary>
		/// Even-numbered clicks store prevTime and odd ones store currentTime, and each click
		/// compares the pair. Clicks at 10.00 and 10.15 differ by 0.15, which is under 0.2, so copy
		/// becomes available.
		/// </summary>
		void ListenCopyEvent(){
			Event e = Event.current;
			if(e.type == EventType.MouseDown){
				if(consoleRect.Contains(e.mousePosition) ){
					if(order % 2 == 0){
						prevTime = Time.time;
					} else {
						currentTime = Time.time;
					}

					order++;

					float timeout = System.Math.Abs(currentTime - prevTime);
					if(timeout < 0.2f){
						isClipboardAvailable = true;
					}
				}
			}
		}
	}

}

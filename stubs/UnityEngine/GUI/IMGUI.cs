// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, Event): nothing is drawn and no control is ever clicked.
using System;

namespace UnityEngine
{
	public enum TextAnchor { MiddleCenter }
	public enum EventType { MouseDown = 0, Layout = 8 }

	[Serializable]
	public sealed class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	[Serializable]
	public sealed class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			fixedHeight = other.fixedHeight; fontSize = other.fontSize; alignment = other.alignment;
			normal = new GUIStyleState { textColor = other.normal.textColor };
		}
		public float fixedHeight;
		public int fontSize;
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();
		/// <summary>
		/// Unity derives this from the style's font; here it is 1.15 times fontSize, or 16 when
		/// fontSize is 0 (fontSize 20 gives 23).
		/// </summary>
		public float lineHeight => fontSize > 0 ? fontSize * 1.15f : 16f;
		// Lets GUILayout.X(..., null) bind to the params GUILayoutOption[] overloads, as the old compiler did.
		public static implicit operator GUIStyle(GUILayoutOption[] options) => null;
	}

	public sealed class GUILayoutOption { }

	public sealed class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle(), label = new GUIStyle(), textField = new GUIStyle(), button = new GUIStyle(),
			toggle = new GUIStyle(), window = new GUIStyle(), verticalScrollbar = new GUIStyle();
	}

	public sealed class Event
	{
		public static Event current { get; set; } = new Event();
		public EventType type = EventType.Layout;
		public Vector2 mousePosition;
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static bool enabled { get; set; } = true;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static GUISkin skin { get; } = new GUISkin();
		public static void DragWindow() { }
		public static void DragWindow(Rect position) { }
		/// <summary>
		/// The window function is never called, whereas Unity calls it to draw the window's
		/// contents; the rect comes back unchanged.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) => clientRect;
		public static bool Button(Rect position, string text, GUIStyle style) => false;
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
		public static void EndScrollView() { }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Height(float height) => new GUILayoutOption();
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		/// <summary>
		/// Hands back the value passed in, so toggles and text fields never change, unlike Unity's,
		/// which return the user's edit.
		/// </summary>
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => value;
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => text;
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) => scrollPosition;
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar,
			GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options) => scrollPosition;
		public static void EndScrollView() { }
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) => screenRect;
	}
}

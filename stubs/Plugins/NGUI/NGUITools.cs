// Stand-in for NGUI 3: NGUITools, NGUIMath, NGUIText (helpers over the engine stand-in; text size is an estimate).
using UnityEngine;

public static class NGUITools
{
	// A copy of prefab placed under parent at the origin, on the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// A game object leaves its parent at once (so layouts skip it) and is destroyed at the end of the frame.
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.SetParent(null, false);
		Object.Destroy(obj);
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static T[] FindActive<T>() where T : Component
	{
		return Object.FindObjectsOfType<T>();
	}
}

public static class NGUIMath
{
	public static Bounds CalculateRelativeWidgetBounds(Transform trans) { return CalculateRelativeWidgetBounds(trans, trans); }

	// Bounds of the active widgets at and below content, in relativeTo's local space; zero size when there are none.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			Vector3[] c = w.localCorners;
			for (int i = 0; i < 4; ++i)
			{
				Vector3 corner = new Vector3(c[i & 1].x, c[i >> 1].y, 0f);
				Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(corner));
				if (!any)
				{
					b = new Bounds(p, Vector3.zero);
					any = true;
				}
				else b.Encapsulate(p);
			}
		}
		return b;
	}

	// Screen pixels to UIRoot units (the root's activeHeight over the screen height).
	public static Vector2 ScreenToPixels(Vector2 pos, Transform relativeTo)
	{
		UIRoot root = relativeTo != null ? relativeTo.GetComponentInParent<UIRoot>() : null;
		if (root == null) root = Object.FindObjectOfType<UIRoot>();
		return root != null ? pos * root.pixelSizeAdjustment : pos;
	}
}

public static class NGUIText
{
	// Shared state, loaded by UILabel.UpdateNGUIText.
	public static int fontSize = 16;

	// Estimate: each character is half the font size wide, each line one font size high.
	public static Vector2 CalculatePrintedSize(string text)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string l in lines) if (l.Length > longest) longest = l.Length;
		return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
	}
}

// Stand-in for NGUI 3: UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel, UIRoot (state only, nothing is drawn).
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Pivot pivot = Pivot.Center;
	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mWidth = 100;
	[SerializeField] int mHeight = 100;
	[SerializeField] int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int width { get { return mWidth; } set { mWidth = Math.Max(0, value); } }
	public int height { get { return mHeight; } set { mHeight = Math.Max(0, value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	public UIPanel panel { get { return GetComponentInParent<UIPanel>(); } }

	// x: 0 left .. 1 right, y: 0 bottom .. 1 top.
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)pivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	// Bottom-left and top-right corners in the widget's local space.
	public Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0 + mWidth, y0 + mHeight, 0f) };
		}
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}
}

public class UILabel : UIWidget
{
	public string text = "";
	public int fontSize = 16;
	public Color effectColor = Color.black;
	public Vector2 spacing = Vector2.zero;

	// Loads this label's settings into NGUIText's shared state.
	public void UpdateNGUIText()
	{
		NGUIText.fontSize = fontSize;
		NGUIText.spacingX = spacing.x;
		NGUIText.spacingY = spacing.y;
	}
}

public class UISprite : UIWidget
{
	public string spriteName = "";
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : UIRect
{
	public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }

	[SerializeField] float mAlpha = 1f;
	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth;
	public Clipping clipping = Clipping.None;
	public Vector4 baseClipRegion = Vector4.zero;
	public Vector2 clipOffset = Vector2.zero;

	// Nothing is culled: every widget counts as visible.
	public bool IsVisible(UIWidget w) { return true; }
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 1280;

	public int activeHeight { get { return manualHeight; } }
	public float pixelSizeAdjustment { get { return Screen.height > 0 ? (float)activeHeight / Screen.height : 1f; } }
}

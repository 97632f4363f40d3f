// Stand-in for NGUI 3: UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel, UIRoot (state only, nothing is drawn).
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mWidth = 100;
	[SerializeField] int mHeight = 100;
	[SerializeField] int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int width { get { return mWidth; } set { mWidth = Math.Max(0, value); } }
	public int height { get { return mHeight; } set { mHeight = Math.Max(0, value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	// Bottom-left and top-right corners in the widget's local space (the pivot is the centre).
	public Vector3[] localCorners
	{
		// Returns two corners, where NGUI's localCorners gives four, and ignores the pivot.
		get
		{
			float x0 = -0.5f * mWidth, y0 = -0.5f * mHeight;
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

	// Loads this label's settings into NGUIText's shared state.
	public void UpdateNGUIText()
	{
		NGUIText.fontSize = fontSize;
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
	[SerializeField] float mAlpha = 1f;
	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth;
	public Vector4 baseClipRegion = Vector4.zero;
	public Vector2 clipOffset = Vector2.zero;

	// Nothing is culled: every widget counts as visible.
	public bool IsVisible(UIWidget w) { return true; }
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 1280;

	/// <summary>
	/// Always manualHeight in this stub, while NGUI's activeHeight depends on the root's scaling
	/// style and can follow the screen height.
	/// </summary>
	public int activeHeight { get { return manualHeight; } }
	public float pixelSizeAdjustment { get { return Screen.height > 0 ? (float)activeHeight / Screen.height : 1f; } }
}

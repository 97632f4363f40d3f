// Stand-in for NGUI 3: UIButtonColor, UIButton, UIImageButton, UIToggle, UIProgressBar, UISlider (state only).
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;

	GameObject mTarget;
	bool mTargetSet;
	Color? mDefaultColor;
	protected State mState = State.Normal;

	// Properties, so the engine's scene set-up leaves them alone; the target defaults to this object.
	public GameObject tweenTarget
	{
		get { return mTargetSet ? mTarget : gameObject; }
		set { mTarget = value; mTargetSet = true; }
	}

	public Color defaultColor
	{
		get
		{
			if (mDefaultColor == null)
			{
				UIWidget w = TargetWidget();
				mDefaultColor = w != null ? w.color : Color.white;
			}
			return mDefaultColor.Value;
		}
		set { mDefaultColor = value; }
	}

	protected UIWidget TargetWidget()
	{
		GameObject t = tweenTarget;
		return t != null ? t.GetComponent<UIWidget>() : null;
	}

	/// <summary>
	/// The instant argument is ignored and the widget takes the state's color at once, whereas
	/// NGUI's UIButtonColor fades to it with a color tween unless instant is set.
	/// </summary>
	public virtual void SetState(State state, bool instant)
	{
		Color c = defaultColor;
		mState = state;
		UIWidget w = TargetWidget();
		if (w == null) return;
		switch (state)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = c; break;
		}
	}
}

public class UIButton : UIButtonColor
{
	[SerializeField] string mNormalSprite, mPressedSprite;

	public string normalSprite { get { return mNormalSprite; } set { mNormalSprite = value; if (mState == State.Normal) SetSprite(value); } }
	public string pressedSprite { get { return mPressedSprite; } set { mPressedSprite = value; if (mState == State.Pressed) SetSprite(value); } }

	// Enabled means the component is on and its collider (if any) takes touches.
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	public override void SetState(State state, bool instant)
	{
		base.SetState(state, instant);
		switch (state)
		{
			case State.Pressed: SetSprite(mPressedSprite); break;
			case State.Normal: SetSprite(mNormalSprite); break;
		}
	}

	void SetSprite(string sp)
	{
		UISprite s = TargetWidget() as UISprite;
		if (s != null && !string.IsNullOrEmpty(sp)) s.spriteName = sp;
	}
}

/// <summary>
/// Empty in this stub, whereas NGUI's UIImageButton swaps its target sprite for the normal, hover,
/// pressed and disabled states.
/// </summary>
public class UIImageButton : MonoBehaviour
{
}

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool mValue;

	// Setting a different value fires onChange, with UIToggle.current set to this toggle.
	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			UIToggle before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	// NGUI's click message flips the toggle.
	void OnClick()
	{
		if (enabled) value = !value;
	}
}

public class UIProgressBar : MonoBehaviour
{
	[SerializeField] float mValue = 1f;

	/// <summary>
	/// Only the clamped value is stored, whereas NGUI's UIProgressBar also runs its onChange
	/// delegates and redraws its foreground.
	/// </summary>
	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UISlider : UIProgressBar
{
}

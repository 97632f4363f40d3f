// Stand-in for NGUI 3: UIScrollView, UIDragScrollView, UICenterOnChild, SpringPanel (positions only, no dragging).
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	// Local units moved per unit of Scroll(delta).
	public float scrollStep = 100f;
	public OnDragNotification onStoppedMoving;
	public Vector3 currentMomentum = Vector3.zero;

	Vector3 mStartPos;
	Vector2 mStartClip;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	protected virtual void Awake()
	{
		mStartPos = transform.localPosition;
		if (panel != null) mStartClip = panel.clipOffset;
	}

	// Moves the content; the panel's clip offset moves the other way so the clip area stays on screen.
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset -= new Vector2(relative.x, relative.y);
	}

	public void ResetPosition() { SetDragAmount(0f, 0f, false); }

	// Content bounds are unknown, so any drag amount puts the content back at its start.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		transform.localPosition = mStartPos;
		UIPanel p = panel;
		if (p != null) p.clipOffset = mStartClip;
		currentMomentum = Vector3.zero;
	}

	public void UpdatePosition() { }

	public void Scroll(float delta)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		MoveRelative(new Vector3(delta * scrollStep, 0f, 0f));
		if (onStoppedMoving != null) onStoppedMoving();
	}
}

public class UIDragScrollView : MonoBehaviour
{
	UIScrollView mScroll;

	// Found in the parents when not set; a property, so the engine's scene set-up leaves it empty.
	public UIScrollView scrollView
	{
		get { if (mScroll == null) mScroll = GetComponentInParent<UIScrollView>(); return mScroll; }
		set { mScroll = value; }
	}
}

public class UICenterOnChild : MonoBehaviour
{
}

// Moves the object towards target each frame, then stops and tells the scroll view on its object.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	protected virtual void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, Mathf.Clamp01(strength * Time.deltaTime));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) after = target;
		transform.localPosition = after;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) p.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
		if (!done) return;
		enabled = false;
		UIScrollView sv = GetComponent<UIScrollView>();
		if (sv != null && sv.onStoppedMoving != null) sv.onStoppedMoving();
	}
}

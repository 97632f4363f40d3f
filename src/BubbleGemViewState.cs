/*
 * Wraps a simple gem in a bubble. It adds the bubble prefab as a child, resizes the gem and the
 * selection frame, and passes any saved bubble data to the bubble's controller once. Clear
 * destroys the bubble and restores the scales recorded when the bubble was added; Cleanup, Blow
 * and TransformOut each call it before deferring to the base.
 */
using UnityEngine;



public class BubbleGemViewState : SimpleGemViewState
{
	private GameObject _bubble;
	private Vector3 _initialGemScale;
	private Vector3 _initialSelectionScale;

	public BubbleGemViewState()
	{
	}

	public override void Load(GemData gem, GemView view)
	{
		base.Load(gem, view);

		SwitchSimpleToBubble();
	}

	public void TransformInFromSimple(GemView view, GemData gem)
	{
		Load(gem, view);
	}

	protected void SwitchSimpleToBubble()
	{
		_bubble = (GameObject) GameObject.Instantiate(BubblesManager.BubblePrefab);

		if (_bubble == null)
		{
			return;
		}

		_bubble.name = "Bubble";

		_initialGemScale = view.transform.localScale;
		_initialSelectionScale = view.GetSelectionTransform().localScale;
		// Normal gems shrink to 0.75 while the selection grows by 4/3, so the selection keeps its
		// on-screen size (0.75 × 4/3 = 1). Crystal and sphere gems keep their scale, get a fixed
		// 0.55 selection, and get a bubble scaled by 0.55.
		if (!view.isCrystall && !view.isSphere)
		{
			view.transform.localScale *= 0.75f;
		}

		_bubble.transform.parent = view.transform;
		_bubble.transform.localPosition = Vector3.zero;

		if (view.isCrystall || view.isSphere)
			view.GetSelectionTransform().localScale = new Vector3(0.55f, 0.55f);
		else
			view.GetSelectionTransform().localScale *= 4.0f / 3.0f;
		gem.bubbleController = _bubble.GetComponent<BubbleController>();
		gem.bubbleController.Init(view, gem.bubbleSaveData);

		if (view.isCrystall || view.isSphere)
			_bubble.transform.localScale *= 0.55f;
				
		// Save data is cleared after Init so it is applied only once.
		gem.bubbleSaveData = null;
	}

	public override void Cleanup()
	{
		Clear();
		base.Cleanup();
	}

	public override void Blow()
	{
		Clear();
		base.Blow();
	}

	public override BaseGemViewState TransformOut()
	{
		Clear();
		return base.TransformOut();
	}

	private void Clear()
	{
		if (_bubble != null)
		{
			GameObject.Destroy(_bubble);
			_bubble = null;
		}

		view.transform.localScale = _initialGemScale;
		view.GetSelectionTransform().localScale = _initialSelectionScale;
	}
}

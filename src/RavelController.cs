/*
 * Drives a ravel's Animator by state and handles its removal. SetInitialState derives a state
 * number by subtracting 28 from the item id and fires a needle trigger for it, and SetPrevState
 * and SetNextState step the index. Kill fires the right-needle trigger and lowers the level's
 * ravel count. After 0.25 seconds it calls onAnimBegin, and after another 0.25 seconds it launches
 * a flyer to the ravel condition icon. The controller destroys itself and calls onRavelDestroy
 * only once the flyer lands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class RavelController : MonoBehaviour {

	private const int LAST_STATE_ID = 28;

	private int _stateNum;
	private int _stateIndex;

	private bool _bInited;

	private RavelFlyer _flyerPrefab;

	private Animator _unityAnimator;

	// Use this for initialization
	void Start () {
		// Loaded in Start, so LaunchFlyer relies on Start having run first.
		_flyerPrefab = Resources.Load<RavelFlyer>("Mechanics/ravel_flyer");
	}

	public void SetInitialState(int itemId) {
		if (_unityAnimator == null) {
			_unityAnimator = GetComponentInChildren<Animator>();
		}
		// For example, item id 28 gives state 0, which launches the top needle, and 29 gives 1,
		// the left needle.
		_stateNum = itemId - LAST_STATE_ID;
		SetState(_stateNum);
		_bInited = true;
	}

	void SetState(int stateNum)
	{
		_stateIndex = stateNum;
		// Negative indices and indices above 1 only update _stateIndex, without firing any
		// trigger.
		if (_stateIndex >= 0) {
			switch(_stateIndex + 1)
			{
			case 1://1_2
				LaunchTopNeedle();
				break;
			case 2://1_1
				LaunchLeftNeedle();
				break;			
			}
		}
	}

	public void SetPrevState()
	{
		// Steps from _stateIndex, which SetState updates even when no trigger fires.
		SetState(_stateIndex - 1);
	}

	public void SetNextState()
	{
		SetState(_stateIndex + 1);
	}


	public void Kill(Action onRavelDestroy = null, Action onAnimBegin = null)
	{
        // Passed down as the flyer's landing callback, so destruction waits for the landing.
        Action crtDone = () =>
        {
            Destroy(this.gameObject);
            if (onRavelDestroy != null)
            {
                onRavelDestroy();
            }
        };

        DestroyRavel (crtDone, onAnimBegin);
	}

	IEnumerator WaitAnimDone(Action callback = null, Action onAnimBegin = null)
	{
		// onAnimBegin runs 0.25 seconds after start, and the callback at 0.5 seconds.
		yield return new WaitForSeconds(0.25f);

		if (onAnimBegin != null) {
			onAnimBegin();
		}

		yield return new WaitForSeconds(0.25f);

		if (callback != null) {
			callback();
		}
	}

	void LaunchLeftNeedle()
	{
		// Triggers are skipped while the Animator is inactive, so the visual state can lag behind
		// _stateIndex.
		if (_unityAnimator.isActiveAndEnabled)
			_unityAnimator.SetTrigger("left_needle_launch");
	}

	void LaunchTopNeedle()
	{
		if (_unityAnimator.isActiveAndEnabled)
			_unityAnimator.SetTrigger("top_needle_launch");
	}

	void LaunchRightNeedle()
	{
		if (_unityAnimator.isActiveAndEnabled)
			_unityAnimator.SetTrigger("right_needle_launch");
	}
	
    void DestroyRavel(Action onFlyerLand = null, Action onAnimBegin = null)
	{
		LaunchRightNeedle();

        // The count drops as soon as removal starts, before the flyer lands.
        PlayPanel.instance.level.cells.currentRavelCount--;

        Action crtDone = () =>
        {
            LaunchFlyer(onFlyerLand);
        };

        StartCoroutine(WaitAnimDone(crtDone, onAnimBegin));
	}
	
	void LaunchFlyer(Action onFlyerLand = null)
	{
		Vector3 screenFlyStart = NguiHelper.Tk2dWorldPointToScreenPoint (transform.position);
		Vector3 FlyStart = NguiHelper.ScreenPointToNguiWorldPoint (screenFlyStart);
		
		RavelFlyer fly = Instantiate (_flyerPrefab, FlyStart, Quaternion.identity) as RavelFlyer;

		GameObject ravelCondition = GameObject.Find ("ico_conditions_ravel_60x60");
		fly.transform.SetParent (ravelCondition.transform);
		fly.transform.localScale = Vector3.one;

		fly.Go (CalcFlyerDestinationPoint (ravelCondition), onFlyerLand);

		// Hides the animated ravel while the flyer travels; the controller object stays until the
		// landing callback destroys it.
		if (_unityAnimator != null) {
			_unityAnimator.gameObject.SetActive(false);
		}
	}

	Vector3 CalcFlyerDestinationPoint(GameObject ravelConditionGo)
	{
		// Returns the origin when no icon is given; otherwise the icon position flattened to z 0.
		Vector3 destPoint = Vector3.zero;
		
		if (ravelConditionGo != null) 
		{
			destPoint = ravelConditionGo.transform.position;
			destPoint.z = 0;
		}
		return destPoint;
	}
}

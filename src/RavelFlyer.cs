/*
 * Carries a ravel from the board to its condition icon with the object's Ballistics component. The
 * throw starts two frames after Go, and the flight ends once, on landing, on an orientation change
 * or when the object is disabled, then runs the callback and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class RavelFlyer : MonoBehaviour {

	private Ballistics _bal;
	private bool _isMovFin;
	private Action _onFinishCallBack;
	private Vector3 _destinationPoint;
    private ScreenOrientation _startOrient;
	private void Init()
	{
		if(_bal==null)
		{
			_bal = GetComponent<Ballistics>();	
		}
	}
    void FixedUpdate() 
    {
        if (_startOrient != Screen.orientation)
        {
            OnMovementFinish();
        }
    }
    private void OnDisable()
    {
        OnMovementFinish();
    }
	private void OnMovementFinish()
	{
		// The guard keeps the callback to a single call, since Destroy disables the object and
		// OnDisable calls this again.
		if(_isMovFin==false)
		{
			_isMovFin = true;

			if( _onFinishCallBack!=null )
			{
				_onFinishCallBack();
			}

			Destroy( this.gameObject );
		}
	}
	public void Go(Vector3 destPoint, Action onFinish=null)
	{
        // Orientation at launch; FixedUpdate ends the flight early if it changes.
        _startOrient = Screen.orientation;
		_destinationPoint = destPoint;
		_onFinishCallBack = onFinish;

		Init();

		StartCoroutine(StartMovementCrtn());
	}
	private void StartMovement()
	{
		_bal.Throw(_destinationPoint,true,OnMovementFinish);
	}

	private IEnumerator StartMovementCrtn()
	{
		yield return null;
		yield return null;
		
		StartMovement();	
		
	}

}

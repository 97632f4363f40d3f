/*
 * Moves a spawned object along a Ballistics throw to a destination and runs a callback once when
 * the flight ends. Go records the target, the callback and the screen orientation, then starts the
 * throw two frames later. Landing, an orientation change or disabling all end the flight through
 * OnMovementFinish, which ignores repeat calls and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class PearlFlyer : MonoBehaviour {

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
		// The flag keeps the callback to a single call, since Destroy disables the object and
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
	private void DestroyOnFinish()
	{
		Destroy( this.gameObject );
	}
	public void Go(Vector3 destPoint, Action onFinish=null)
	{
        // FixedUpdate compares against this and ends the flight early if the orientation changes.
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

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;


/// <summary>
/// Moves this object along a cubic Bezier curve in the z=0 plane, from its position at Initialize
/// to a destination. The two control points sit 140 units below the endpoints' y, at a quarter and
/// three quarters of the x span. StartMovement runs the coroutine only after Initialize and then
/// calls the optional callback.
/// </summary>
public class Bezier : MonoBehaviour 
{
	private Transform cachedTrandform;

	private float speed = 1f;

	private Vector3 P0;
	private Vector3 P1;
	private Vector3 P2;
	private Vector3 P3;

	private bool isInited = false;

	private Action OnMovementFinish;

	/// <summary>
	/// Standard cubic Bernstein blend: t=0 returns P0 and t=1 returns P3.
	/// </summary>
	private Vector3 Evolute(float t)
	{
		Vector3 step01 =  P0 * Mathf.Pow(1 - t, 3);
		Vector3 step02 = 3 * P1 * t * Mathf.Pow(1 - t, 2);
		Vector3 step03 = 3 * P2 * t * t * (1 - t);
		Vector3 step04 = P3 * t * t * t;

		Vector3 result = step01 + step02 + step03 + step04;

		return result;
	}

	public void Initialize(Vector3 destPos, Action callback = null)
	{
		Initialize(destPos, 1.0f, callback);
	}

	public void Initialize(Vector3 destPos, float movSpeed, Action callback = null)
	{
		cachedTrandform = transform;
		
		speed = movSpeed;

		P0 = cachedTrandform.position;
		P0.z = 0;

		P3 = destPos;
		P3.z = 0;

		CalcP1P2();
		OnMovementFinish = callback;
		
		isInited = true;
	}

	private void CalcP1P2()
	{
	    // For P0=(0,0) and P3=(400,100) this gives P1=(100,-140) and P2=(300,-40).
	    P1.x = P0.x +  ((P3.x - P0.x) / 4);
		P1.y = P0.y - 140.0f;
		P1.z = 0;

		P2.x = P0.x + ((P3.x - P0.x) * 0.75f);
		P2.y = P3.y - 140.0f;
		P2.z = 0;
	}

	public void StartMovement(float delay = 0f)
	{
		if (isInited)
			StartCoroutine(MoveCrtn(delay));
	}

	private IEnumerator MoveCrtn(float delay)
	{
		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}

		float t = 0.0f;
		while (t <= 1.0f)
		{
			cachedTrandform.position = Evolute(t);
			// Speed is in curve lengths per second: with speed 2 the move takes about half a
			// second.
			t += speed * Time.deltaTime;
			yield return null;
		}

		if (OnMovementFinish != null)
		{
			OnMovementFinish();
		}
	}

}

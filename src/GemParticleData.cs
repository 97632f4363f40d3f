/*
 * Animates one sprite as a short-lived particle. Load records its start position and picks a
 * random velocity. Each Process call moves the sprite and fades its alpha until a timeout, then
 * hands the sprite and its original position to onDone. Process returns true only on the finishing
 * call; afterwards sp is null and further calls return false.
 */
using System;
using UnityEngine;

public class GemParticleData
{
	public tk2dSprite sp {
		get;
		private set;
	}
	
	public float speedX {
		get;
		private set;
	}
	
	public float speedY {
		get;
		private set;
	}
	
	public float accX {
		get;
		private set;
	}
	
	public float accY {
		get;
		private set;
	}
	
	public float startX {
		get;
		private set;
	}
	
	public float startY {
		get;
		private set;
	}
	
	public float dx {
		get;
		private set;
	}
	
	public float dy {
		get;
		private set;
	}
	
	Action<tk2dSprite, int, int, GemParticleData> onDone;
	int origX;
	int origY;
	int timeout;
	
	public GemParticleData ()
	{
	}

	public void Load (tk2dSprite sp, Action<tk2dSprite, int, int, GemParticleData> onDone)
	{
		this.sp = sp;
		this.onDone = onDone;
		
		origX = (int)sp.transform.localPosition.x;
		origY = (int)sp.transform.localPosition.y;
		
		speedX = Garmerel.Random.Range (-30, 30);
		speedY = Garmerel.Random.Range (-20, 0);
		
		accY = 3;
		// Horizontal acceleration opposes the initial speed so sideways drift slows, and Process
		// clamps it to zero once it would reverse. With accY positive and dy subtracted from y,
		// the sprite is pulled toward lower y.
		accX = (speedX > 0) ? -2 : 2;
		
		startX = origX;
		startY = origY;
		
		dx = 0f;
		dy = 0f;
		
		timeout = 15;
	}
	
	public bool Process ()
	{
		if (sp == null) {
			return false;
		}
		
		if (speedX != 0f) {
			speedX += accX;
		}
		if ((accX < 0f && speedX < 0f) 
			|| (accX > 0f && speedX > 0f))
			speedX = 0f;
		speedY += accY;
		dx += speedX;
		dy += speedY;
		sp.transform.localPosition = new Vector3 (startX + dx, startY - dy, -5f);	
		
		if (timeout > 0) {
			--timeout;
			sp.color = new Color (sp.color.r, sp.color.g, sp.color.b, sp.color.a - 0.05f);
		} else {
			onDone (sp, origX, origY, this);
			sp = null;
			return true;
		}
		
		return false;
	}

}

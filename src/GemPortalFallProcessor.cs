/*
 * Drives a gem through a portal as a process that Start registers with the scene. Each Update
 * lowers a y value by a speed that grows by 2.5 per call up to 20. When that value first reaches
 * 0, the view is placed at the target cell, 70 units per column and y = -row * 70, and the
 * optional colour transform runs. The next unpaused Update completes: it stores the speed on the
 * gem, calls the callback and returns true.
 */
using System;
using UnityEngine;
using ZalmeNex;

public class GemPortalFallProcessor
{

	GemData gem;
	GemView view;
	int targetY;
	float speed;
	float dy;
	Action callback;
	Action<CellData> colorTransformFunc;
	int startTimeStamp;
	int pauseTimeStamp;
	bool isOut;

	CellData targetCell;
	LevelScene scene;

	static float acceleration = 2.5f;
	static float maxSpeed = 20f;
	
	public GemPortalFallProcessor (CellData sourceCell, CellData targetCell, GemView view, Action<CellData> colorTransformFunc, Action callback, LevelScene scene)
	{
		startTimeStamp =0;

		

		this.targetCell = targetCell;
		this.gem = targetCell.gem;
		this.view = view;
		this.targetY = 0;
		this.colorTransformFunc = colorTransformFunc;
		this.callback = callback;
		speed = Mathf.Min (gem.fallSpeed, maxSpeed);
		dy = view.transform.localPosition.y;
		isOut = true;

		this.scene = scene;
	}
	
	public void Start ()
	{
		scene.AddGemProcess (Update);
	}

	public bool Update ()
	{

		if (pauseTimeStamp > 0) {                                                                                           
			return false;
		}


		if (startTimeStamp > 0) {
			if (PFExtension.GetTimestamp () >= startTimeStamp) {
				startTimeStamp = 0;
			}
			else {
				return false;
			}
		}


		if (speed < maxSpeed) {
			speed = Mathf.Min (speed + acceleration, maxSpeed);
		}
		
		dy -= speed;		
		if (dy <= targetY) {

			if (isOut) {
				//on Out
				targetY = -targetCell.row * 70;
				view.transform.localPosition = new Vector3 (targetCell.col * 70, targetY);
				dy = targetY;

				if (colorTransformFunc != null) {
					colorTransformFunc (targetCell);
				}

				isOut = false;
			} else {
				//on Complete
				
				gem.fallSpeed = speed;

				if (callback != null)
					callback ();
					
				return true;
			}
		}

		
		return false;
	}

	public void Pause ()
	{
		pauseTimeStamp = PFExtension.GetTimestamp ();
	}

	/// <summary>
	/// Shifts any pending start time by the paused duration, so the delay still runs its full
	/// length.
	/// </summary>
	public void Resume ()
	{

		if (startTimeStamp > 0) {
			startTimeStamp += PFExtension.GetTimestamp () - pauseTimeStamp;
		}

		pauseTimeStamp = 0;
	}

}

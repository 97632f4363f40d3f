/*
 * Animates a gem view falling to a target position, frame by frame. It starts after an optional
 * delay, speeds up to a cap, moves sideways at a lower cap until it reaches the target column,
 * then calls back. Start registers Update with the scene. The static limits come from
 * InitFallParameters and are zero until it has run.
 */
using ZalmeNex;
using UnityEngine;

public class GemFallProcessor {
	
	public GemFallProcessor(GemData gem, GemView view, int targetX, int targetY, float delay, System.Action callback,
	                        LevelScene scene) {
		// The delay is given in seconds and turned into milliseconds: a delay of 0.25 starts the
		// fall 250 ms from now.
		startTimeStamp = PFExtension.GetTimestamp() + (int)(delay * 1000);
		this.gem = gem;
		this.view = view;
		this.targetX = targetX;
		// Target y is negated because rows count downward while the local y axis points up.
		this.targetY = -targetY;
		this.callback = callback;
		// Starting from the gem's stored speed lets a gem that is still moving carry its speed
		// into this fall.
		speed = Mathf.Min(gem.fallSpeed, maxSpeed);
		dx = view.transform.localPosition.x;
		dy = view.transform.localPosition.y;
		leftDiag = this.targetX < dx;
		this.scene = scene;
	}

	GemData gem;
	GemView view;
	int targetX;
	int targetY;
	float speed;
	bool leftDiag;
	float dx;
	float dy;
	System.Action callback;
	int startTimeStamp;
	LevelScene scene;


	public void Start() {
		scene.AddGemProcess(Update);


	}

	public static void InitFallParameters(float acceleration, float maxSpeed, float maxDiagonalSpeed) {
		GemFallProcessor.acceleration = acceleration;
		GemFallProcessor.maxSpeed = maxSpeed;
		GemFallProcessor.maxDiagonalSpeed = maxDiagonalSpeed;
	}

	/// <summary>
	/// Returns true once the view reaches or passes target y, and false while it is waiting or
	/// still moving.
	/// </summary>
	public bool Update() {
		if (startTimeStamp > 0) {
			if (PFExtension.GetTimestamp() >= startTimeStamp) {
				startTimeStamp = 0;
            }
			else {
				return false;
			}
		}
		if (speed < maxSpeed) {
			speed = Mathf.Min(speed + acceleration, maxSpeed);
		}
		if (dx != targetX) {
			// While the column still differs, speed is held at the diagonal cap, and this also
			// slows the vertical part of the move.
			speed = Mathf.Min(speed, maxDiagonalSpeed);
			dx += leftDiag ? -speed : speed;
			if (leftDiag && view.transform.localPosition.x <= targetX || !leftDiag && view.transform.localPosition.x >= targetX) {
				dx = targetX;
			}
		}
		dy -= speed;
		// Y is rounded to whole units each frame, while dy keeps the fractional position for the
		// next step.
		view.transform.localPosition = new Vector3(dx, (int)dy);
		if (dy <= targetY) {
			// The final speed is stored on the gem so a later fall or bounce can use it.
			gem.fallSpeed = speed;
			if (callback != null) {
				callback();
			}
			return true;
		}
		return false;
	}

	static float acceleration = 0;
	static float maxSpeed = 0;
	static float maxDiagonalSpeed = 0;
}

/*
 * Moves a gem view a few pixels down for one frame and then back, giving a small bounce after
 * landing.
 */
using UnityEngine;

public class GemBounceProcessor {
	
	public GemBounceProcessor(GemView view, float landSpeed) {
		// A faster landing gives a deeper dip: speed 25 gives 3, speed 12 gives 2, anything under
		// 10 gives 1.
		bounceShift = landSpeed >= 20 ? 3 : landSpeed >= 10 ? 2 : 1;
		this.view = view;
		normalY = (int)view.transform.localPosition.y;
		isActive = bounceShift > 0;
	}
	
	public bool isActive { get; private set; }
	
	public void Update() {
		if (!isActive) {
			return;
		}
		var localPosition = view.transform.localPosition;
		// Phase 0 dips the view, phase 1 restores normalY, and phase 2 ends the bounce, so one
		// bounce takes three Update calls.
		switch (phase) {
			case 0:
				localPosition.y = normalY - bounceShift;
				break;
			case 1:
				localPosition.y = normalY;
				break;
			default:
				isActive = false;
				break;
		}
		view.transform.localPosition = localPosition;
		phase++;
	}
	
	GemView view;
	int phase;
	int normalY;
	int bounceShift;
}

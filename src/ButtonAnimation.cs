using UnityEngine;

public class ButtonAnimation : MonoBehaviour {

	TweenScale tween;

	void OnPress(bool pressed)
	{
		if(tween != null)
		{
			tween.enabled = false;
			Destroy(tween);
		}
		if(pressed)
		{
			// A new tween replaces this script's previous one on every press and release; each
			// overshoots to 1.2 and then 0.8 of the way over 0.15 seconds.
			TweenScale ts = tween = gameObject.AddComponent<TweenScale>();
			ts.animationCurve.AddKey(new Keyframe(0f, 0f));
			ts.animationCurve.AddKey(new Keyframe(0.333f, 1.2f));
			ts.animationCurve.AddKey(new Keyframe(0.666f, 0.8f));
			ts.animationCurve.AddKey(new Keyframe(1f, 1f));
			ts.from =  gameObject.transform.localScale;
			// Pressed shrinks to 0.9; release returns to 1.
			ts.to = new Vector3(0.9f,0.9f,1f);
			ts.duration = 0.15f;
		}
		else
		{
			
			TweenScale ts = tween = gameObject.AddComponent<TweenScale>();
			ts.animationCurve.AddKey(new Keyframe(0f, 0f));
			ts.animationCurve.AddKey(new Keyframe(0.333f, 1.2f));
			ts.animationCurve.AddKey(new Keyframe(0.666f, 0.8f));
			ts.animationCurve.AddKey(new Keyframe(1f, 1f));
			ts.from = gameObject.transform.localScale;
			ts.to = Vector3.one;
			ts.duration = 0.15f;
		}
	}
}

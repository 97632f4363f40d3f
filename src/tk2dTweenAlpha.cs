using UnityEngine;

/// <summary>
/// NGUI's alpha tween for a 2D Toolkit sprite on the same object.
/// </summary>
public class tk2dTweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null) {
			Color color = sprite.color;
			color.a = Mathf.Lerp(from, to, factor);
			sprite.color = color;
		}
	}
}

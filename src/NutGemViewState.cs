/*
 * Draws a nut gem. Load hides the regular gem child and shows the nut_gem child, with a sprite
 * chosen by item id. Blow takes one of two paths. It either tweens the gem toward a target cell
 * and hides it, or, after a short delay, runs the callback and swaps to a damaged or empty sprite
 * with debris. In the empty case a flyer is later spawned toward the conditions panel, and
 * ShowHint restarts the Skew animation.
 */
using System;
using UnityEngine;

public class NutGemViewState : BaseGemViewState
{
	/// <summary>
	/// Durations in seconds; TIME_SWAP_TO_TARGET also sets how long Blow waits before running its
	/// callback.
	/// </summary>
	public const float TIME_SWAP_TO_TARGET = 0.275f;
	public const float TIME_BLOW_EFFECT = 0.75f;
	public const float TIME_FLY_OUT_EFFECT = 1.2f;

	public static float timeBeforeBlowEffect = 0.1f;
	NutGemData nutGemData;
	public tk2dSprite sprite;
	Skew skew;

	public override void Load (GemData gem, GemView view)
	{
		// The cast yields null when the gem is some other GemData type.
		nutGemData = gem as NutGemData;
		base.Load (gem, view);
		LoadSprite ();
	}

	void LoadSprite ()
	{
		view.transform.Find ("gem").gameObject.SetActive (false);
		var o = view.transform.Find ("nut_gem").gameObject;
		skew = o.GetComponent<Skew> ();
		o.SetActive (true);
		sprite = o.GetComponent<tk2dSprite> ();

		// Id 21 shows the full nut; any other id, or a missing gem or item, shows the broken
		// sprite.
		if (gem != null && gem.libItem != null && gem.libItem.id == 21) {
			sprite.SetSprite ("nut_full");
		} else {
			sprite.SetSprite ("nut_broked");
		} 
	
		sprite.ForceBuild ();
	}

	void UpdateSequenceCurrentView ()
	{
		// Id 22 switches to the broken sprite with first-grade debris. Any other id shows the
		// empty sprite and second-grade debris, and schedules the fly-out after TIME_BLOW_EFFECT.
		if (gem != null && gem.libItem != null && gem.libItem.id == 22) {
			sprite.SetSprite ("nut_broked");
			sprite.ForceBuild ();
			GameObject partsObj = (GameObject)GameObject.Instantiate (Resources.Load ("Gems/nut_parts_first_grade"), view.transform.position, Quaternion.identity);
			partsObj.transform.parent = PlayPanel.instance.transform;
		} else {
			sprite.SetSprite ("nut_empty");
			sprite.ForceBuild ();

			PlayPanel.instance.Invoke (TIME_BLOW_EFFECT, FlyOutToConditionsPanel);
			GameObject partsObj = (GameObject)GameObject.Instantiate (Resources.Load ("Gems/nut_parts_second_grade"), view.transform.position, Quaternion.identity);
			partsObj.transform.parent = PlayPanel.instance.transform;
		}
	}

	void FlyOutToConditionsPanel ()
	{
		sprite.gameObject.SetActive (false);

		// Publishes the gem's column and row through a static field before the flyer object is
		// created.
		ConditionBird.birdCell = new Vector2 (gem.cell.col, gem.cell.row);

		GameObject nutFlyObj = (GameObject)(GameObject.Instantiate (Resources.Load ("Mechanics/NutFly")));
		nutFlyObj.transform.parent = BaseUI.panelRune;
		nutFlyObj.name = "Nut";
		nutFlyObj.GetComponent<ConditionBird> ().isNut = true;
	}

	public override void Blow (System.Action<GameObject, Action> showPartsFunc, Action callback)
	{
		if (nutGemData.TargetToBlowCell != null) {

			TweenPosition tp = view.gameObject.AddComponent<TweenPosition> ();
			tp.SetStartToCurrentValue ();
			tp.duration = TIME_SWAP_TO_TARGET;
			// Cells are 70 units apart and rows grow downward; for example, column 2, row 3 gives
			// (140, -210).
			tp.to = new Vector2 (nutGemData.TargetToBlowCell.col * 70, -nutGemData.TargetToBlowCell.row * 70);
			tp.from.z = tp.to.z = -4.1f;

			// Cleared so that a later Blow on this gem takes the in-place branch.
			nutGemData.TargetToBlowCell = null;

			// The callback runs when the tween ends, and then the nut sprite is hidden.
			PlayPanel.instance.Invoke (TIME_SWAP_TO_TARGET, () =>
			{
				if (callback != null) {
					callback ();
				}

				sprite.gameObject.SetActive(false);
			});
		} else {
			PlayPanel.instance.Invoke (timeBeforeBlowEffect, () => {
				if(callback != null) {
					callback();
				}
				UpdateSequenceCurrentView();
			});
		}
	}


	/// <summary>
	/// Does nothing for nuts.
	/// </summary>
	public override void TryForceTransformIn ()
	{
	}

	public override void ShowHint ()
	{
		base.ShowHint ();
		// Disabling and re-enabling the component before Play restarts the skew from its
		// beginning.
		skew.enabled = false;
		skew.enabled = true;
		skew.Play ();
	}
}

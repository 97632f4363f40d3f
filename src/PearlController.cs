/*
 * Attaches a pearl sprite to a cell and, on BeginAnim, plays its animation while holding an
 * interaction lock and raising the cell's lock count. When the animation raises an event, the
 * sprite stops. After 0.15 seconds a flyer is launched from the pearl toward the pearl condition
 * icon. On landing, the cell lock is released, the cell is checked and refilled, and the
 * interaction lock is removed. SetCell and AddPearl must run before BeginAnim.
 */
using UnityEngine;
using System;
using System.Collections;


public class PearlController : MonoBehaviour {

	private GameObject pearlSpritePrefab;
	private GameObject pearlSpriteGO;
	private PearlFlyer pearl_fly_prefab;

	private CellData cell;

	// Use this for initialization
	void Start () {
		// Loaded in Start, so LaunchPearlFlyer relies on Start having run first.
		pearl_fly_prefab = Resources.Load<PearlFlyer> ("Mechanics/pearl_flyer");

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetCell(CellData cl)
	{
		cell = cl;
	}

	public void AddPearl()
	{

		pearlSpritePrefab = Resources.Load<GameObject>("SpecialTiles/pearl_sprite");
		pearlSpriteGO = GameObject.Instantiate<GameObject> (pearlSpritePrefab);
		pearlSpriteGO.transform.position = transform.position; 
		pearlSpriteGO.transform.parent = transform;

		// Parenting after placing the sprite, then zeroing its local position, centers it on this
		// object.
		pearlSpriteGO.transform.localPosition = new Vector3 (0, 0, 0);
		pearlSpriteGO.SetActive (true);
	
	}


	public void BeginAnim()
	{
		PlayPanel.instance.AddInteractionLock("Pearl");
		cell.lockCount++;

		// Assigning the handler, rather than adding it, replaces any earlier one; the animator
		// sits on the sprite's first grandchild.
		pearlSpriteGO.transform.GetChild(0).GetChild(0).GetComponent<tk2dSpriteAnimator>().AnimationEventTriggered = OnAnimPearlDone; 
		pearlSpriteGO.transform.GetChild(0).GetChild(0).GetComponent<tk2dSpriteAnimator>().Play();

	}
		
	private void OnAnimPearlDone (tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int i) {
		
		pearlSpriteGO.transform.GetChild(0).GetChild(0).GetComponent<tk2dSpriteAnimator>().Stop();
		// Undoes exactly what BeginAnim did, so it must run once per BeginAnim to keep lockCount
		// balanced.
		Action onFlyerLand = () => {
			cell.lockCount--;
			PlayPanel.instance.CheckCellUnlock(cell);
			PlayPanel.instance.ProcessCellFillIn(cell);

			PlayPanel.instance.RemoveInteractionLock("Pearl");
		};

		DestroyPearl(onFlyerLand);
	}



	void DestroyPearl(Action onFlyerLand = null)
	{

		Action onCrtComplete = () => {
			LaunchPearlFlyer(onFlyerLand);
		};
		StartCoroutine(WaitAnimPearlDone(onCrtComplete));
	}


	IEnumerator WaitAnimPearlDone(Action callback = null)
	{
		yield return new WaitForSeconds (0.15f);
		
		if (callback != null) {
			callback();
		}
	}


	void LaunchPearlFlyer(Action onFlyerLand = null)
	{
		// Converts the tk2d world position to screen space and then to NGUI world space, so the
		// flyer starts over the pearl.
		Vector3 screenFlyStart = NguiHelper.Tk2dWorldPointToScreenPoint (transform.position);
		Vector3 FlyStart = NguiHelper.ScreenPointToNguiWorldPoint (screenFlyStart);

		PearlFlyer fly = Instantiate (pearl_fly_prefab, FlyStart, Quaternion.identity) as PearlFlyer;
		Destroy (this.pearlSpriteGO);

		GameObject pearlCondition = GameObject.Find ("ico_condition_pearl");
		// Without the icon, the flyer is discarded and the landing callback runs at once, so the
		// locks are still released.
		if (pearlCondition == null) {
			Destroy (fly.gameObject);
			if (onFlyerLand != null) {
				onFlyerLand();
			}
			return;
		}
		fly.transform.SetParent (pearlCondition.transform);
		fly.transform.localScale = Vector3.one;

		fly.Go (CalcPearlFlyerDestinationPoint (pearlCondition), onFlyerLand);
		
	}

	Vector3 CalcPearlFlyerDestinationPoint(GameObject pearlConditionGO)
	{
		// Returns the origin when no icon is given; otherwise the icon position flattened to z 0.
		Vector3 destPoint = Vector3.zero;
		
		if (pearlConditionGO != null) 
		{
			destPoint = pearlConditionGO.transform.position;
			destPoint.z = 0;
		}
		return destPoint;
	}
}

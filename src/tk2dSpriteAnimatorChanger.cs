/*
 * Animates a gem sprite through numbered wisp frames from a separate sprite collection, chosen by
 * the gem's colour id and starting at a random frame. Disabling restores the gems collection and
 * the skew reset.
 */
using UnityEngine;

public class tk2dSpriteAnimatorChanger : MonoBehaviour {

	private tk2dSprite sprite;
	private int id;
	public int maxSpritesCount = 34;
	public float frameTime = 0.05f;
	private int number = 1;
	
	void Start () {
		sprite = gameObject.GetComponent<tk2dSprite>();
		sprite.Collection = Resources.Load<tk2dSpriteCollectionData>("badGood_sc");
		id = GetComponentInParent<GemView>().gem.color.id;
		// Integer Random.Range excludes its upper bound, so the first frame is 1 to 33; later
		// frames wrap from 34 back to 1.
		number = UnityEngine.Random.Range(1, maxSpritesCount);
		this.InvokeRepeating(new System.Action(ChangeSprite), frameTime);
		GetComponent<Skew>().needResetToStartVerts = false;
	}
	
	void ChangeSprite() {
		// Pads the frame number to four digits: with id 3, frame 7 gives wisp_30007 and frame 12
		// gives wisp_30012.
		sprite.SetSprite("wisp_" + id + (number < 10 ? "000" : "00") + number);
		number++;
		if (number > maxSpritesCount) {
			number = 1;
		}
		sprite.ForceBuild();
	}

	void OnDisable() {
		sprite.Collection = Resources.Load<tk2dSpriteCollectionData>("gems_sc");
		enabled = false;
		GetComponent<Skew>().needResetToStartVerts = true;
	}
}

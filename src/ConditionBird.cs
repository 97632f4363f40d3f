/*
 * Flies a bird or nut sprite from its board cell to the matching goal counter. Start picks an
 * orientation key, scans that orientation's ConditionsPanelController.panel list for the counter
 * whose object name matches this bird, loads the fly texture, places the sprite at the static
 * birdCell on the play panel, and adds a TweenPosition that destroys the bird object when it
 * finishes. The static birdCell must be set before this object starts.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ConditionBird : MonoBehaviour {
    [SerializeField]
    GameObject bird;
    [SerializeField]
    UITexture icon;

    public const int CELL_WIDTH = 70;
    public const int CELL_HEIGHT = 70;
    public static int birdGem;

    public bool isNut;
	
    void Awake () {
		
    }
	
    void Start() {
        ScreenOrientation so = ScreenOrientation.LandscapeLeft;
        // Both landscape orientations share the LandscapeLeft key; every other orientation uses
        // Portrait.
        if ((Screen.orientation == ScreenOrientation.LandscapeLeft) || (Screen.orientation == ScreenOrientation.LandscapeRight)) {
            so = ScreenOrientation.LandscapeLeft;
        } else {
            so = ScreenOrientation.Portrait;
        }

        List<BaseConditionItem> ls = ConditionsPanelController.panel[so];
        Vector3 targetPos = new Vector3();
        int it = 0;
        // The scan starts at index 1 and it stays 0 when nothing matches, so the fallback target
        // is the entry at index 0.
        for (int i = 1; i < ls.Count; i++) {
            switch (ls[i].item.name) {
                case "ico_condition_02":
                    it = i;
                    break;
                case "ico_condition_03":
                    if (this.gameObject.name.Contains("bird_1")) { it = i; }
                    break;
                case "ico_condition_04":
                    if (this.gameObject.name.Contains("bird_2")) { it = i; }
                    break;
                case "ico_condition_05":
                    if (this.gameObject.name.Contains("bird_3")) { it = i; }
                    break;
                case "ico_condition_06":
                    if (this.gameObject.name.Contains("bird_4")) { it = i; }
                    break;
                case "ico_condition_07":
                    if (this.gameObject.name.Contains("bird_5")) { it = i; }
                    break;
                case "ico_condition_08":
                    if (this.gameObject.name.Contains("bird_6")) { it = i; }
                    break;
                default: break;
            }

            // Stops at the first matching counter.
            if (it == i) break;
        }
        icon.mainTexture = Resources.Load<Texture>("Gems/" + this.gameObject.name + "_fly");

        Transform target = (isNut) ? GameObject.Find("ico_nut").transform : ls[it].item.transform;
        targetPos = new Vector3(-target.worldToLocalMatrix.m03, -target.worldToLocalMatrix.m13);

        // Example: cell (2,3) with panel position (-200,150) gives x 2*70-200 = -60 and y
        // -(3*70-150) = -60.
        this.transform.localPosition = new Vector3((birdCell.x * CELL_WIDTH) + PlayPanel.playPanelPos.x, -((birdCell.y * CELL_HEIGHT) - PlayPanel.playPanelPos.y));

        // add script to move bird up
        this.transform.localScale = (isNut) ? new Vector3(0.8f, 0.8f, 1) : new Vector3(0.6f, 0.6f, 1);
        Vector3 from = this.transform.localPosition;
        Vector3 to = targetPos - new Vector3(0, 30);
        var mover = bird.AddComponent<TweenPosition>();
        mover.duration = 0.5f;
        mover.delay = 0.1f;
        mover.from = from;
        mover.to = to;
        mover.eventReceiver = bird;
        EventDelegate.Add(mover.onFinished, () => { Destroy(bird); });
		
        if (!isNut) {
            // Vector3.Angle is unsigned, so the z angle is never positive whichever side the
            // target lies on.
            this.transform.eulerAngles = new Vector3(0, 0, -Vector3.Angle(Vector3.up, to - from));
        }
    }

    public static Vector2 birdCell;

    void Set_Depth() {
        Destroy(bird);
    }
}

/*
 * Flies a rune icon from a board cell to its matching counter in the conditions panel, along a
 * cubic Bézier curve. The static runeGem and runeCell must be set before the object starts. Start
 * picks the sprite and the target counter from the item list that ConditionsPanelController
 * published, then builds the four control points. FixedUpdate moves the rune along the curve and
 * destroys the rune object near the end point.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionRune : MonoBehaviour
{
    /// <summary>
    /// Start reads these, so assign them before the rune is instantiated.
    /// </summary>
    public static int runeGem;
    public static Vector2 runeCell;

    public const int CELL_WIDTH = 70;
    public const int CELL_HEIGHT = 70;
    [SerializeField]
    private GameObject rune;
    [SerializeField]
    private tk2dSprite icon;

    public Vector3 P0, P1, P2, P3;
    public float deltaTime;
    /// <summary>
    /// Curve parameter; it starts at 0, grows by deltaTime on each FixedUpdate and is never
    /// clamped.
    /// </summary>
    private float time;

    private void Awake()
    {
    }

    private void Start()
	{
        ScreenOrientation orientation;

        // Folds the orientation to LandscapeLeft or Portrait, the same keys
        // ConditionsPanelController uses. If no panel was loaded under that key, the dictionary
        // indexer throws.
        if (Screen.orientation == ScreenOrientation.LandscapeLeft ||
            Screen.orientation == ScreenOrientation.LandscapeRight ||
            Screen.orientation == ScreenOrientation.Landscape)
        {
            orientation = ScreenOrientation.LandscapeLeft;
        }
        else
        {
            orientation = ScreenOrientation.Portrait;
        }

        List<BaseConditionItem> items = ConditionsPanelController.panel[orientation];
        Vector3 targetPosition;
        targetPosition = new Vector3();
        name = "rune_" + runeGem;
        // Index 0 holds the score item, so each search starts at 1. Any other gem, or a gem with
        // no match, aims at index 1, and when several names match the last one wins.
        int targetIndex = 1;
        if (runeGem == 10)
        {
            icon.SetSprite("rune_10_fly");
            for (int i = 1; i < items.Count; i++)
            {
                if (items[i].item.name == "ico_condition_27")
                {
                    targetIndex = i;
                }
            }
        }
        else if (runeGem == 6)
        {
            icon.SetSprite("rune_6_fly");
            for (int i = 1; i < items.Count; i++)
            {
                if (items[i].item.name == "ico_condition_28")
                {
                    targetIndex = i;
                }
            }
        }
        else if (runeGem == 11)
        {
            icon.SetSprite("rune_11_fly");
            for (int i = 1; i < items.Count; i++)
            {
                if (items[i].item.name == "ico_condition_26")
                {
                    targetIndex = i;
                }
            }
        }
        targetPosition = new Vector3
            (-items[targetIndex].item.transform.worldToLocalMatrix.m03,
            -items[targetIndex].item.transform.worldToLocalMatrix.m13, 0
            );

        transform.localScale = new Vector3(0.6f, 0.6f, 1);
        // Example: cell (2, 3) with playPanelPos (0, 0) gives P0 (140, -210, 0), P1 (60, -410, 0)
        // and, in portrait, P2 (60, -440, 0).
        P0 = new Vector3(
            runeCell.x * CELL_WIDTH + PlayPanel.playPanelPos.x * 1.15f,
            -runeCell.y * CELL_HEIGHT + PlayPanel.playPanelPos.y * 0.9f,
            0);
        P1 = new Vector3(
        60,
        -runeCell.y * CELL_HEIGHT  + PlayPanel.playPanelPos.y * 0.9f - 200f ,0);

        if (Screen.orientation == ScreenOrientation.LandscapeLeft)
        {
            P2 = new Vector3(-100,16f);
        }
        else
        {
            P2 = P1 - new Vector3(0, 30,0);
        }
        // Subtracting (-30, 10) puts the end point 30 to the right of the target and 10 below it.
        P3 = targetPosition-new Vector3(-30,10,0);
        transform.localPosition = new Vector3(
            runeCell.x*CELL_WIDTH+PlayPanel.playPanelPos.x*1.15f,
            -runeCell.y*CELL_HEIGHT+PlayPanel.playPanelPos.y*0.9f, 0);
    }

    private void Set_Depth()
    {

        Destroy(rune);
    }

    private void FixedUpdate() {
        time += deltaTime;
        transform.localPosition = Evaluate(time);

        // The rune object is destroyed only once the position comes within 1 unit of P3.
        if (Vector3.Distance(transform.localPosition, P3) < 1)
        {
            Set_Depth();
        }
    }
    
    /// <summary>
    /// Bernstein form: t = 0 gives P0, t = 1 gives P3, and t = 0.5 gives (P0 + 3P1 + 3P2 + P3) / 8.
    /// </summary>
    public Vector3 Evaluate(float t)
    {
        float oneMinusT = 1f - t;
        return
            oneMinusT * oneMinusT * oneMinusT * P0 +
            3f * oneMinusT * oneMinusT * t * P1 +
            3f * oneMinusT * t * t * P2 +
            t * t * t * P3;
    }
}

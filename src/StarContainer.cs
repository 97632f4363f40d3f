/*
 * Builds one empty star per configured position when it starts, then on Activate tells each star's
 * StarController to animate in turn. Each star starts activateTimeout later than the one before
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZalmeNex;
using TALTETRA;

public class StarContainer : MonoBehaviour
{
    [SerializeField]
    protected Vector3[] starPositions;

    [SerializeField]
    protected float activateTimeout;

    protected List<GameObject> starsObjects;

    public void Start()
    {
        starsObjects = new List<GameObject>();
        CreateStars();
    }

    /// <summary>
    /// Activates all the stars
    /// </summary>
    public void Activate()
    {
        // Example: with activateTimeout 0.5 and three stars, the delays are 0, 0.5 and 1.0.
        float timeout = 0;

        // Activate before Start has run finds no list and does nothing.
        if (starsObjects == null)
            return;

        foreach (GameObject item in starsObjects)
        {
            // The StarEmpty prefab must carry a StarController.
            item.GetComponent<StarController>().Activate(timeout);
            timeout += activateTimeout;
        }
    }

    /// <summary>
    /// Creates a star for each configured position
    /// </summary>
    protected void CreateStars()
    {
        foreach (Vector3 position in starPositions)
        {
            CreateStar(position);
        }
    }

    /// <summary>
    /// Creates star and place it on the certain position.
    /// </summary>
    /// <param name="starPosition">Position.</param>
    protected void CreateStar(Vector3 starPosition)
    {
        GameObject starEmpty = PrefabHelper.InstantiatePrefab("Sprites/Star/StarEmpty", this.gameObject, true);
        starEmpty.transform.localPosition = starPosition;
        // Every star is scaled to 0.3 and drawn at depth 7.
        starEmpty.transform.localScale = new Vector3(0.3f, 0.3f, 1f);        
        starEmpty.GetComponent<UIWidget>().depth = 7;
        starsObjects.Add(starEmpty);
    }
}

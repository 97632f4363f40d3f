/*
 * Builds a horizontally scrolling, looping strip of market windows and keeps it snapped to a grid.
 * LoadWindows clones the template window once for each library item that has marketAction set and
 * an id other than 16. It spaces the clones distanceWindow apart and shifts them so the window at
 * index currentWindow sits at the template's x. Drag moves every window and wraps any that leave
 * the strip to the other end, and Update eases them back onto the grid while the screen is not
 * touched. marketTransformItems and marketLibItems are parallel lists that share one index.
 * currentWindow is static, so its value carries over between panels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MarketPanel : MonoBehaviour
{
    [SerializeField]
    WindowMarketController windowMarket;

    public float distanceWindow;

    List<Transform> marketTransformItems = new List<Transform>();

    List<MarketLibItem> marketLibItems = new List<MarketLibItem>();

    /// <summary>
    /// Index of the centred window. LoadWindows and UpdatePositionWindow read it, Update rewrites
    /// it, and it survives across instances.
    /// </summary>
    public static int currentWindow = 0;

    void Awake()
    {

    }

    public List<WindowMarketController> LoadWindows(int boostId)
    {
        List<WindowMarketController> windows = new List<WindowMarketController>();

        // Sizes the collider to the screen so that a drag anywhere on it reaches the Drag handler.
        this.gameObject.GetComponent<BoxCollider>().size = new Vector3(Screen.width, Screen.height, 1);

        UIEventListener.Get(this.gameObject).onDrag += Drag;

        // The first pass finds the index of the window that sells exactly one drop of boostId. i
        // only counts items that pass the same filter as the second loop, so it matches j. If
        // several items match, the last one wins. If none match, currentWindow keeps its previous
        // value.
        if (boostId != 0)
        {
            int i = 0;

            foreach (MarketLibItem libItem in MarketLibrary.instance.items)
            {
                if (libItem.marketAction && libItem.id != 16)
                {
                    if (libItem.drops.GetBoostItems().Count == 1 && libItem.drops.GetBoostItems()[0].libItem == boostId)
                    {
                        currentWindow = i;
                    }
                    
                    i = i + 1;
                }
            }

        }

        int j = 0;

        foreach (MarketLibItem libItem in MarketLibrary.instance.items)
        {
            if (libItem.marketAction && libItem.id != 16)
            {
                this.marketLibItems.Add(libItem);
                GameObject window = (UnityEngine.GameObject)Instantiate(windowMarket.gameObject);
                window.transform.parent = this.gameObject.transform;
                marketTransformItems.Add(window.transform);
                window.transform.localScale = Vector3.one;
                window.transform.localPosition = windowMarket.transform.localPosition + new Vector3(distanceWindow * j, 0);
                // With the template at x=0, distanceWindow=500, j=3 and currentWindow=1, the
                // window goes to 1500 and then to 1000. y is reset to 0.
                window.transform.localPosition = new Vector3(window.transform.localPosition.x - distanceWindow * currentWindow, 0);
                window.SetActive(true);

                WindowMarketController marketController = window.GetComponent<WindowMarketController>();
                windows.Add(marketController);
                marketController.Load(libItem, UpdateInfo);
                j++;
            }
        }

        // The one-unit nudge applies the wrap-around and moves the strip off the grid, so Update's
        // snapping runs.
        Drag(gameObject, new Vector2(1, 0));

        return windows;
    }

    void Update()
    {
        if (Input.touchCount == 0 && marketTransformItems.Count != 0)
        {
            // Every window moves by the same amount, so checking the first one shows whether the
            // strip is off the grid.
            if (Mathf.Abs(Mathf.RoundToInt(marketTransformItems[0].localPosition.x)) % distanceWindow != 0)
            {

                // The window within half a spacing of x=0 becomes current. FindIndex yields -1 if
                // none is.
                currentWindow = marketTransformItems.FindIndex(t => Math.Abs(t.localPosition.x) < distanceWindow / 2);
                marketTransformItems.ForEach(item =>
                {
                    int _k = Mathf.RoundToInt(item.localPosition.x / distanceWindow);
                    // Each window moves 10% of the way toward its nearest slot on every frame.
                    // Snapping stops once the first window's rounded x is a multiple of
                    // distanceWindow.
                    item.localPosition = Vector3.Lerp(item.localPosition, new Vector3(distanceWindow * _k, 0), 0.1f);
                });
            }
        }
    }

    public void UpdatePositionWindow()
    {
        for (int i = 0; i < this.marketTransformItems.Count; i++)
        {
            Transform window = this.marketTransformItems[i];
            window.localPosition = windowMarket.transform.localPosition + new Vector3(distanceWindow * i, 0);
            window.localPosition = new Vector3(window.localPosition.x - distanceWindow * currentWindow, 0);
        }

        Drag(this.gameObject, new Vector2(1, 0));
    }

    void Drag(GameObject go, Vector2 delta)
    {
        marketTransformItems.ForEach(item =>
        {
            item.localPosition += new Vector3(delta.x, 0);

            // The strip spans Count*distanceWindow. With 4 windows at 500, any window past ±1000
            // shifts by 2000, so x=1100 becomes -900.
            if (Mathf.Abs(item.localPosition.x) > (marketTransformItems.Count * distanceWindow) / 2.0f)
            {
                item.localPosition = item.localPosition.x > 0 ? new Vector3(item.localPosition.x - marketTransformItems.Count * distanceWindow, 0) : new Vector3(item.localPosition.x + marketTransformItems.Count * distanceWindow, 0);
            }
        });
    }

    void UpdateInfo()
    {
        for (int i = 0; i < this.marketTransformItems.Count; i++)
        {
            MarketLibItem libItem = this.marketLibItems[i];

            // The owned-count label is refreshed only for windows that sell a single boost. A
            // missing entry in the user's boosts shows "0".
            if (libItem.drops.GetBoostItems().Count == 1)
            {
                Transform window = this.marketTransformItems[i];
                window.GetComponent<WindowMarketController>().yourItems.text = UserData.instance.boosts.ContainsKey(libItem.drops.GetBoostItems()[0].libItem) ? UserData.instance.boosts[libItem.drops.GetBoostItems()[0].libItem].ToString() : "0";
            }
        }
    }
}

/*
 * Shows a horizontal list over a large data set using a fixed pool of poolSize item objects, each
 * carrying an InfiniteItemBehaviorPF. InitTableViewImp rebuilds the pool and binds slots to
 * consecutive data indices from a start index. It records each data-index-to-pool-slot pair in
 * dataTracker. RepositionList then lays out the grid and panel after a 0.75 second delay. When an
 * item reports it has become invisible, ItemIsInvisible walks the tracked neighbours and moves
 * off-view items poolSize cells to the other end, rebinding each to a data index poolSize away.
 * Press and click reports from items are passed on through the two events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InfiniteListPopulatorPF : MonoBehaviour
{
    [SerializeField]
    Transform itemPrefab;

    [SerializeField]
    UIGrid grid;

    [SerializeField]
    private Transform leftBorder;

    /// <summary>
    /// Horizontal spacing between item centres. ReScaleList recomputes it as 365 times the scale
    /// factor, and pool items are placed at cellWidth / 2 + i * cellWidth.
    /// </summary>
    [SerializeField]
    private float cellWidth = 300;

    /// <summary>
    /// Number of pooled item objects. Data beyond the first poolSize entries after the start index
    /// is shown only by recycling these objects.
    /// </summary>
    [SerializeField]
    public int poolSize = 30;

    private List<Transform> itemsPool = new List<Transform>();
    /// <summary>
    /// Half of this value (5) is the offset from the invisible item's data index at which
    /// ItemIsInvisible starts scanning for items to recycle.
    /// </summary>
    private int extraBuffer = 10;
    private Hashtable dataTracker = new Hashtable(); // <dataIndex, poolIndex> pairs
    /// <summary>
    /// Copy of the last data set passed in, so RefreshTableView can rebuild from it at the stored
    /// start index.
    /// </summary>
    private ArrayList originalData = new ArrayList();

    public UIScrollView draggablePanel;

    public delegate void InfiniteItemIsPressed(int itemDataIndex, bool isDown);
    public event InfiniteItemIsPressed InfiniteItemIsPressedEvent;

    public delegate void InfiniteItemIsClicked(int itemDataIndex);
    public event InfiniteItemIsClicked InfiniteItemIsClickedEvent;

    private int startIndex = 0;

    /// <summary>
    /// Working copy that items are populated from; PopulateListItemWithIndex indexes into it by
    /// data index.
    /// </summary>
    ArrayList dataList = new ArrayList();

    public void Load( ArrayList dataList )
    {
        InitTableView(dataList, 0);
    }



    /// <summary>
    /// Scale applied to item objects and layout offsets; ReScaleList sets it from the screen shape.
    /// </summary>
    private float coefScale = 1f;

    private void Start()
    {
        coefScale = Screen.orientation == ScreenOrientation.Portrait ||
                    Screen.orientation == ScreenOrientation.PortraitUpsideDown
                        ? 1
                        : 1;

        if (itemPrefab == null)
        {
            Debug.LogError("InfiniteListPopulatorPF:: itemPrefab is not assigned");
        }

        if (itemPrefab.GetComponent<InfiniteItemBehaviorPF>() == null)
        {
            Debug.LogError("InfiniteListPopulatorPF:: itemPrefab is not InfinityItemBehavior");
        }
    }

    public void SetItemPrefab(Transform item)
    {
        itemPrefab = item;
    }

    /// <summary>
    /// Hands the data entry at dataIndex to the item's behaviour, which displays it.
    /// </summary>
    private void PopulateListItemWithIndex( Transform item, int dataIndex )
    {
        item.GetComponent<InfiniteItemBehaviorPF>().Load(dataList[dataIndex]);
    }

    /// <summary>
    /// Set while ItemIsInvisible runs and cleared when it ends.
    /// </summary>
    private bool isUpdatingList = false;

    /// <summary>
    /// Sends CheckVisibilty, with state as its argument, to every component on this object and all
    /// its children.
    /// </summary>
    public void CheckAllGrid( bool state )
    {
        gameObject.BroadcastMessage("CheckVisibilty", state);
    }

    public void SetOriginalData( ArrayList inDataList )
    {
        originalData = new ArrayList(inDataList);
    }

    public void RefreshTableView()
    {
        InitTableView(originalData, startIndex);
    }

    public void InitTableView(ArrayList inDataList, int inStartIndex)
    {
        // start init table immedeatly
        InitTableViewImp(inDataList, inStartIndex);
    }

    private void InitTableViewImp( ArrayList inDataList, int inStartIndex )
    {
        // RefreshPool destroys and recreates every pooled object, so all earlier bindings are gone
        // before dataTracker is cleared and rebuilt.
        RefreshPool();

        startIndex = inStartIndex;
        dataTracker.Clear();

        // Both lists are copied, so later changes to the caller's list do not reach the view.
        originalData = new ArrayList(inDataList);
        dataList = new ArrayList(inDataList);


        // listIndex counts the pool slots used. For example, with poolSize 30, start index 0 and
        // 100 entries, data 0 to 29 are bound to slots 0 to 29.
        int listIndex = 0;
        // Stops at poolSize items because GetItemFromPool returns null past that, or at the end
        // of dataList.
        for (int dataIndex = startIndex; dataIndex < dataList.Count; dataIndex++)
        {
            Transform t = GetItemFromPool(listIndex);
            if (t != null)
            {
                InitListItemWithIndex(t, dataIndex, listIndex);
                listIndex++;
            }
            else break;
        }

        Screen.orientation = Screen.orientation;
        ReScaleList();

        // Layout runs 0.75 seconds later through a by-name Invoke, so RepositionList must keep its
        // name.
        Invoke("RepositionList", .75f);

    }

    /// <summary>
    /// Lays out the grid, enables centring, and places each pool item at its cell centre. It sets
    /// the panel height from the orientation, then aligns the clip offset and spring target so the
    /// first item lines up against leftBorder.
    /// </summary>
    private void RepositionList()
    {
        grid.Reposition();

        if (!grid.GetComponent<UICenterOnChild>().enabled)
        {
            grid.GetComponent<UICenterOnChild>().enabled = true;
        }

        for (var i = 0; i < itemsPool.Count; i++)
        {
            var pool = (Transform) itemsPool[i];
            pool.localPosition = new Vector3(cellWidth / 2 + i * cellWidth, 0, 0);
        }

        var posX = Screen.height > Screen.width ? Screen.height - Screen.width : Screen.width - Screen.height;
        var coefY = Screen.orientation == ScreenOrientation.Portrait ||
                    Screen.orientation == ScreenOrientation.PortraitUpsideDown
                        ? 2*coefScale
                        : .8f*coefScale;
        // The height is 130 times 2 * coefScale in portrait and 130 times 0.8 * coefScale
        // otherwise; with coefScale 1 that gives 260 or 104.
        var panelY = 130 * coefY;

        transform.localPosition = new Vector3(0, panelY);

        if (itemsPool.Count > 0)
        {
            // x is the distance from the first item's centre to leftBorder's distance from the
            // origin. It is reduced by 3% in portrait and by 1% otherwise.
            var x = (Mathf.Abs(leftBorder.localPosition.x) - ((Transform) itemsPool[0]).localPosition.x)*
                    (Screen.orientation == ScreenOrientation.Portrait ||
                     Screen.orientation == ScreenOrientation.PortraitUpsideDown ? .97f : .99f);

            GetComponent<UIPanel>().clipOffset = new Vector2(transform.localPosition.x - 100 * coefScale - x, -25);
            GetComponent<UIPanel>().enabled = true;

            if (GetComponent<SpringPanel>() != null)
            {
                transform.GetComponent<SpringPanel>().target = new Vector2( -((Transform) itemsPool[0]).localPosition.x - 100 * coefScale - x, panelY);
                transform.GetComponent<SpringPanel>().enabled = true;
            }
        }

        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    /// <summary>
    /// Derives coefScale from the screen shape: the long-to-short side ratio truncated to two
    /// decimals, and posX, the difference between the sides. Portrait uses ratio * (1 - 200 / posX)
    /// only when the ratio equals 1.77 and that product exceeds 1.1. Landscape uses posX / 256 /
    /// 1.5 when posX is a multiple of 256 other than 256; for example, 1024 gives 4 / 1.5, about
    /// 2.67. Otherwise the scale is 1. cellWidth and every grid child's scale then follow from it.
    /// </summary>
    public void ReScaleList()
    {
        var scaleCoef = Screen.height > Screen.width
                            ? (float) Screen.height/(float) Screen.width
                            : (float) Screen.width/(float) Screen.height;
        float posX = Screen.height > Screen.width ? Screen.height - Screen.width : Screen.width - Screen.height;

        var scaleInNumber = (float)(scaleCoef - (scaleCoef % 0.01));
        var compressCoef = (scaleInNumber * (1 - (100 / posX) * 2f));
        coefScale = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown
                        ? scaleInNumber == 1.77f && compressCoef > 1.1f ? compressCoef : 1f
                        : posX % 256 == 0 && (posX / 256) != 1 ? (posX / 256) / 1.5f : 1f;

        cellWidth = 365 * coefScale;

        for (var i = 0; i < grid.transform.childCount; i++)
        {
            grid.GetChild(i).localScale = new Vector3(coefScale, coefScale, 1);
        }
    }

    /// <summary>
    /// Binds a pooled item to a data index and records its pool slot in dataTracker. The slot is
    /// read from itemsPool[poolIndex], which is the same object as item when InitTableViewImp calls
    /// this. Hashtable.Add throws if the data index is already tracked.
    /// </summary>
    private void InitListItemWithIndex(Transform item, int dataIndex, int poolIndex)
    {
        InfiniteItemBehaviorPF itemBehavior = item.GetComponent<InfiniteItemBehaviorPF>();
        itemBehavior.itemDataIndex = dataIndex;
        itemBehavior.listPopulator = this;
		itemBehavior.panel = draggablePanel.panel;

        PopulateListItemWithIndex(item, dataIndex);

        InfiniteItemBehaviorPF poolitemBehavior = ((Transform)itemsPool[poolIndex]).GetComponent<InfiniteItemBehaviorPF>();
		dataTracker.Add(poolitemBehavior.itemDataIndex, poolitemBehavior.itemNumber);
    }

    /// <summary>
    /// Recycles an item from oldIndex to newIndex. The item jumps poolSize cells in the direction
    /// of the move, is repopulated, and its pool slot is re-keyed in dataTracker. For example, with
    /// poolSize 30 and cellWidth 365, moving data 3 to 33 shifts the item 10950 units right.
    /// </summary>
    private void PrepareListItemWithIndex(Transform item, int newIndex, int oldIndex)
    {
        if (newIndex > oldIndex)
        {
            // Moving to a higher data index shifts the item right, and to a lower one shifts it
            // left.
            item.localPosition += new Vector3((float)poolSize * cellWidth, 0, 0);
        } else {
            item.localPosition -= new Vector3((float)poolSize * cellWidth, 0, 0);
        }

        item.GetComponent<InfiniteItemBehaviorPF>().itemDataIndex = newIndex;

        PopulateListItemWithIndex(item, newIndex);

        // Add comes before Remove because the pool slot is read from the old key.
        dataTracker.Add(newIndex, dataTracker[oldIndex]);
        dataTracker.Remove(oldIndex);
   
    }

    /// <summary>
    /// Receives the pool slot of an item that left view, and recycles only when there is more data
    /// than pool items. If the next data index is tracked and visible, it scans downward from five
    /// below and moves each tracked, invisible item poolSize indices higher. If the previous index
    /// is tracked and visible, it scans upward from five above and moves items poolSize indices
    /// lower. Each scan stops at the first untracked index.
    /// </summary>
    public IEnumerator ItemIsInvisible(int itemNumber)
    {

        if (isUpdatingList == true)
        {
            yield return null;
        }

        isUpdatingList = true;

        if (dataList.Count > poolSize)
        {
            Transform item = (Transform)itemsPool[itemNumber];

            int checkIndex = 0;

            // check item on right
            checkIndex = item.GetComponent<InfiniteItemBehaviorPF>().itemDataIndex;
            int testIndex = 0;

            if (dataTracker.ContainsKey(checkIndex + 1))
            {
                InfiniteItemBehaviorPF itembehavior2 =
                    ((Transform)itemsPool[(int)dataTracker[checkIndex + 1]]).GetComponent<InfiniteItemBehaviorPF>();

                if (itembehavior2 != null)
                {
                    if (itembehavior2.verifyVisibility())
                    {
                        // For example, an item at data index 12 starts the downward scan at 7.
                        testIndex = checkIndex - extraBuffer / 2;

                        if (dataTracker.ContainsKey(testIndex))
                        {
                            for (int i = testIndex; i >= 0; i--)
                            {
                                if (dataTracker.ContainsKey(i))
                                {
                                    itembehavior2 =
                                        ((Transform)itemsPool[(int)dataTracker[i]]).GetComponent<InfiniteItemBehaviorPF>();
                                    if (itembehavior2 != null)
                                    {
                                        if (!itembehavior2.verifyVisibility())
                                        {
                                            item = (Transform)itemsPool[(int)dataTracker[i]];

                                            // Indices whose target i + poolSize would pass the end
                                            // of the data are left as they are.
                                            if (i + poolSize < dataList.Count && i > -1)
                                            {
                                                PrepareListItemWithIndex(item, i + poolSize, i);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

            }

            if (dataTracker.ContainsKey(checkIndex - 1))
            {
                InfiniteItemBehaviorPF itembehavior2 =
                    ((Transform)itemsPool[(int)dataTracker[checkIndex - 1]]).GetComponent<InfiniteItemBehaviorPF>();

                if (itembehavior2 != null)
                {
                    if (itembehavior2.verifyVisibility())
                    {
                        // For example, an item at data index 12 starts the upward scan at 17.
                        testIndex = checkIndex + extraBuffer / 2;

                        if (dataTracker.ContainsKey(testIndex))
                        {
                            for (int i = testIndex; i < dataList.Count; i++)
                            {
                                if (dataTracker.ContainsKey(i))
                                {
                                    itembehavior2 =
                                        ((Transform)itemsPool[(int)dataTracker[i]]).GetComponent<InfiniteItemBehaviorPF>();
                                    if (itembehavior2 != null)
                                    {
                                        if (!itembehavior2.verifyVisibility())
                                        {
                                            item = (Transform)itemsPool[(int)dataTracker[i]];

                                            // Indices whose target i - poolSize would be negative
                                            // are left as they are.
                                            if (i - poolSize > -1 && i < dataList.Count)
                                            {
                                                PrepareListItemWithIndex(item, i - poolSize, i);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                                
                            }
                        }
                    }
                }

            }
        }

        isUpdatingList = false;
    }

    /// <summary>
    /// Passes an item's press state and data index to subscribers; nothing happens when there are
    /// none.
    /// </summary>
    public void itemIsPressed(int itemDataIndex, bool isDown)
    {
        if (InfiniteItemIsPressedEvent != null)
        {
            InfiniteItemIsPressedEvent(itemDataIndex, isDown);
        }
    }

    /// <summary>
    /// Passes a clicked item's data index to subscribers; nothing happens when there are none.
    /// </summary>
    public void itemClicked(int itemDataIndex)
    {
        if (InfiniteItemIsClickedEvent != null)
        {
            InfiniteItemIsClickedEvent(itemDataIndex);
        }
    }

    /// <summary>
    /// Activates and returns slot i, or returns null outside 0 to poolSize - 1. The null return is
    /// how InitTableViewImp detects that the pool is used up.
    /// </summary>
    private Transform GetItemFromPool(int i)
    {
        if (i >= 0 && i < poolSize)
        {
            itemsPool[i].gameObject.SetActive(true);
            return (Transform)itemsPool[i];
        }
        
        return null;
    }

    /// <summary>
    /// Destroys every existing pool object, then creates poolSize inactive copies of itemPrefab
    /// under the grid. Each copy is numbered by its slot and spaced one cellWidth apart. Unity
    /// removes destroyed objects at the end of the frame, so old and new items exist together until
    /// then.
    /// </summary>
    private void RefreshPool()
    {
        for (int i = 0; i < itemsPool.Count; i ++)
        {
            Destroy(((Transform)itemsPool[i]).gameObject);
        }
        itemsPool.Clear();

        for (int i = 0; i < poolSize; i++)
        {
            Transform item = (Transform)Instantiate(itemPrefab);
            item.gameObject.SetActive(false);
            item.GetComponent<InfiniteItemBehaviorPF>().itemNumber = i;
            item.localPosition = new Vector3(cellWidth / 2 + i * cellWidth, item.localPosition.y, item.localPosition.z);
            item.parent = grid.transform;
            item.localScale = Vector3.one;
            itemsPool.Add(item);
        }
    }
}

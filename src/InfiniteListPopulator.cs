/*
 * Shows a long data list with a fixed pool of row objects. InitTableView copies the data, rebuilds
 * the pool and binds row j to data index startIndex + j, then after 0.1 s lays rows out top to
 * bottom at cellHeight spacing. dataTracker maps each bound data index to the pool slot showing
 * it. When a row reports itself invisible, ItemIsInvisible finds rows that have scrolled past and
 * moves each one a whole pool length to the other end, rebinding it to the data index poolSize
 * further on or back. Row clicks and presses come back out through the two events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InfiniteListPopulator : MonoBehaviour
{
	public delegate void InfiniteItemIsPressed(int itemDataIndex, bool isDown);
	public delegate void InfiniteItemIsClicked(int itemDataIndex);
	
	[SerializeField]
	private float cellHeight = 100.0f;
	
	[SerializeField]
	private int poolSize = 30;
	
	
	[SerializeField]
	private UITable table;

	[SerializeField]
	private Transform itemPrefab;
	
	public UIScrollView draggablePanel;
	
	private List<Transform> itemsPool = new List<Transform>();
	private int startIndex;
	/// <summary>
	/// Half of it, 5, is how many data indices behind the row that just went off screen recycling
	/// starts, leaving a margin next to the visible area.
	/// </summary>
	private int extraBuffer = 10;
	private bool isUpdatingList = false;
	
	/// <summary>
	/// Keys are data indices currently bound to a row, values are pool slot numbers (itemNumber);
	/// Hashtable.Add throws if one data index is bound twice.
	/// </summary>
	private Hashtable dataTracker = new Hashtable();
    private System.Collections.ArrayList originalData = new System.Collections.ArrayList();
	private System.Collections.ArrayList dataList = new System.Collections.ArrayList();
	
	public event InfiniteItemIsPressed InfiniteItemIsPressedEvent;
	public event InfiniteItemIsClicked InfiniteItemIsClickedEvent;

    public void Load(System.Collections.ArrayList dataList)
    {
        InitTableView(dataList, 0);
    }

	void Start()
	{
		if (itemPrefab == null) {
			Debug.LogError("InfiniteListPopulator:: itemPrefab is not assigned");
		}
		if (itemPrefab.GetComponent<InfiniteItemBehavior>() == null) {
			Debug.LogError("InfiniteListPopulator:: itemPrefab is not InfinityItemBehavior");
		}
	}
	
	private void PopulateListItemWithIndex(Transform item, int dataIndex)
	{
		item.GetComponent<InfiniteItemBehavior>().Load(dataList[dataIndex]);
	}

    /// <summary>
    /// Replaces only the copy that RefreshTableView rebinds; the rows on screen keep their data
    /// until then.
    /// </summary>
    public void SetOriginalData(System.Collections.ArrayList inDataList)
    {
        originalData = new System.Collections.ArrayList(inDataList);
    }

    /// <summary>
    /// Rebinds from the start index passed to the last InitTableView.
    /// </summary>
    public void RefreshTableView()
    {
        InitTableView(originalData, startIndex);
    }
	
	public void InitTableView(System.Collections.ArrayList inDataList, int inStartIndex)
	{
		InitTableViewImp(inDataList, inStartIndex);
	}
	
	private void InitTableViewImp(System.Collections.ArrayList inDataList, int inStartIndex)
	{
		// RefreshPool destroys every old row and builds fresh inactive ones, so earlier bindings
		// are gone before the tracker is cleared.
		RefreshPool();
		
		startIndex = inStartIndex;
		dataTracker.Clear();
		originalData = new System.Collections.ArrayList(inDataList);
		dataList = new System.Collections.ArrayList(inDataList);

		int j = 0;
		// Stops when the data runs out or GetItemFromPool returns null past the pool; with start
		// 0, 12 items fill slots 0 to 11 and slots 12 to 29 stay inactive.
		for (int i = startIndex; i < dataList.Count; ++i)
		{
			Transform item = GetItemFromPool(j);
			if (item != null)
			{
				InitListItemWithIndex(item, i, j);
				j += 1;
			}
			else
			{
				break;
			}
		}
		
		// Delayed so the table holds the new rows before Reposition runs; RepositionList then
		// resets the scroll to the start and overwrites row positions.
		Invoke("RepositionList", 0.1f);
	}
	
	void RepositionList()
	{
		table.Reposition();
		draggablePanel.SetDragAmount(0, 0, false);
		
		for (int i = 0; i < itemsPool.Count; ++i)
		{
            var pos = itemsPool[i].localPosition;
			// Slot i goes to y = -(cellHeight/2 + i·cellHeight); with 100-unit cells slot 0 sits
			// at -50 and slot 2 at -250.
			itemsPool[i].localPosition = new Vector3(pos.x, -(cellHeight/2+i*cellHeight), pos.z);
		}
	}
	
	private void InitListItemWithIndex(Transform item, int dataIndex, int poolIndex)
	{
		InfiniteItemBehavior behaviour = item.GetComponent<InfiniteItemBehavior>();
		behaviour.itemDataIndex = dataIndex;
		behaviour.listPopulator = this;
		behaviour.panel = draggablePanel.panel;
	
		this.PopulateListItemWithIndex(item, dataIndex);
		InfiniteItemBehavior itemBehavior = itemsPool[poolIndex].GetComponent<InfiniteItemBehavior>();
		// itemsPool[poolIndex] is the same row GetItemFromPool returned, so this records data
		// index to that row's slot.
		dataTracker.Add(itemBehavior.itemDataIndex, itemBehavior.itemNumber);
	}
	
	private void PrepareListItemWithIndex(Transform item, int newIndex, int oldIndex)
	{	
		// A row taking a smaller data index jumps up by poolSize·cellHeight, otherwise down; with
		// 30 rows of 100 units that is 3000 units, one full pool length.
		if (newIndex < oldIndex)
		{
			item.localPosition = item.localPosition + new Vector3(0, poolSize*cellHeight, 0);
		}
		else
		{
			item.localPosition = item.localPosition - new Vector3(0, poolSize*cellHeight, 0);
		}
		
		item.GetComponent<InfiniteItemBehavior>().itemDataIndex = newIndex;
		PopulateListItemWithIndex(item, newIndex);

		// Moves the slot to the new key before dropping the old one; the new index must not
		// already be tracked or Add throws.
		dataTracker.Add(newIndex, (int)dataTracker[oldIndex]);
		dataTracker.Remove(oldIndex);
	}
	
	public IEnumerator ItemIsInvisible(int itemNumber)
	{
		// When another pass is marked as running this waits one frame and then continues.
		if (isUpdatingList)
		{
			yield return null;
		}
		
		isUpdatingList = true;
		// With no more items than rows every item already has a row, so nothing is recycled.
		if (dataList.Count > poolSize)
		{
			Transform item = itemsPool[itemNumber];
			
			int itemBeginningIndex = 0;
			itemBeginningIndex = item.GetComponent<InfiniteItemBehavior>().itemDataIndex;
			
			int indexToVerifyCorrectOrder = 0;
			InfiniteItemBehavior verifyItem = null;
			// If the next data index is visible the hidden row has left the top: hidden rows from
			// five indices earlier back toward 0 get index i + poolSize, e.g. hidden row 20 with
			// 21 visible rebinds 15 to 45 when there are at least 46 items.
			if (dataTracker.ContainsKey(itemBeginningIndex+1))
			{
				verifyItem = itemsPool[(int)dataTracker[itemBeginningIndex+1]].GetComponent<InfiniteItemBehavior>();
				if (verifyItem != null && verifyItem.verifyVisibility())
				{				
					indexToVerifyCorrectOrder = itemBeginningIndex-extraBuffer/2;
				
					if (dataTracker.ContainsKey(indexToVerifyCorrectOrder))
					{
						// Walks backwards and stops at the first data index that has no row.
						for (int i=indexToVerifyCorrectOrder; i>=0; --i)
						{
							if (dataTracker.ContainsKey(i))
							{
								verifyItem = itemsPool[(int)dataTracker[i]].GetComponent<InfiniteItemBehavior>();
								if (verifyItem != null && !verifyItem.verifyVisibility())
								{
									item = itemsPool[(int)dataTracker[i]];
									if (i+poolSize < dataList.Count && i > -1)
									{
										PrepareListItemWithIndex(item, i+poolSize, i);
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
			
			// Mirror case: a visible previous index means the row left the bottom, so hidden rows
			// from five indices further on move to i - poolSize while that stays at or above 0.
			if (dataTracker.ContainsKey(itemBeginningIndex-1))
			{
				verifyItem = itemsPool[(int)dataTracker[itemBeginningIndex-1]].GetComponent<InfiniteItemBehavior>();
				if (verifyItem != null && verifyItem.verifyVisibility())
				{
					indexToVerifyCorrectOrder = itemBeginningIndex+extraBuffer/2;
					
					if (dataTracker.ContainsKey(indexToVerifyCorrectOrder))
					{
						for (int i = indexToVerifyCorrectOrder; i < dataList.Count; i++)
						{
							if (dataTracker.ContainsKey(i))
							{
								verifyItem = itemsPool[(int)dataTracker[i]].GetComponent<InfiniteItemBehavior>();
								if (verifyItem != null && !verifyItem.verifyVisibility())
								{
									item = itemsPool[(int)dataTracker[i]];
									if (i-poolSize > -1 && i < dataList.Count)
									{
										PrepareListItemWithIndex(item, i-poolSize, i);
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
		
		isUpdatingList = false;
    }
	
	public void itemIsPressed(int itemDataIndex, bool isDown)
	{
		if (InfiniteItemIsPressedEvent != null)
		{
			InfiniteItemIsPressedEvent(itemDataIndex, isDown);
		}
	}
	
	/// <summary>
	/// Called from a row's OnClick with the data index bound to that row.
	/// </summary>
	public void itemClicked(int itemDataIndex)
	{
		if (InfiniteItemIsClickedEvent != null)
		{
			InfiniteItemIsClickedEvent(itemDataIndex);
		}
	}

	private Transform GetItemFromPool(int i)
	{
        // Valid slots are 0 to poolSize - 1; anything else returns null, which ends the fill loop.
        if(i >= 0 && i < poolSize)
        {
            itemsPool[i].gameObject.SetActive(true);
            return itemsPool[i];
        }
        return null;
	}
	
	private void RefreshPool()
	{
        // Resets poolSize to 30 whatever the inspector set, so every rebuild makes 30 rows.
        poolSize = 30;
        for (int i = 0; i < itemsPool.Count; i++)
        {
            Destroy(itemsPool[i].gameObject);
        }

        itemsPool.Clear();
        for (int i = 0; i < poolSize; ++i)
		{
            Transform item = (Transform)Instantiate(itemPrefab);
			item.gameObject.SetActive(false);
			// itemNumber is the slot index stored as dataTracker's value and passed back through
			// ItemIsInvisible.
			item.GetComponent<InfiniteItemBehavior>().itemNumber = i;

            var localPosition = item.localPosition;
			item.localPosition = new Vector3(localPosition.x, -(cellHeight/2+i*cellHeight), localPosition.z);
			item.parent = table.transform;
			item.localScale = Vector3.one;

			itemsPool.Add(item);
		}
	}
}

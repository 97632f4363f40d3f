/*
 * Fills the spell book grid with one cell per spell book boost and lays it out for the screen
 * orientation. Start queues three delayed steps in order: create the cells, size and reposition
 * the grid, then mark cells near the right edge, because that test reads positions the layout
 * sets. An orientation change closes open info popups and repeats the last two steps. Boost count
 * changes refresh the cells through UserData events, which OnDestroy removes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpellbookController : MonoBehaviour
{
    [SerializeField]

    private UIPanel windowPanel;

    [SerializeField]
    private GameObject spellbookItemPrefab;

    [SerializeField]
    private GameObject gridGameObject;

    /// <summary>
    /// Both are read from the grid object in Awake; the sprite's size drives the cell sizes.
    /// </summary>
    private UIGrid grid;

    private UISprite gridBackground;

    /// <summary>
    /// Filled by CreateGridItems; SetupGrid divides by its count.
    /// </summary>
    private List<SpellBookItemController> itemControllersList = new List<SpellBookItemController>();

    private void Awake()
    {
        grid = gridGameObject.GetComponent<UIGrid>();
        gridBackground = gridGameObject.GetComponent<UISprite>();
        // Subscribed here and removed in OnDestroy.
        SceneManager.instance.onScreenOrientationChange += OnOrientationChange;
    }

    private void Start()
    {
        this.Invoke(0.1f, () => 
        {
            CreateGridItems();
        });

        this.Invoke(0.2f, () =>
        {
            SetupGrid();
        });

        this.Invoke(0.21f, () =>
        {
            FindRightElements();
        });
    }

    private void CreateGridItems()
    {
        foreach (BoostLibItem item in BoostLibrary.instance.items)
        {
            if (item.IsFromSpellbook())
            {
                SpellBookItemController spellbookObject = NGUITools.AddChild(gridGameObject, spellbookItemPrefab).GetComponent<SpellBookItemController>();
                // The item is looked up again by id through GetItem and passed in with
                // OnBoostClick as the click handler.
                spellbookObject.Load(BoostLibrary.instance.GetItem(item.id), OnBoostClick);
                spellbookObject.CheckNeedSetGrey();

                // Each cell listens for count changes so it can refresh its number and lift the
                // grey tint once the player owns the boost.
                UserData.instance.onBoostCountChange += spellbookObject.UpdateCount;
                UserData.instance.onBoostCountChange += spellbookObject.CheckNeedSetWhite;
                itemControllersList.Add(spellbookObject);
            }
        }
    }

    /// <summary>
    /// Reads the background width and the laid-out positions, so it must follow SetupGrid.
    /// </summary>
    private void FindRightElements()
    {
        foreach (SpellBookItemController spellbook in itemControllersList)
        {
            spellbook.CheckIsFromRigthBoundOfGrid(gridBackground.width);
        }
    }

    /// <summary>
    /// Portrait: three per row, cell width width/3, row count rounded up; 7 items give 3
    /// rows. Landscape: one row of equal cells. With no items the sizes divide by zero.
    /// </summary>
    private void SetupGrid()
    {
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            // Integer division: a width of 700 over three columns gives 233.
            grid.cellWidth = gridBackground.width / 3;
            grid.cellHeight = gridBackground.height / (int)System.Math.Ceiling((double)(itemControllersList.Count / 3f));

            grid.maxPerLine = 3;
        }
        else
        {
            // A width of 1000 with 4 items gives cells 250 wide.
            grid.cellWidth = gridBackground.width / itemControllersList.Count;
            grid.cellHeight = gridBackground.height;

            grid.maxPerLine = 0;
        }

        // Reposition applies the new cell sizes to the children.
        grid.Reposition();
    }

    private void CloseAllSpellbookInfos()
    {
        foreach (SpellBookItemController spellbookItem in itemControllersList)
        {
            spellbookItem.CloseSpellBookInfo();
        }
    }

    /// <summary>
    /// Open popups are closed first because their side may no longer match the new layout.
    /// </summary>
    private void OnOrientationChange(ScreenOrientation orientation)
    {
        CloseAllSpellbookInfos();

        // Uses the same delays as Start, so bounds are checked after the grid is laid out again.
        this.Invoke(0.2f, () =>
        {
            SetupGrid();
        });

        this.Invoke(0.21f, () =>
        {
            FindRightElements();
        });
    }

    /// <summary>
    /// Only one info popup is open at a time: all are closed, then the pressed cell's popup opens.
    /// Every cell registered here is a SpellBookItemController.
    /// </summary>
    private void OnBoostClick(BoostItemController pressedItemController)
    {
        CloseAllSpellbookInfos();
        ((SpellBookItemController)pressedItemController).ShowSpellBookInfo();
    }

    /// <summary>
    /// Unhooks every cell and the orientation handler so the singletons stop calling into destroyed
    /// objects.
    /// </summary>
    private void OnDestroy()
    {
        foreach (SpellBookItemController spellbookItem in itemControllersList)
        {
            UserData.instance.onBoostCountChange -= spellbookItem.UpdateCount;
            UserData.instance.onBoostCountChange -= spellbookItem.CheckNeedSetWhite;
        }

        SceneManager.instance.onScreenOrientationChange -= OnOrientationChange;
    }
}

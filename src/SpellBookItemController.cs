/*
 * Spell book cell built on the boost item. It records whether its x position is past a threshold
 * near the grid's right edge and shows its right or left info object to match. It also greys its
 * icon while the player count is zero or less.
 */
using UnityEngine;

public class SpellBookItemController : BoostItemController
{
    /// <summary>
    /// Width reserved for a cell's background when testing against the right edge.
    /// </summary>
    private const float BACKGROUND_WIDTH = 246f;

    public bool IsFromRigthBoundOfGrid
    {
        get;
        set;
    }

    [SerializeField]
    private GameObject leftSpellBookInfoGameObject;

    [SerializeField]
    private GameObject rightSpellBookInfoGameObject;

    public void CheckIsFromRigthBoundOfGrid(float gridWidth)
    {
        // For a grid width of 1000 the threshold is 500 - 246 = 254. An item at x 300 counts as
        // near the right bound, and one at x 100 does not.
        IsFromRigthBoundOfGrid = transform.localPosition.x > gridWidth / 2 - BACKGROUND_WIDTH;
    }

    /// <summary>
    /// Relies on CheckIsFromRigthBoundOfGrid having run after the latest layout.
    /// </summary>
    public void ShowSpellBookInfo()
    {
        if (IsFromRigthBoundOfGrid)
        {
            rightSpellBookInfoGameObject.SetActive(true);
        }
        else
        {
            leftSpellBookInfoGameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides both sides, since either one may be showing.
    /// </summary>
    public void CloseSpellBookInfo()
    {
        rightSpellBookInfoGameObject.SetActive(false);
        leftSpellBookInfoGameObject.SetActive(false);
    }

    /// <summary>
    /// Only greys the icon; restoring white is left to CheckNeedSetWhite.
    /// </summary>
    public void CheckNeedSetGrey()
    {
        if(playerCount <= 0)
        {
            icon.color = Color.grey;
        }
    }

    /// <summary>
    /// Only changes an icon that is exactly grey, so other tints stay.
    /// </summary>
    public void CheckNeedSetWhite()
    {
        if(icon.color == Color.grey && playerCount > 0)
        {
            icon.color = Color.white;
        }
    }
}

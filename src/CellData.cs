/*
 * Holds the runtime state of one field cell: its element list from level data, flags derived from
 * it, the current gem, links to eight neighbours and portal partners, and its mechanics. Load
 * fills elements and flags from a FieldCellStruct and snapshots the neighbour links. Transform
 * methods step the shell, shell pearl, block or ravel to its next library element. The constructor
 * callbacks fire when a shell or shell pearl is gone. Fall rules, neighbour queries and save
 * restore all read the same element list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CellData
{
	/// <summary>
	/// TransformShell and TransformShellPearl call these when a chain ends. Both default to null in
	/// the constructor, so a cell built without them must not reach that point.
	/// </summary>
	private readonly Action<CellData> OnShellRemoved;
	private readonly Action<CellData> OnShellPearlRemoved;
	
    public List<CellElementLibItem> elements = new List<CellElementLibItem>();
    public int row;
    public int col;
    public bool enabled;
    public GemData gem;
    public ColorLibItem shellColor;

    public bool hasCrystall;
    public bool hasGenerator;
    public bool hasFloor;
    public bool hasFetter;
    public bool hasFog;
    public bool hasSphere;
    public bool hasIvy;
    public bool hasGood;
    public bool hasBad;
    public bool hasTornado;
    public bool hasPearl;
    public bool hasRuneReceiver;
    public bool hasMovableGarbageStartPosition;
    public bool hasAntilineGarbageStartPosition;
    public bool hasBirdStartPosition;
    public bool hasBubbleStartPosition;
    public bool hasPortalColorConverter;
    public bool hasTimerBombStartPosition;
    public bool hasChameleon;

    public bool hasPortal;
    public int portalID;
    public bool hasPortalInput;

    public int lockCount { get; set; }
    public bool hitLock;
    public bool isUntouchable;

    public bool isMechanicsBody; 
    public bool isNoExist;

    public CellElementLibItem shell;
    public CellElementLibItem shellPearl;
    public CellElementLibItem block;
    public CellElementLibItem ravel;

    public CellData topCell;
    public CellData bottomCell;
    public CellData leftCell;
    public CellData rightCell;

    public CellData topLeftCell;
    public CellData topRightCell;
    public CellData bottomLeftCell;
    public CellData bottomRightCell;

    public CellData topPortalCell;
    public CellData bottomPortalCell;

    public IMechanics mechanics;

    private List<CellData> neighbors;

    /// <summary>
    /// Computed from the gem on each read; false when the cell has no gem.
    /// </summary>
    public bool hasMovableGarbageGem { get { return gem != null && GemLibrary.instance.IsMovableGarbageItem(gem.libItem); } }
    public bool hasAntilineGarbageGem { get { return gem != null && GemLibrary.instance.IsAntilineGarbageItem(gem.libItem); } }
    public bool hasBirdGem { get { return gem != null && GemLibrary.instance.IsBirdItem(gem.libItem); } }
    public bool hasTimerBomb { get { return gem != null && GemLibrary.instance.IsTimerBombItem(gem.libItem); } }
    public bool hasBubble { get { return gem != null && GemLibrary.instance.IsBubbleItem(gem.libItem); } }

	
    public float lastGemFallSpeed;

    public CellData(int row, int col, Action<CellData> callback = null, Action<CellData> callback2 = null)
    {
        this.row = row;
        this.col = col;
        OnShellRemoved = callback;
        OnShellPearlRemoved = callback2;
	}

    public void Load(FieldCellStruct source)
    {
        // Only loaded cells are enabled, and the fall-rule methods treat a disabled cell as
        // allowing every move.
        enabled = true;
        foreach(int id in source.elements)
            elements.Add(CellElementLibrary.instance.GetItem(id));

        CellElementLibrary library = CellElementLibrary.instance;

        hasGenerator = elements.Contains(library.generatorItem);
        hasFloor = elements.Contains(library.floorItem);
        hasFetter = elements.Contains(library.fetterItem);
        hasFog = elements.Contains(library.fogItem);
        hasTornado = elements.Contains(library.tornadoItem);
        hasRuneReceiver = elements.Contains(library.runeRecieverItem);
        hasMovableGarbageStartPosition = elements.Contains(library.movableGarbageStartPositionItem);
        hasAntilineGarbageStartPosition = elements.Contains(library.antilineGarbageStartPositionItem);
        hasBirdStartPosition = elements.Contains(library.birdStartPosition);
        hasPortalColorConverter = elements.Contains(library.colorConverterPortalItem);
        hasTimerBombStartPosition = elements.Contains(library.timerBombStartPosition);
        hasIvy = elements.Contains(library.ivy);
        hasGood = elements.Contains(library.good);
        hasBad = elements.Contains(library.bad);
        hasSphere = elements.Contains(library.sphere);
        hasCrystall = elements.Contains(library.crystall);
        // A portal with id 0 counts as no portal; portalID and hasPortalInput are set only when a
        // portal exists, otherwise they keep earlier values.
        hasPortal = source.portal == null ? false : source.portal.id != 0;
        shellColor = source.colorShell != null ? ColorLibrary.instance.GetItem(source.colorShell.color) : null;
        hasChameleon = elements.Contains(library.chameleonItem);
        hasPearl = elements.Contains(library.pearlItem);

        if (hasPortal)
        {
            hasPortalInput = source.portal.isInput;
            portalID = source.portal.id;
        }

        // Each Update method picks the first matching element in list order, or null when none
        // matches.
        UpdateShell();
        UpdateShellPearl();
        UpdateBlock();
        UpdateRavel();

        // Copies the neighbour references as they are now, so neighbour fields must be set before
        // Load, and later changes to them are not seen. Edge cells keep null entries.
        neighbors = new List<CellData>() { topCell, topRightCell, rightCell, bottomRightCell, bottomCell, bottomLeftCell, leftCell, topLeftCell };
    }

    private void UpdateShell()
    {
        shell = null;
        foreach (CellElementLibItem item in elements)
            if (item.isShell)
            {
                shell = item;
                break;
            }
    }

    private void UpdateShellPearl()
    {
        shellPearl = null;
        foreach (CellElementLibItem item in elements)
            if (item.isShellPearl)
            {
                shellPearl = item;
                break;
            }
    }

    private void UpdateBlock()
    {
        block = null;
        foreach (CellElementLibItem item in elements)
        {
            if (item.isBlock)
            {
                block = item;
                break;
            }
        }
    }

    private void UpdateRavel()
    {
        ravel = null;
        foreach (CellElementLibItem item in elements)
        {
            if (item.isRavel)
            {
                ravel = item;
                break;
            }
        }
    }

    public bool TestAllowsSwapOutGem()
    {
        return gem != null && !hasFetter;
    }

    /// <summary>
    /// Swaps only the gem references; elements and flags stay with each cell.
    /// </summary>
    public void SwapGemWith(CellData other)
    {
        var tmp = gem;
        gem = other.gem;
        other.gem = tmp;
    }

    /// <summary>
    /// Only unit steps are recognised, and the row delta is tested first: (1, 1) gives bottomCell,
    /// while (0, 0) or (2, 0) gives null.
    /// </summary>
    public CellData GetAdjacentCell(int rowDelata, int colDelta)
    {
        if (rowDelata == 1) return bottomCell;
        if (rowDelata == -1) return topCell;
        if (colDelta == 1) return rightCell;
        if (colDelta == -1) return leftCell;
        return null;
    }

    /// <summary>
    /// Find returns the first fetter entry, so each call removes one entry while the flag is
    /// cleared.
    /// </summary>
    public void RemoveFetter()
    {
        CellElementLibItem item = elements.Find((CellElementLibItem el) => {
            return el.id == CellElementLibrary.instance.fetterItem.id;
        });
        elements.Remove(item);
        hasFetter = false;
    }

    public void RemovePearl()
    {
        CellElementLibItem item = elements.Find((CellElementLibItem el) => {
            return el.id == CellElementLibrary.instance.pearlItem.id;
        });
        elements.Remove(item);
        hasPearl = false;
    }

    public void RemoveFog()
    {
        CellElementLibItem item = elements.Find((CellElementLibItem el) => {
            return el.id == CellElementLibrary.instance.fogItem.id;
        });
        elements.Remove(item);
        hasFog = false;
    }

    /// <summary>
    /// Adds another fog entry even when one is present; each RemoveFog call removes a single entry.
    /// </summary>
    public void AddFog()
    {
        elements.Add(CellElementLibrary.instance.fogItem);
        hasFog = true;
    }

    public void RemoveTornado()
    {
        CellElementLibItem item = elements.Find((CellElementLibItem el) => {
            return el.id == CellElementLibrary.instance.tornadoItem.id;
        });
        elements.Remove(item);
        hasTornado = false;
    }

    public void AddTornado()
    {
        elements.Add(CellElementLibrary.instance.tornadoItem);
        hasTornado = true;
    }

    /// <summary>
    /// Requires a current shell, since its nextCellElement is read. A non-null next element
    /// replaces the old one and plays the ice sound. A null result means the shell is gone: the
    /// glass sound plays and OnShellRemoved reports this cell.
    /// </summary>
    public void TransformShell()
    {
        elements.Remove(shell);
        shell = CellElementLibrary.instance.GetItem(shell.nextCellElement);

        if (shell != null)
        {
            AudioManager.instance.Play("shell_2_ice");
            elements.Add(shell);
        }
        else
        {
            AudioManager.instance.Play("shell_1_glass");
            OnShellRemoved(this);
        }
    }

    /// <summary>
    /// When the chain ends, the removal callback runs before the caught-pearl count is raised;
    /// hasPearl itself is not cleared here.
    /// </summary>
    public void TransformShellPearl()
    {
        elements.Remove(shellPearl);
        shellPearl = CellElementLibrary.instance.GetItem(shellPearl.nextCellElement);

        if (shellPearl != null)
        {
            elements.Add(shellPearl);
        }
        else
        {
            OnShellPearlRemoved(this);

            if (hasPearl)
            {
                PlayPanel.instance.level.IncreaseCurrentCatchedPearlCount(1);
            }
        }
    }

    public void TransformBlock()
    {
        elements.Remove(block);
        block = CellElementLibrary.instance.GetItem(block.nextCellElement);

        if (block != null)
            elements.Add(block);
    }

    /// <summary>
    /// Checks ravel for null before reading nextCellElement, so it can be called when the cell has
    /// no ravel.
    /// </summary>
    public void TransformRavel()
    {
        elements.Remove(ravel);

        if (ravel != null)
        {
            ravel = CellElementLibrary.instance.GetItem(ravel.nextCellElement);

            if (ravel != null)
                elements.Add(ravel);
        }
    }

    /// <summary>
    /// All three rules return true for a disabled cell. Vertical fall out is also blocked by a
    /// floor, which does not block diagonal fall out or fall in; those two share one condition.
    /// </summary>
    public bool IsAllowsVerticalFallOut()
    {
        return !(enabled && (hasFloor || hasFetter || block != null || hasFog || hasTornado || ravel != null));
    }

    public bool IsAllowsDiagonalFallOut()
    {
        return !(enabled && (hasFetter || block != null || hasFog || hasTornado || ravel != null));
    }

    public bool IsAllowsVerticalFallIn()
    {
        return !(enabled && (hasFetter || block != null || hasFog || hasTornado || ravel != null));
    }

    /// <summary>
    /// Returns a new list on each call, so callers can change it; entries for missing neighbours
    /// are null.
    /// </summary>
    public List<CellData> GetNeighborsList(bool withSelf = false)
    {
        List<CellData> tmp = new List<CellData>(neighbors);
        if (withSelf)
            tmp.Add(this);

        return tmp;
    }

    public bool IsNeighbors(CellData cell)
    {
        return neighbors.IndexOf(cell) > -1;
    }

    /// <summary>
    /// Euclidean distance in grid units from column and row: start (row 0, col 0) to target (row 3,
    /// col 4) gives sqrt(16 + 9) = 5.
    /// </summary>
    public static float GetNormalDistance(CellData startCell, CellData targetCell)
    {
        int tx = targetCell.col;
        int ty = targetCell.row;

        int sx = startCell.col;
        int sy = startCell.row;

        float dx = (tx - sx) * (tx - sx);
        float dy = (ty - sy) * (ty - sy);

        float dist = (float)System.Math.Sqrt(dx + dy);
        return dist;
    }

    /// <summary>
    /// Adopts the saver's list rather than copying it. Only some flags are rebuilt here; others,
    /// such as floor, keep their earlier values. The gem is cleared so
    /// it can be placed again afterwards.
    /// </summary>
    public void RestoreFromSave(CellDataSaver data)
    {
        CellElementLibrary cellElementLib = CellElementLibrary.instance;
        elements = data.elements;

        // These flags match by library id, whereas Load uses reference Contains checks.
        hasFetter = data.elements.Find(delegate (CellElementLibItem el)
        {
            return el.id == cellElementLib.fetterItem.id;
        }) != null;

        hasFog = data.elements.Find(delegate (CellElementLibItem el)
        {
            return el.id == cellElementLib.fogItem.id;
        }) != null;

        hasTornado = data.elements.Find(delegate (CellElementLibItem el)
        {
            return el.id == cellElementLib.tornadoItem.id;
        }) != null;

        hasChameleon = data.elements.Find(delegate (CellElementLibItem el)
        {
            return el.id == cellElementLib.chameleonItem.id;
        }) != null;

        hasPearl = data.elements.Find(delegate (CellElementLibItem el)
        {
            return el.id == cellElementLib.pearlItem.id;
        }) != null;

        // Shell, shell pearl, block and ravel are re-derived so they point at entries of the
        // restored list.
        UpdateShell();
        UpdateShellPearl();
        UpdateBlock();
        UpdateRavel();

        gem = null;
    }
}

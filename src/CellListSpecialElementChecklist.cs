/*
 * Scans a board's cell list and records which special elements appear, in static flags and
 * dictionaries, so the results are shared by every instance and outlive the object. Loading only
 * ever sets flags to true, so results from successive constructions accumulate until Clear resets
 * them. For shells, pearl shells and blocks, each dictionary collects the element's library id
 * plus every id reached by following nextCellElement through the element library, so it holds the
 * whole chain of ids that element can turn into. Colored shells go to a separate dictionary and
 * also register their shell color.
 */
using System.Collections.Generic;
public class CellListSpecialElementChecklist
{
    public static bool hasBlock = false;
    public static bool hasFloor = false;
    public static bool hasShell = false;
    public static bool hasPearlShell = false;
    public static bool hasFetter = false;
    public static bool hasPortal = false;
    public static bool hasFog = false;
    public static bool hasTornado = false;
    public static bool hasPearl = false;
    public static bool hasColoredShell = false;
    public static bool hasRuneReciever = false;
    public static bool hasPortalConverter = false;
    public static bool hasChameleon = false;
    /// <summary>
    /// Each dictionary stays null until the first matching cell is loaded, so callers must handle
    /// null when that element is absent; only true is ever stored, so the keys act as a set.
    /// </summary>
    public static Dictionary<int, bool> blockDict;
    public static Dictionary<int, bool> shellDict;
    public static Dictionary<int, bool> shellPearlDict;
    public static Dictionary<int, bool> shellColorDict;
    public static Dictionary<int, bool> coloredShellLibItemDict;

    /// <summary>
    /// Loading runs in the constructor, so creating an instance is what fills the shared statics.
    /// </summary>
    public CellListSpecialElementChecklist(List<CellData> list)
    {
        Load(list);
    }

    void Load(List<CellData> list)
    {
        foreach(var item in list)
        {
            if (item.hasFetter == true) { hasFetter = true; }
            if (item.hasFog == true) { hasFog = true; }
            if (item.hasTornado == true) { hasTornado = true; }
            if (item.hasPearl == true) { hasPearl = true; }
            if (item.hasPortal == true) { hasPortal = true; }
            if (item.hasPortalColorConverter == true) { hasPortalConverter = true; }
            if (item.hasRuneReceiver == true) { hasRuneReciever = true; }
            if (item.hasFloor == true) { hasFloor = true; }
            // A shell goes into exactly one of the two shell groups depending on isColored, so
            // hasShell and hasColoredShell describe different cells.
            if (item.shell != null)
            {
                if (item.shell.isColored)
                {
                    TryFillColoredShellList(item);
                    TryFillShellColorList(item);
                    hasColoredShell = true;
                }
                else
                {
                    TryFillShellList(item);
                    hasShell = true;
                }
            }
            if (item.shellPearl != null)
            {
                TryFillShellPearlList(item);
                hasPearlShell = true;
            }
            if (item.block != null)
            {
                TryFillBlockList(item);
                hasBlock = true;
            }
            if (item.hasChameleon == true) { hasChameleon = true; }
        }
    }

    void TryFillShellColorList(CellData cell) //Это добавляет ссылки на каждый цвет раковины на доске
    {
        if (shellColorDict == null) { shellColorDict = new Dictionary<int, bool>(); }
        // An id already present stops work early; since only true is ever stored, a repeated color
        // is a no-op.
        if (shellColorDict.ContainsKey(cell.shellColor.id))
        {
            if (shellColorDict[cell.shellColor.id] == true) { return; }
        }
        shellColorDict[cell.shellColor.id] = true;
    }

    void TryFillColoredShellList(CellData cell) //Это добавляет ссылки на каждую цветную раковину на доске
    {
        if (coloredShellLibItemDict == null) { coloredShellLibItemDict = new Dictionary<int, bool>(); }
        if (coloredShellLibItemDict.ContainsKey(cell.shell.id))
        {
            if (coloredShellLibItemDict[cell.shell.id] == true) { return; }
        }
        coloredShellLibItemDict[cell.shell.id] = true;
        // Walks the nextCellElement chain until the library returns null or an id already recorded
        // is met; the second stop ends a cyclic chain and skips chains already walked from an
        // earlier cell. Example: shell 5 -> 6 -> 7 -> null records 5, 6 and 7, and a later cell
        // with shell 6 returns at once.
        var curr = CellElementLibrary.instance.GetItem(cell.shell.nextCellElement);
        while (curr != null)
        {
            if (coloredShellLibItemDict.ContainsKey(curr.id))
            {
                if (coloredShellLibItemDict[curr.id] == true) { break; }
            }
            coloredShellLibItemDict[curr.id] = true;
            curr = CellElementLibrary.instance.GetItem(curr.nextCellElement);
        }
    }

    void TryFillShellList(CellData cell) //Это добавляет ссылки на каждую раковину на доске
    {
        if (shellDict == null) { shellDict = new Dictionary<int, bool>(); }
        if (shellDict.ContainsKey(cell.shell.id))
        {
            if (shellDict[cell.shell.id] == true) { return; }
        }
        shellDict[cell.shell.id] = true;
        // Same chain walk as for colored shells, but into the plain shell dictionary.
        var curr = CellElementLibrary.instance.GetItem(cell.shell.nextCellElement);
        while (curr != null)
        {
            if (shellDict.ContainsKey(curr.id))
            {
                if (shellDict[curr.id] == true) { break; }
            }
            shellDict[curr.id] = true;
            curr = CellElementLibrary.instance.GetItem(curr.nextCellElement);
        }
    }

    void TryFillShellPearlList(CellData cell) //Это добавляет ссылки каждую жемчужину внутри раковины на доске
    {
        if (shellPearlDict == null) { shellPearlDict = new Dictionary<int, bool>(); }
        if (shellPearlDict.ContainsKey(cell.shellPearl.id))
        {
            if (shellPearlDict[cell.shellPearl.id] == true) { return; }
        }
        shellPearlDict[cell.shellPearl.id] = true;
        // Walks the pearl element's chain the same way, stopping on null or an id already
        // recorded.
        var curr = CellElementLibrary.instance.GetItem(cell.shellPearl.nextCellElement);
        while (curr != null)
        {
            if (shellPearlDict.ContainsKey(curr.id))
            {
                if (shellPearlDict[curr.id] == true) { break; }
            }
            shellPearlDict[curr.id] = true;
            curr = CellElementLibrary.instance.GetItem(curr.nextCellElement);
        }
    }

    void TryFillBlockList(CellData cell) //Это добавляет ссылки на каждый камень на доске
    {
        if (blockDict == null) { blockDict = new Dictionary<int, bool>(); }
        if (blockDict.ContainsKey(cell.block.id))
        {
            if (blockDict[cell.block.id] == true) { return; }
        }
        blockDict[cell.block.id] = true;
        // Same chain walk for blocks, stopping on null or a recorded id.
        var curr = CellElementLibrary.instance.GetItem(cell.block.nextCellElement);
        while (curr != null)
        {
            if (blockDict.ContainsKey(curr.id))
            {
                if (blockDict[curr.id] == true) { break; }
            }
            blockDict[curr.id] = true;
            curr = CellElementLibrary.instance.GetItem(curr.nextCellElement);
        }
    }

    /// <summary>
    /// Resets every static flag and sets the dictionaries to null; this is needed before scanning
    /// another board, because Load never clears earlier results.
    /// </summary>
    public void Clear()
    {
        hasBlock = false;
        hasFloor = false;
        hasShell = false;
        hasPearlShell = false;
        hasFetter = false;
        hasPortal = false;
        hasFog = false;
        hasTornado = false;
        hasPearl = false;
        hasColoredShell = false;
        hasRuneReciever = false;
        hasPortalConverter = false;
        hasChameleon = false;
        blockDict = null;
        shellDict = null;
        shellPearlDict = null;
        shellColorDict = null;
        coloredShellLibItemDict = null;
    }
}

/*
 * Holds a level's board as a grid of cells and runs the queries the game makes over it. Load
 * builds the grid in steps that must run in order: create the cells, link each cell to its
 * neighbours, apply the saved level data, then link portal pairs once portal flags are known.
 * Cells report removed shells through callbacks, and those callbacks turn the counters into
 * progress events. Fall checks, fog growth and start-position lookups walk list or the neighbour
 * links. CellListDataSaver and RestoreFromSave snapshot and restore the per-cell state and two
 * counters.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;

public class CellListData {

    /// <summary>
    /// Both delegates receive how many items have been removed so far, not how many remain.
    /// </summary>
    public delegate void ShellCountChangeDelegate(int count);  
    public delegate void ShellPearlCountChangeDelegate(int count);

    public ShellCountChangeDelegate onShellCountChange;
    public ShellPearlCountChangeDelegate onShellPearlCountChange;

    public int rowCount { get; private set; }
    public int colCount { get; private set; }
    public int cellCount { get; private set; }
    /// <summary>
    /// Jagged array indexed as matrix[row][col], filled row by row in CreateCells.
    /// </summary>
    public CellData[][] matrix { get; private set; }
    /// <summary>
    /// Holds the same cells as matrix in row-major order after Load. RestoreFromSave reorders it,
    /// and Clear empties it.
    /// </summary>
    public List<CellData> list { get; private set; }

    public CellListData() {
        list = new List<CellData>();
    }

    public int shellCount { get; private set; }
    public int shellPearlCount { get; private set; }
    public int startRavelCount { get; private set; }
    /// <summary>
    /// Set to the same count as startRavelCount during loading and left public so other code can
    /// change it as ravels go away; it is saved and restored on its own.
    /// </summary>
    public int currentRavelCount;
    public bool chameleonModeLevel {
        get {
            return chameleonCellList.Count > 0;
        }
    }
    public bool tornadoModeLevel {
        get {
            return tornadoCellList.Count > 0;
        }
    }
    public List<CellData> chameleonCellList = new List<CellData>();
    public List<CellData> tornadoCellList = new List<CellData>();
    public CellListSpecialElementChecklist specialElementChecklist;
    public bool hasTimerBombsStartPositions;
    public bool hasIvy;
    public bool hasGood;
    public bool hasBad;
    public bool hasSphere;
    public bool hasCrystall; 
    public bool fogModeLevel;

    /// <summary>
    /// GetFogGrowth only adds fog while this is true, and it sets this back to false when no
    /// neighbour can take fog.
    /// </summary>
    public bool needCreateNewFog;

    /// <summary>
    /// Load appends to list and adds to the counters and flags, so Clear has to run between two
    /// loads for list to match the new matrix.
    /// </summary>
    public void Load(LevelLibItem level) {
        shellCount = 0;
        shellPearlCount = 0;
        rowCount = level.rowCount;
        colCount = level.colCount;
        // For example, a 9 by 7 level gives 63 cells.
        cellCount = rowCount * colCount;
        matrix = new CellData[rowCount][];
        CreateCells();
        SetupCellsLinks();
        LoadCells(level);
        SetupPortalCellsLinks();
        // Built last because it reads list after every cell has its loaded contents.
        specialElementChecklist = new CellListSpecialElementChecklist(list);
    }

    private void CreateCells() {
        for (var i = 0; i < rowCount; i++) {
            var row = new List<CellData>();
            for (var j = 0; j < colCount; j++) {
                // Each cell gets the two removal callbacks, so its shell events feed the counters
                // of this instance.
                var cell = new CellData(i, j, OnCellShellRemoved, OnCellShellPearlRemoved);
                row.Add(cell);
                list.Add(cell);
            }
            matrix[i] = row.ToArray();
        }
    }

    private void OnCellShellRemoved(CellData cell) {
        shellCount--;

        if (onShellCountChange != null) {
            // The value sent is the number removed so far: with 5 shells loaded, the first removal
            // drops shellCount to 4 and sends 1.
            onShellCountChange(totalShell - shellCount);
        }
    }

    private void OnCellShellPearlRemoved(CellData cell) {
        shellPearlCount--;

        if (onShellPearlCountChange != null) {
            onShellPearlCountChange(totalShellPearl - shellPearlCount);
        }
    }

    /// <summary>
    /// Gives each cell up to eight neighbour links. Links that would point off the grid are left
    /// unassigned, so in a 3 by 3 grid cell (0,0) gets only right, bottomRight and bottom.
    /// </summary>
    private void SetupCellsLinks() {
        for (var i = 0; i < rowCount; i++) {
            var row = matrix[i];
            for (var j = 0; j < colCount; j++) {
                var cell = row[j];
                if (j > 0) {
                    cell.leftCell = row[j - 1];
                    if (i > 0) {
                        // Diagonal links sit inside the column test so that j - 1 and j + 1 stay
                        // in range. The row test guards i - 1 and i + 1.
                        cell.topLeftCell = matrix[i - 1][j - 1];
                    }
                    if (i + 1 < rowCount) {
                        cell.bottomLeftCell = matrix[i + 1][j - 1];
                    }
                }
                if (j + 1 < colCount) {
                    cell.rightCell = row[j + 1];
                    if (i > 0) {
                        cell.topRightCell = matrix[i - 1][ j + 1];
                    }
                    if (i + 1 < rowCount) {
                        cell.bottomRightCell = matrix[i + 1][j + 1];
                    }
                }
                if (i > 0) {
                    cell.topCell = matrix[i - 1][j];
                }
                if (i + 1 < rowCount) {
                    cell.bottomCell = matrix[i + 1][j];
                }
            }
        }
    }

    /// <summary>
    /// The flags here are only ever set to true and never reset here; Clear resets them, along with
    /// the ravel counters and the chameleon and tornado lists.
    /// </summary>
    private void LoadCells(LevelLibItem level) {
        foreach (var savedCell in level.cells) {
            // Only cells named in the level data are loaded; any other cell keeps the state it was
            // created with.
            var cell = matrix[savedCell.row][savedCell.col];
            cell.Load(savedCell);
            if (cell.shell != null) {
                shellCount++;
            }
            if (cell.shellPearl != null) {
                shellPearlCount++;
            }
            if (!fogModeLevel && cell.hasFog) {
                fogModeLevel = true;
            }
            if (cell.hasTornado) {
                tornadoCellList.Add(cell);
            }
            if (cell.hasTimerBombStartPosition) {
                hasTimerBombsStartPositions = true;
            }
            if(cell.hasIvy){
                hasIvy = true;
            }
            if(cell.hasGood){
                hasGood = true;
            }
            if(cell.hasBad){
                hasBad = true;
            }
            if(cell.hasSphere){
                hasSphere = true;
            }
            if(cell.hasCrystall){
                hasCrystall = true;
            }
            if (cell.hasChameleon) {
                chameleonCellList.Add(cell);
            }
            if (cell.ravel != null) {
                startRavelCount++;
                currentRavelCount++;
            }
        }
        // The totals are fixed here, so the callbacks can later report removed counts against
        // them.
        totalShell = shellCount;
        totalShellPearl = shellPearlCount;
    }

    /// <summary>
    /// A portal cell without an input is an exit and gets the input with the same portalID as its
    /// topPortalCell. An input gets the matching exit as its bottomPortalCell. If no partner exists
    /// the link is null.
    /// </summary>
    private void SetupPortalCellsLinks() {
        foreach (var cell in list) {
            if (cell.hasPortal && !cell.hasPortalInput) {
                cell.topPortalCell = FindPortalSourceCellForFallOut(cell);
            }
            if (cell.hasPortal && cell.hasPortalInput) {
                cell.bottomPortalCell = FindPortalReceiverCellForFallIn(cell);
            }
        }
    }

    /// <summary>
    /// Returns the first match in list order, so if several inputs share one portalID only the
    /// first is linked.
    /// </summary>
    private CellData FindPortalSourceCellForFallOut(CellData target) {
        foreach (var cell in list) {
            if (cell.hasPortal && cell.hasPortalInput && cell.portalID == target.portalID) {
                return cell;
            }
        }
        return null;
    }

    private CellData FindPortalReceiverCellForFallIn(CellData target) {
        foreach (var cell in list) {
            if (cell.hasPortal && !cell.hasPortalInput && cell.portalID == target.portalID) {
                return cell;
            }
        }
        return null;
    }

    /// <summary>
    /// Scans every cell on each call and stops at the first match.
    /// </summary>
    public bool hasMovableGarbageStartPosition {
        get {
            foreach (var cell in list) {
                if (cell.hasMovableGarbageStartPosition) {
                    return true;
                }
            }
            return false;
        }
    }

    public List<CellData> GetMovableGarbageStartPositions() {
        List<CellData> garbageStartPositionCells = new List<CellData>();
        foreach (var cell in list) {
            if (cell.hasMovableGarbageStartPosition) {
                garbageStartPositionCells.Add(cell);
            }
        }
        return garbageStartPositionCells;
    }

    /// <summary>
    /// Decides whether a gem may slide diagonally into cell. It refuses the top row and any cell
    /// holding a block, fog, tornado or ravel. It allows a portal exit and a cell whose upper
    /// neighbour is a portal input. Otherwise the diagonal fill is refused only when the cell above
    /// can pass gems straight down and has a source above it, so diagonal fill happens only where
    /// vertical supply is cut off.
    /// </summary>
    public bool IsAllowsFallInDiagonal(CellData cell) {
        if (cell.row == 0 || cell.block != null || cell.hasFog || cell.hasTornado || cell.ravel != null) {
            return false;
        }
        if (cell.hasPortal && !cell.hasPortalInput) {
            return true;
        }
        // topCell is set here because row 0 has already returned, and SetupCellsLinks links a top
        // cell for every row above 0.
        var topCell = cell.topCell;
        if (topCell.hasPortalInput) {
            return true;
        }
        if (topCell.IsAllowsVerticalFallOut() && TestCellHasSource(topCell))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the first color bomb in list order, or null if there is none.
    /// </summary>
    public CellData FindColorBombCell() {
        foreach (var cell in list) {
            if (cell.gem != null && GemLibrary.instance.IsColorBombItem(cell.gem.libItem)) {
                return cell;
            }
        }
        return null;
    }
 
    /// <summary>
    /// Keeps the cells that are enabled and free of blocks, fog, tornado and ravel, the same
    /// blockers IsAllowsFallInDiagonal rejects.
    /// </summary>
    public List<CellData> GetEnabledCellArray() {
        List<CellData> enabledCells = new List<CellData>();
        foreach (var cell in list) {
            if(cell.enabled && cell.block == null && !cell.hasFog && !cell.hasTornado &&  cell.ravel == null){
				enabledCells.Add(cell);
			}
        }
        return enabledCells;
    }

    /// <summary>
    /// Recursive search upward for anything that can feed gems into cell. An enabled cell with a
    /// generator, a gem or a portal exit counts as a source. The search stops at row 0 and at a
    /// portal input above. Straight-down supply is tried first, then the two upper diagonals of an
    /// enabled cell. Every call moves one row up, so the depth is at most rowCount.
    /// </summary>
    private bool TestCellHasSource(CellData cell) {
        if (cell.enabled) {
            if (cell.hasGenerator || cell.gem != null || (cell.hasPortal && !cell.hasPortalInput)) {
                return true;
            }
        }
        if (cell.row == 0) {
            return false;
        }
        var topCell = cell.topCell;
        if (topCell.hasPortalInput) {
            return false;
        }
        // The vertical step does not require cell to be enabled, so supply can pass down through a
        // disabled cell, while the diagonal steps below need both cells enabled.
        if (topCell.IsAllowsVerticalFallOut() && TestCellHasSource(topCell)) {
            return true;
        }
        if (cell.enabled) {
            var cell1 = cell.topLeftCell;
            if (cell1 != null && cell1.enabled && cell1.IsAllowsDiagonalFallOut() && TestCellHasSource(cell1)) {
                return true;
            }
            var cell2 = cell.topRightCell;
            if (cell2 != null && cell2.enabled && cell2.IsAllowsDiagonalFallOut() && TestCellHasSource(cell2)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks the next cell for fog to spread into, or returns null. Candidates are the allowed
    /// orthogonal neighbours of every fog cell. Nuts and bubbles are skipped, and neighbours with
    /// simple gems are preferred over special ones.
    /// </summary>
    public CellData GetFogGrowth() {
        List<CellData> presentFogCells = new List<CellData>();
        foreach (var cell in list) {
            if (cell.hasFog) {
                presentFogCells.Add(cell); 
            }
        }
        Func<CellData> TryCreateFog = () => {
            CellData resultCell = null;
            var simpleCellList = new List<CellData>();
            var specialCellList = new List<CellData>();
            foreach (var cell in presentFogCells) {
                var neighborCells = GetNeighborAllowedForFogCells(cell);
                // A neighbour shared by two fog cells is added twice, once for each fog cell.
                foreach (var neighborCell in neighborCells) {
                    // Reading neighborCell.gem is safe here because GetNeighborAllowedForFogCells
                    // only returns cells whose gem is not null.
                    if(GemLibrary.instance.IsNutItemState(neighborCell.gem.libItem)){
                        continue;
                    }
                    if(GemLibrary.instance.IsBubbleItem(neighborCell.gem.libItem)){
                        continue;
                    }
                    if (GemLibrary.instance.IsSimpleItem(neighborCell.gem.libItem)) {
                        simpleCellList.Add(neighborCell);
                    }
                    else  {
                        specialCellList.Add(neighborCell);
                    }
                }
            }
            if (simpleCellList.Count > 0) {
                resultCell = simpleCellList.PFGetRandomElement();
            }
            else if (specialCellList.Count > 0) {
                resultCell = specialCellList.PFGetRandomElement();
            }
            return resultCell;
        };
        if (needCreateNewFog && presentFogCells.Count > 0) {
            var cell = TryCreateFog();
            if (cell != null) {
                return cell;
            }else {
                // With no candidate left, spreading is switched off, and later calls return null
                // until needCreateNewFog is set again.
                needCreateNewFog = false;
            }
        }
        return null;
    }
    /// <summary>
    /// Returns false when no view is registered for the gem. Callers must pass a cell with a gem,
    /// which IsAllowedForFog checks first.
    /// </summary>
    private bool IsCrystall(CellData cell){
        return PlayPanel.instance.gemsLayer.gemViews.ContainsKey(cell.gem) && PlayPanel.instance.gemsLayer.gemViews[cell.gem].isCrystall;
    }

    private bool IsSphere(CellData cell){
        return PlayPanel.instance.gemsLayer.gemViews.ContainsKey(cell.gem) && PlayPanel.instance.gemsLayer.gemViews[cell.gem].isSphere;
    }

    /// <summary>
    /// Only the four orthogonal neighbours are candidates. The mechanics check tests the neighbour,
    /// not the fog cell itself.
    /// </summary>
    private List<CellData> GetNeighborAllowedForFogCells(CellData cell) {
        Func<CellData, bool> IsAllowedForFog = (arg) => {
            // The && chain short-circuits, so arg.gem is known to be non-null before gem.libItem
            // and the view lookups run.
            return arg != null && arg.enabled && arg.gem != null && !arg.hasFetter && arg.block == null && !arg.hasFog && !arg.hasTornado && !arg.gem.libItem.isGuidable && !arg.hasMovableGarbageGem && 
            !arg.hasAntilineGarbageGem && !arg.hasBirdGem && !arg.hasTimerBomb && !IsCrystall(arg)  && !IsSphere(arg) && arg.mechanics == null;
        };
        List<CellData> resultList = new List<CellData>();
        var leftCell = cell.leftCell;
        var rightCell = cell.rightCell;
        var topCell = cell.topCell;
        var bottomCell = cell.bottomCell;
        // Edge cells put null entries into this list, and IsAllowedForFog rejects them.
        List<CellData> cells = new List<CellData>(){leftCell, rightCell, topCell, bottomCell};
        foreach (var CellData in cells) {
            if (IsAllowedForFog(CellData)) {
                resultList.Add(CellData);
            }
        }
        return resultList;
    }

    public bool hasShell { 
        get {
            return shellCount > 0;
        }
    }
    public bool hasShellPearl {
        get {
            return shellPearlCount > 0;
        }
    }

    public bool HasNuts {
        get {
            foreach (var cells in list) {
                if(cells.gem != null && GemLibrary.instance.IsNutItemState(cells.gem.libItem)){
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Set once per Load from the loaded counts and used as the base of the removed-count events.
    /// </summary>
    private int totalShell;
    private int totalShellPearl;

    public int TotalShell() {
        return totalShell;
    }

    public int TotalShellPearl() {
        return totalShellPearl;
    }

    public bool hasAntilineGarbageStartPosition {
        get {
            foreach (var cell in list) {
                if (cell.hasAntilineGarbageStartPosition) {
                    return true;
                }
            }
            return false;
        }
    }

    public List<CellData> GetAntilineGarbageStartPositions() {
        List<CellData> garbageStartPositionCells = new List<CellData>();
        foreach (var cell in list) {
            if (cell.hasAntilineGarbageStartPosition) {
                garbageStartPositionCells.Add(cell);
            }
        }
        return garbageStartPositionCells;
    }

    public List<CellData> GetBirdStartPosition() {
        List<CellData> resultList = new List<CellData>();
        foreach (var cell in list) {
            if (cell.hasBirdStartPosition) {
                resultList.Add(cell);
            }
        }
        return resultList;
    }

    /// <summary>
    /// The save order becomes the new list order. Cells missing from the save drop out of list but
    /// stay in matrix. shellPearlCount is recounted from the restored cells; the totals are not
    /// restored here.
    /// </summary>
    public void RestoreFromSave(LevelDataSaver save) {
        shellCount = save.cells.shellCount;
        currentRavelCount = save.cells.currentRavelCount;
        shellPearlCount = 0;
        list.Clear();
        foreach (var savedCell in save.cells.savedList) {
            var cell = matrix[savedCell.row][savedCell.col];
            cell.RestoreFromSave(savedCell);
            if (cell.shellPearl != null) {
                shellPearlCount++;
            }
            list.Add(cell);
        }
    }

    public void Clear() {
        matrix = new CellData[0][];
        list.Clear();
        cellCount = 0;
        rowCount = 0;
        colCount = 0;
        specialElementChecklist.Clear();
        hasTimerBombsStartPositions = false;
        hasIvy = false;
        hasGood = false;
        hasBad = false;
        hasSphere = false;
        hasCrystall = false;
        fogModeLevel = false;
        tornadoCellList.Clear();
        chameleonCellList.Clear();
        startRavelCount = 0;
        currentRavelCount = 0;
    }
}

/// <summary>
/// Takes a snapshot of every cell in the list it is given. The two counters are left at zero here
/// and must be set by the caller before saving.
/// </summary>
public class CellListDataSaver {
    public CellListDataSaver(List<CellData> list) {
        savedList = new List<CellDataSaver>();
        foreach (var cell in list) {
            var savedCell = new CellDataSaver(cell);
            savedList.Add(savedCell);
        }
    }

    public List<CellDataSaver> savedList { get; private set; }

    public int shellCount;
    public int currentRavelCount;
}

/*
 * Fills a level's playable cells with gems and colours them. PrepareCells sorts the enabled,
 * unblocked, fog-free cells into role lists. Generate then places special gems on random empty
 * cells of their role lists, gives every still-empty work cell a simple gem, and recolours the
 * colour-bearing cells in row and column order. When more than two colours exist, each cell is
 * steered away from its already-coloured neighbours' colours. Each placed gem is recorded with the
 * callback that takes it back, so Reset can undo a generation and PushGemsToList can pass the gems
 * on.
 */
using ZalmeNex;
using System.Collections.Generic;
using System.Linq;
using System;

public class GemListDataGenerationInfo
{
	/// <summary>
	/// Manually placed cells that passed the list constructor's filter; the recolouring pass keeps
	/// their colours.
	/// </summary>
	public List<CellData> manuallyFilledCellsList = new List<CellData> ();
	/// <summary>
	/// Every cell that passed PrepareCells' filters; the role lists below are subsets of it, and
	/// Reset clears the gem of each.
	/// </summary>
	public List<CellData> workCells = new List<CellData> ();
	/// <summary>
	/// Work cells without a fetter; colour bombs, coins and clews are placed only here.
	/// </summary>
	public List<CellData> freeCells = new List<CellData> ();
	public List<CellData> generatorCells = new List<CellData> ();
	public List<CellData> movableGarbageStartPositionCells = new List<CellData> ();
	public List<CellData> antilineGarbageStartPositionCells = new List<CellData> ();
	public List<CellData> birdStartPositionCells = new List<CellData> ();
	public List<CellData> timerBombStartPositionCells = new List<CellData> ();
	public List<CellData> ivyCells = new List<CellData> ();
	public List<CellData> goodCells = new List<CellData> ();
	public List<CellData> badCells = new List<CellData> ();
	public List<CellData> sphereCells = new List<CellData> ();
	public List<CellData> crystallCells = new List<CellData> ();

	/// <summary>
	/// Cells that were empty when simple gems were generated; TryGenerateSimpleGems rebuilds it on
	/// each call, and the recolouring pass reads it.
	/// </summary>
	List<CellData> simpleCells = new List<CellData> ();

	/// <summary>
	/// One entry per gem placed by this object, in placement order, each holding the callback that
	/// takes the gem back on Reset.
	/// </summary>
	List<GemListDataGenerationGemInfo> generatedGemInfos = new List<GemListDataGenerationGemInfo> ();

	public GemListDataGenerationInfo ()
	{

	}

	/// <summary>
	/// A null list leaves the manual list empty. A cell is kept only when its gem has a library
	/// item that is coloured and the gem is not a nut.
	/// </summary>
	public GemListDataGenerationInfo (List<CellData> manuallyList)
	{
		manuallyFilledCellsList = new List<CellData> ();
		if (manuallyList != null) {
			foreach (CellData cell in manuallyList) {
				if (cell.gem != null && cell.gem.libItem != null
					&& cell.gem.libItem.isColored && !cell.gem.IsNut) {				
					manuallyFilledCellsList.Add (cell);

				}
			}
		}
	}

	/// <summary>
	/// Appends to the lists rather than replacing them. Disabled, blocked or fogged cells are
	/// skipped and appear in no list, while a kept cell may land in several role lists at once.
	/// </summary>
	public void PrepareCells (List<CellData> sourceCellList)
	{

		foreach (CellData c in sourceCellList) {
			if (!c.enabled)
				continue;

			if (c.block != null)
				continue;
				
			if (c.hasFog) {
				continue;
			}

			workCells.Add (c);

			if (c.hasGenerator) {
				generatorCells.Add (c);
			}

			if (!c.hasFetter) {
				freeCells.Add (c);
			}
				
			if (c.hasMovableGarbageStartPosition) {
				movableGarbageStartPositionCells.Add (c);
			}

			if (c.hasAntilineGarbageStartPosition) {
				antilineGarbageStartPositionCells.Add (c);
			}

			if (c.hasBirdStartPosition) {
				birdStartPositionCells.Add (c);

			}

			if (c.hasTimerBombStartPosition) {
				timerBombStartPositionCells.Add (c);
			}

			if (c.hasIvy) {
				ivyCells.Add (c);
			}

			if (c.hasGood) {
				goodCells.Add (c);
			}

			if (c.hasBad) {
				badCells.Add (c);
			}

			if (c.hasSphere) {
				sphereCells.Add (c);
			}
			if (c.hasCrystall) {
				crystallCells.Add (c);

			}
		}
	}

	/// <summary>
	/// Order matters: each TryGenerateGems call only takes cells that are still empty, so earlier
	/// gem kinds claim cells first. The simple gems and recolouring at the end see whatever
	/// remains. Runes go only to generator cells, and only when the level allows free generation.
	/// </summary>
	public void Generate (LevelData level)
	{
		if (level.hasRunesForGeneration && level.levelLib.isFreeGreneration) {
			TryGenerateGems (generatorCells, level.PopRuneForGeneration, level.PushRuneForGeneration);
		}
		if (level.cells.hasMovableGarbageStartPosition) {
			// Tries one garbage gem per start position the level reports, stopping early once no
			// empty role cell is returned.
			TryGenerateGems (movableGarbageStartPositionCells, PopMovableGarbageGem, PushMovableGarbageGem, level.cells.GetMovableGarbageStartPositions ().Count);

		}
		if (level.cells.hasAntilineGarbageStartPosition) {
			TryGenerateGems (antilineGarbageStartPositionCells, PopAntilineGarbageGem, PushAntilineGarbageGem, level.cells.GetAntilineGarbageStartPositions ().Count);

		}
		if (level.hasBirdForGeneration) {
			TryGenerateGems (birdStartPositionCells, level.PopBirdForGeneration, level.PushBirdForGeneration, level.cells.GetBirdStartPosition ().Count);

		}

		if (level.hasTimerBombs) {
			// One attempt per timer bomb start cell collected by PrepareCells.
			TryGenerateGems (timerBombStartPositionCells, level.PopTimerBombForGeneration, level.PushTimerBombForGeneration, timerBombStartPositionCells.Count);

		}

		if (level.hasColorBombsForGeneration) {		
			// Colour bombs, coins and clews each get the default single attempt on a random empty
			// free cell.
			TryGenerateGems (freeCells, level.PopColorBombForGeneration, level.PushColorBombForGeneration);
		}

		if(level.hasCoinsForGeneration) {
			TryGenerateGems (freeCells, level.PopCoinForGeneration, level.PushCoinForGeneration);
		}

		if (level.hasClewForGeneration) {
			TryGenerateGems (freeCells, level.PopClewForGeneration, level.PushClewForGeneration);
		}

		// Ivy, good and bad mechanics are created once per cell, and the level flag is then
		// cleared so a later Generate skips them. Sphere and crystall only clear their flags here;
		// their cells are used in recolouring.
		if(level.hasIvy) {
			foreach (CellData a in ivyCells) {
				IvyMechanics.Create(a);
			}
			level.hasIvy = false;
		}

		if(level.hasGood) {
			foreach (CellData a in goodCells) {
				GoodMechanics.Create(a);
			}
			level.hasGood = false;
		}

		if(level.hasBad) {
			foreach (CellData a in badCells) {
				BadMechanics.Create(a);
			}
			level.hasBad = false;
		}

		if(level.hasSphere) {
			level.hasSphere = false;
		}
		
		if(level.hasCrystall) {
			level.hasCrystall = false;
		}

		// Must run before TryRegenerateAllGemsColors, which reads the simpleCells list rebuilt
		// here.
		TryGenerateSimpleGems (level);
		TryRegenerateAllGemsColors (level);
	}

	/// <summary>
	/// Pop builds a fresh garbage gem for TryGenerateGems; the matching Push, called through Reset,
	/// cleans it up.
	/// </summary>
	GemData PopMovableGarbageGem ()
	{
		GemData gem = new GemData ();
		gem.LoadMovableGarbage ();
		return gem;
	}

	void PushMovableGarbageGem (GemData gem)
	{
		gem.Cleanup();
	}

	GemData PopAntilineGarbageGem ()
	{
		GemData gem = new GemData ();
		gem.LoadAntilineGarbage ();

		return gem;
	}

	void PushAntilineGarbageGem (GemData gem)
	{
		gem.Cleanup();
	}


	void PushSimpleGem (GemData gem)
	{
		gem.Cleanup();
	}

	/// <summary>
	/// Each iteration picks a random empty cell from cellList, asks popFunc for a gem, links the
	/// two and records the gem with pushFunc. It returns as soon as no cell comes back, which at
	/// least happens for an empty cellList, and popFunc is not called for that attempt.
	/// </summary>
	private void TryGenerateGems (List<CellData> cellList, Func<GemData> popFunc, Action<GemData> pushFunc, int count = 1)
	{
		for (int i = 0; i < count; i++) {
			CellData cell = GetRandomCellWithoutGem (cellList);
			if (cell == null) {
				return;
			}
			GemData gem = popFunc ();
			SetGemToCell (gem, cell);
			generatedGemInfos.Add (new GemListDataGenerationGemInfo (gem, pushFunc));
		}
	}

	/// <summary>
	/// Only cells whose gem is null are candidates; the random choice is made over that filtered
	/// list.
	/// </summary>
	private CellData GetRandomCellWithoutGem (List<CellData> list)
	{
		if (list.Count == 0) {
			return null;
		}
	
		List<CellData> cellListWithoutGem = new List<CellData> ();
		foreach (CellData cell in list) {
			if (cell.gem == null) {
				cellListWithoutGem.Add (cell);
			}
		}
	
		return cellListWithoutGem.PFGetRandomElement ();
	}

	/// <summary>
	/// Links gem and cell both ways and marks the gem fixed; GemListDataGenerationGemInfo.Reset
	/// undoes the gem side.
	/// </summary>
	private void SetGemToCell (GemData gem, CellData cell)
	{
		gem.cell = cell;
		cell.gem = gem;
		gem.isFixed = true;
	}


	/// <summary>
	/// Duplicates across the role lists are dropped by GetReadyCells, keeping the first entry, so a
	/// manual cell, added first, is never recoloured even if it is also listed under another role. Any
	/// exception is logged and swallowed, leaving colours as they were.
	/// </summary>
	void TryRegenerateAllGemsColors (LevelData level)
	{
		// Manual cells go in first with recolouring off, then the other roles with it on, so
		// GetReadyCells leaves the pass below walking the board row by row.
		GenerateCell generateCellList = new GenerateCell ();

		generateCellList.AddRange (manuallyFilledCellsList, false);
		generateCellList.AddRange (simpleCells);
		generateCellList.AddRange (birdStartPositionCells);
		generateCellList.AddRange (timerBombStartPositionCells);
		generateCellList.AddRange (sphereCells);
		generateCellList.AddRange (crystallCells);
		generateCellList.AddRange (goodCells);
		generateCellList.AddRange (badCells);


		UnityEngine.Debug.LogWarning ("CELLSCOUNT: " + generateCellList.GetCellsList ().Count);
		try {
			generateCellList.GetReadyCells ();
			UnityEngine.Debug.LogWarning ("CELLSCOUNT again : " + generateCellList.GetCellsList ().Count);

			// needGenerateGem is false, so existing gems get ChangeColor instead of new gems being
			// created.
			GenerateColors (level, generateCellList.GetCellsList (), false);
		} catch {
			UnityEngine.Debug.LogWarning ("Smth wrong in list");
		}
	}

	void TryGenerateSimpleGems (LevelData level)
	{
		// Rebuilt from scratch: the work cells still empty after the special gems were placed.
		simpleCells = new List<CellData> ();
		foreach (CellData cell in workCells) {
			if (cell.gem == null) {
				simpleCells.Add (cell);
			}
		}

		GenerateCell generateCellList = new GenerateCell (simpleCells);
		// This pass uses work-cell order unsorted, so "earlier" neighbours are judged by that
		// order.
		GenerateColors (level, generateCellList.GetCellsList ());

	}

	/// <summary>
	/// Walks miscCells in order and picks a colour per cell. colorIdsOnCells[i] records the index
	/// into colors that cell i was given or kept, so later cells can read neighbours' colours;
	/// unset slots stay 0. Each cell starts from a random index. A cell in the first two rows or
	/// columns checks the cells one column and one row back, others check two back.
	/// FindNewIndexColorForGem may then swap the index to avoid those colours, and a fresh random
	/// index is drawn for the next cell.
	/// </summary>
	void GenerateColors (LevelData level, List<GenerateCellData> miscCells, bool needGenerateGem = true)
	{
		int[] colorIdsOnCells = new int[miscCells.Count];
		List<int> colors = level.levelLib.colors;
		List<int> colorsBuf = new List<int> (level.levelLib.colors);
		int colorCount = colors.Count;
		int colorIndex = Garmerel.Random.Range (0, colorCount);

		for (int i = 0; i < miscCells.Count; i++) {
			// Cells that keep their colour still record it, so later neighbours avoid it.
			if (!miscCells[i].CanRecolor)
				{
					UnityEngine.Debug.LogWarning ("this cell can't be recolored");
					StoreKeptColorIndex (colors, colorIdsOnCells, i, miscCells [i].Cell.gem);
					continue;
				}

			// Bird gems keep their colour while the level has colour bird targets.
			if (!GetColorsByGemLib (level, miscCells [i].Cell)) {
				StoreKeptColorIndex (colors, colorIdsOnCells, i, miscCells [i].Cell.gem);
				continue;
			}

			int currColor = colors [colorIndex];

			if (miscCells [i].Cell.col < 2
			    || miscCells [i].Cell.row < 2) {
								

				// A neighbour only counts if it already holds a coloured gem; in the generation
				// pass that means only cells given a gem earlier in this loop.
				int indexCol = miscCells.FindIndex (o => o.Cell.col == miscCells [i].Cell.col - 1
										&& o.Cell.row == miscCells [i].Cell.row 
				                        && o.Cell.gem != null && o.Cell.gem.color != null);		
				
				int indexRow = miscCells.FindIndex (o => o.Cell.row == miscCells [i].Cell.row - 1
										&& o.Cell.col == miscCells [i].Cell.col
				                        && o.Cell.gem != null && o.Cell.gem.color != null);

				colorIndex = FindNewIndexColorForGem (ref colorsBuf, ref colors, ref colorIdsOnCells, i, colorIndex, colorCount, indexCol, indexRow);

				currColor = colors [colorIndex];
			} else if (miscCells [i].Cell.col >= 2
			           && miscCells [i].Cell.row >= 2) {
				int indexCol = miscCells.FindIndex (o => o.Cell.col == miscCells [i].Cell.col - 2
										&& o.Cell.row == miscCells [i].Cell.row 
				                        && o.Cell.gem != null && o.Cell.gem.color != null);		
				
				int indexRow = miscCells.FindIndex (o => o.Cell.row == miscCells [i].Cell.row - 2
										&& o.Cell.col == miscCells [i].Cell.col
				                        && o.Cell.gem != null && o.Cell.gem.color != null);
				
				colorIndex = FindNewIndexColorForGem (ref colorsBuf, ref colors, ref colorIdsOnCells, i, colorIndex, colorCount, indexCol, indexRow);
				
				currColor = colors [colorIndex];
			}
						       
			colorIdsOnCells [i] = colorIndex;
			colorIndex = Garmerel.Random.Range (0, colorCount);

			// Generation creates and places a new simple gem of the chosen colour; recolouring
			// only changes the existing gem.
			if (needGenerateGem) {
				GemData gem = new GemData ();		
				gem.LoadSimple (ColorLibrary.instance.GetItem (currColor), false);
				SetGemToCell (gem, miscCells [i].Cell);
				generatedGemInfos.Add (new GemListDataGenerationGemInfo (gem, PushSimpleGem));
			} else {
				miscCells [i].Cell.gem.ChangeColor (ColorLibrary.instance.GetItem (currColor));
			}
		}

	
		
	}

	/// <summary>
	/// Looks up the kept gem's colour id in colors; a gem without a colour, or a colour missing
	/// from the level's list, leaves the slot at 0.
	/// </summary>
	private void StoreKeptColorIndex (List<int> colors, int[] colorIdsOnCells, int i, GemData gem)
	{
		if (gem == null || gem.color == null)
			return;
		int index = colors.IndexOf (gem.color.id);
		if (index != -1)
			colorIdsOnCells [i] = index;
	}

	/// <summary>
	/// Returns false only for a gem that GemLibrary reports as a bird while the level's colour bird
	/// counts exist, and such cells keep their colour. With no library instance, no gem or no
	/// library item it returns true.
	/// </summary>
	bool GetColorsByGemLib (LevelData level, CellData miscCell)
	{
		GemLibrary gemLibrary = GemLibrary.instance;
		if (gemLibrary != null
		    && miscCell.gem != null
		    && miscCell.gem.libItem != null
		    && gemLibrary.IsBirdItem (miscCell.gem.libItem)
		    && level.ColorBirdCountsToCollect != null) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// The index changes only when more than two colours exist, so removing up to two neighbour
	/// colours still leaves a choice; otherwise the random index passes through. A neighbour is
	/// used only if found and earlier in the list than i, because only earlier slots of
	/// colorIdsOnCells are filled. Example: colors {3,5,7,9}, left neighbour at index 1 and upper
	/// at index 3 remove 5 and 9, so the result is 0 or 2.
	/// </summary>
	int FindNewIndexColorForGem (ref List<int> colorsBuf, 
	                             ref List<int> colors, 
	                             ref int[] colorIdsOnCells, 
	                             int i, 
	                             int colorIndex, 
	                             int colorCount,
	                             int indexCol,
	                             int indexRow)
	{
		if (colorsBuf.Count > 2) {
			if (indexCol != -1 && indexCol < i && indexRow != -1 && indexRow < i) {
				colorIndex = RandomizeExceptOld (ref colorsBuf, ref colors, colorIdsOnCells [indexCol], colorIdsOnCells [indexRow]);
			} else if(indexCol != -1 && indexCol < i) {
				colorIndex = RandomizeExceptOld (ref colorsBuf, ref colors, colorIdsOnCells [indexCol]);
			} else if (indexRow != -1 && indexRow < i) {
				colorIndex = RandomizeExceptOld (ref colorsBuf, ref colors, colorIdsOnCells [indexRow]);
			}
		}

		return colorIndex;
	}

	/// <summary>
	/// Reads both neighbour colour ids from the buffer, which matches colors on entry, and removes
	/// them, only once if they are the same. It then picks a random remaining id, refills the
	/// buffer and returns that id's index in colors.
	/// </summary>
	int RandomizeExceptOld (ref List<int> colorsBuf, ref List<int> colors, int oldIndexCol, int oldIndexRow)
	{
		int nIntX = colorsBuf [oldIndexCol];
		int nIntY = colorsBuf [oldIndexRow];
		colorsBuf.RemoveAt (colorsBuf.FindIndex (o => o == nIntX));
		if (oldIndexCol != oldIndexRow) {
			colorsBuf.RemoveAt (colorsBuf.FindIndex (o => o == nIntY));
		}
		int color = colorsBuf [Garmerel.Random.Range (0, colorsBuf.Count)];
		ReCreateColorsBuf (ref colorsBuf, ref colors);
		return colors.FindIndex (o => o == color);
	}

	/// <summary>
	/// Removes by position directly, which works because the buffer matches colors on entry. For
	/// example, colors {3,5,7} with oldIndex 0 leaves {5,7}, so the result is 1 or 2.
	/// </summary>
	int RandomizeExceptOld (ref List<int> colorsBuf, ref List<int> colors, int oldIndex)
	{
		colorsBuf.RemoveAt (oldIndex);
		int color = colorsBuf [Garmerel.Random.Range (0, colorsBuf.Count)];
		ReCreateColorsBuf (ref colorsBuf, ref colors);
		return colors.FindIndex (o => o == color);
	}

	/// <summary>
	/// Restores the buffer to a full copy of colors so the next pick starts from every colour.
	/// </summary>
	void ReCreateColorsBuf (ref List<int> colorsBuf, ref List<int> colors)
	{
		colorsBuf.Clear ();		
		for (int i = 0; i < colors.Count; i++) {
			colorsBuf.Add (colors [i]);
		}
	}

	/// <summary>
	/// Hands each generated gem back through its push callback and forgets them all, then clears
	/// the gem of every work cell, whether or not this object placed it.
	/// </summary>
	public void Reset ()
	{
		foreach (GemListDataGenerationGemInfo info in generatedGemInfos) {
			info.Reset ();
		}
		generatedGemInfos.Clear ();


		foreach (CellData cell in workCells) {
			cell.gem = null;
		}
	}

	/// <summary>
	/// Appends the gems placed here, in placement order, without clearing list first.
	/// </summary>
	public void PushGemsToList (List<GemData> list)
	{
		foreach (GemListDataGenerationGemInfo info in generatedGemInfos) {
			list.Add(info.gem);
		}
	}
}

public class GemListDataGenerationGemInfo
{
	Action<GemData> pushFunc;

	public GemListDataGenerationGemInfo (GemData gem, Action<GemData> pushFunc)
	{
		this.gem = gem;
		this.pushFunc = pushFunc;
	}

	public GemData gem {
		get;
		private set;
	}

	/// <summary>
	/// Unfixes the gem and detaches it from its cell before passing it to the callback; the cell's
	/// own reference is cleared by GemListDataGenerationInfo.Reset.
	/// </summary>
	public void Reset ()
	{
		gem.isFixed = false;
		gem.cell = null;
		
		pushFunc (gem);
	}

}

public class Cell
{
	public int row;
	public int col;
    
    public Cell(int row = 0, int col = 0)
    {
        this.row = row;
        this.col = col;
    }

    /// <summary>
    /// Row-major index: with 9 columns, row 2 and column 3 give 3 + 9 * 2 = 21.
    /// </summary>
    public int GetIndex(int colCount)
    {
        return col + colCount * row;
    }
}

public class TurnCombinationShiftStruct
{
	public Cell mustHave;
	public Cell swappingCell;
	public int[][] needOne;
	
	/// <summary>
	/// Each cell is built from its row first, then its column.
	/// </summary>
	public TurnCombinationShiftStruct(int mustHaveRow,
											int musthaveCol,
											int swappingCellRow,
											int swappingCellCol,
											int[][] targetNeedOne)
	{
		mustHave = new Cell (mustHaveRow, musthaveCol);
		swappingCell = new Cell (swappingCellRow, swappingCellCol);
		needOne = targetNeedOne;
	}
}

public class GenerateCell {
	List<GenerateCellData> cells = new List<GenerateCellData> ();
	
	public GenerateCell () {}

	public GenerateCell (List<CellData> list)
	{
		for (int i = 0; i < list.Count; i++) {
			cells.Add (new GenerateCellData (list [i]));
		}
	}

	public void AddRange (List<CellData> list, bool canRecolor = true)
	{
		for (int i = 0; i < list.Count; i++) {
			cells.Add (new GenerateCellData (list [i], canRecolor));
		}
	}

	/// <summary>
	/// Keeps the first entry for each CellData; GroupBy yields groups in order of first appearance,
	/// so entries from earlier AddRange calls win.
	/// </summary>
	void Distinct ()
	{
		cells = cells.GroupBy (x => x.Cell)
						.Select (x => x.First ())
							.ToList ();
	}

	/// <summary>
	/// Reads gem.libItem on every entry, so each entry needs a gem with a library item.
	/// </summary>
	void RemoveNotColorGems ()
	{
		cells.RemoveAll (o => !o.Cell.gem.libItem.isColored);
	}

	void Sort ()
	{
		cells = cells.OrderBy(o=>o.Cell.row)
			 		.ThenBy(o=>o.Cell.col)
			 		.ToList();
	}

	public List<GenerateCellData> GetCellsList ()
	{
		return cells;
	}

	/// <summary>
	/// Duplicates are removed before sorting so the first-added entry survives; entries then run
	/// row by row, column by column, and non-coloured gems are dropped last.
	/// </summary>
	public void GetReadyCells ()
	{
		Distinct ();
		Sort ();
		RemoveNotColorGems ();
	}
}

/// <summary>
/// CanRecolor false marks a cell whose existing colour GenerateColors keeps.
/// </summary>
public class GenerateCellData
{
	public GenerateCellData (CellData cell, bool can = true)
	{
		Cell = cell;
		CanRecolor = can; 
	}

	public CellData Cell {
		get;
set;
	}

	public bool CanRecolor {
		get;
		private set;
	}
}

/*
 * Builds and tracks the gems on one level's board. Load either hands every enabled cell to
 * GemListDataGenerationInfo, or first places the level's custom-fill gems and then generates only
 * the remaining enabled cells; either way the new gems are pushed into list and the special-gem
 * counters are tallied. GetMoveCount scans the cell matrix for swaps that would make a line of
 * three or a special-gem combo, and as a side effect refills availableTurns, which
 * GetRandomTurnVariant draws from. The shuffle methods swap gem and cell links at random until the
 * move count suits them, while AddGem, RemoveGem and RestoreFromSave keep list and the counters in
 * step during play.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using ZalmeNex;

public class GemListData {
	
	/// <summary>
	/// Six swap patterns that GetMoveCount tries at each cell, in this order; the list is built in
	/// the constructor because a C# field initializer cannot read other instance fields such as
	/// SHIFT_1.
	/// </summary>
	private List<TurnCombinationShiftStruct> TURN_COMBINTION_SHIFTS;
	
	/// <summary>
	/// Each shift holds two row/col offsets and a needOne array whose offsets all border the second
	/// offset: here (0,-2), (-1,-1) and (1,-1) surround (0,-1), so a same-coloured gem there,
	/// swapped into (0,-1), lines up with (0,0) and (0,1).
	/// </summary>
	private TurnCombinationShiftStruct SHIFT_1 = new TurnCombinationShiftStruct(0, 1, 0, -1, new int[3][]{new int[2]{0, -2}, new int[2]{-1, -1}, new int[2]{1, -1}});
	private TurnCombinationShiftStruct SHIFT_2 = new TurnCombinationShiftStruct(0, -1, 0, 1, new int[3][]{new int[2]{0, 2}, new int[2]{1, 1}, new int[2]{-1, 1}});
	private TurnCombinationShiftStruct SHIFT_3 = new TurnCombinationShiftStruct(1, 0, -1, 0, new int[3][]{new int[2]{-1, 1}, new int[2]{-2, 0}, new int[2]{-1, -1}});
	private TurnCombinationShiftStruct SHIFT_4 = new TurnCombinationShiftStruct(-1, 0, 1, 0, new int[3][]{new int[2]{1, 1}, new int[2]{2, 0}, new int[2]{1, -1}});
	/// <summary>
	/// SHIFT_5 and SHIFT_6 cover the gap case: gems at (0,0) and (0,2) are split by (0,1), and a
	/// match at (1,1) or (-1,1) can fill it; only two needOne entries exist because the other two
	/// neighbours of (0,1) are the pair itself.
	/// </summary>
	private TurnCombinationShiftStruct SHIFT_5 = new TurnCombinationShiftStruct(0, 2, 0, 1, new int[2][]{new int[2]{1, 1}, new int[2]{-1, 1}});
	private TurnCombinationShiftStruct SHIFT_6 = new TurnCombinationShiftStruct(2, 0, 1, 0, new int[2][]{new int[2]{1, 1}, new int[2]{1, -1}});
	
	/// <summary>
	/// Every gem currently on the board; filled by FillManually and generation, then changed
	/// through AddGem and RemoveGem.
	/// </summary>
	public List<GemData> list { get; private set; }

	private LevelData level;
	private CellListData cells;

	private LevelLibItem levelLib;

	/// <summary>
	/// Each entry is one move found by the last GetMoveCount call: for a line of three it holds the
	/// mustHave gem, the needOne gem and the centre gem; for a special combo it holds the neighbour
	/// and the special gem.
	/// </summary>
	private List<List<GemData>> availableTurns;

	private int generationAttempts;

	public GemListData() {
		list = new List<GemData>();
		availableTurns = new List<List<GemData>>();
		TURN_COMBINTION_SHIFTS = new List<TurnCombinationShiftStruct>{SHIFT_1, SHIFT_2, SHIFT_3, SHIFT_4, SHIFT_5, SHIFT_6};
	}

	/// <summary>
	/// Kept by UpdateSpecialGemCounters, AddGem and RemoveGem, and overwritten by RestoreFromSave.
	/// </summary>
	public int coinCount { get; private set; }
	public int clewCount { get; private set; }
	public int runeCount { get; private set; }
	public int birdCount { get; private set; }
	public int timerBombCount { get; private set; }


	public void Load(LevelData level) {
		this.level = level;

		cells = level.cells;
		levelLib = level.levelLib;
		// UpdateSpecialGemCounters adds to the current values rather than recounting, so they must
		// start at zero before a board is filled.
		coinCount = 0;
		clewCount = 0;
		runeCount = 0;
		birdCount = 0;
		timerBombCount = 0;

		// With free generation every enabled cell is generated; otherwise FillManually places the
		// custom gems first and generates whatever is left.
		if(levelLib.isFreeGreneration) {
			autoGenerationCellList = cells.GetEnabledCellArray();
			Generate();
		} else {
			FillManually();
		}
	}

	/// <summary>
	/// Cells that generation must fill; Load or FillManually sets it before Generate reads it, and
	/// hand-filled cells are kept out of it.
	/// </summary>
	List<CellData> autoGenerationCellList;

	/// <summary>
	/// manuallyFilledCellsList is null on the free-generation path and holds the hand-filled cells
	/// otherwise.
	/// </summary>
	void Generate(List<CellData> manuallyFilledCellsList = null) {
		GemListDataGenerationInfo generationInfo = new GemListDataGenerationInfo(manuallyFilledCellsList);

		generationInfo.PrepareCells(autoGenerationCellList);

		ProcessGenerationFill(generationInfo);

		// Hack tutorial level:
		if(levelLib.isUsualType 
			&& levelLib.dotID == 4 
			&& !UserData.instance.tutorial.TestScenarioPassed(4)
		) {
			ApplyTutorialLevelHack();
		}
	}

	/// <summary>
	/// Turns the gems at row 4, columns 2 and 3 into a bomb and a line gem (vertical flag true for
	/// the second), so the board needs at least five rows and four columns; it calls gem.Transform
	/// directly, so no timer-bomb notice is sent.
	/// </summary>
	void ApplyTutorialLevelHack() {
		GemData oldGem = cells.matrix[4][2].gem;
		oldGem.Transform(GemLibrary.instance.bombItem, false);

		GemData oldGem2 = cells.matrix[4][3].gem;
		oldGem2.Transform(GemLibrary.instance.lineItem, true);
	}

	/// <summary>
	/// Set true by FillManually when a custom-fill entry places a timer bomb; reset only by Clear.
	/// </summary>
	public bool hasTimerBombsStartPositions;

	/// <summary>
	/// generationInfo.Generate fills the prepared cells, PushGemsToList appends the new gems to
	/// list, and the counters are then tallied over the whole list, hand-placed gems included.
	/// </summary>
	void ProcessGenerationFill(GemListDataGenerationInfo generationInfo) {
		Action generateLoop = () => {
			generationInfo.Reset();
			ProcessGenerationFill(generationInfo);
		};

		generationInfo.Generate(level);

		generationAttempts = 0;
		generationInfo.PushGemsToList(list);
		UpdateSpecialGemCounters();
	}

	/// <summary>
	/// Each test is separate, so a gem that matches more than one category adds to each matching
	/// counter.
	/// </summary>
	void UpdateSpecialGemCounters() {
		GemLibrary gemLibrary = GemLibrary.instance;
		foreach(GemData gem in list) {
			if(gem.libItem.isGuidable) {
				runeCount ++;
			}
			
			if(gemLibrary.IsCoinItem(gem.libItem)) {
				coinCount ++;
			}
			
			if(gemLibrary.IsClewItem(gem.libItem)) {
				clewCount ++;
			}

			if(gemLibrary.IsBirdItem(gem.libItem)) {
				birdCount ++;
			}

			if(gemLibrary.IsTimerBombItem(gem.libItem)) {
				timerBombCount ++;
			}
		}
	}

	/// <summary>
	/// Links both directions so cell.gem and gem.cell agree, and marks the gem fixed.
	/// </summary>
	void SetGemToCell(GemData gem, CellData cell) {
		gem.cell = cell;
		cell.gem = gem;
		gem.isFixed = true;
	}

	/// <summary>
	/// Scans rows left to right for the first run of three coloured gems sharing a colour id and
	/// returns the middle one; only if no row has one are columns scanned top to bottom. Stopping
	/// at colCount-2 and rowCount-2 keeps rightCell.rightCell and bottomCell.bottomCell inside the
	/// board, given those links are set for such cells.
	/// </summary>
	GemData FindTripleMatchCenterGem(int rowCount, int colCount, CellData[][] matrix) {
		Func<GemData> doTestHorizontal = () => {
			for(int row = 0; row < rowCount; row ++) {
				CellData[] cellRow = matrix[row];
				
				for(int col = 0; col < colCount-2; col ++) {
					CellData cell = cellRow[col];
					
					GemData gem = cell.gem;
					if(gem == null || !gem.libItem.isColored) {continue;}
					
					CellData rightCell = cell.rightCell;
					GemData rightGem = rightCell.gem;
					if(rightGem == null || !rightGem.libItem.isColored || rightGem.color.id != gem.color.id) {continue;}
					
					CellData rightRightCell = rightCell.rightCell;
					GemData rightRightGem = rightRightCell.gem;
					if(rightRightGem == null || !rightRightGem.libItem.isColored || rightRightGem.color.id != gem.color.id) {continue;}
					
					return rightGem;
				}
			}
			return null;
		};

		Func<GemData> doTestVertical = () => {
			for(int row = 0; row < rowCount-2; row ++) {
				CellData[] cellRow = matrix[row];
				
				for(int col = 0; col < colCount; col ++) {
					CellData cell = cellRow[col];
					
					GemData gem = cell.gem;
					if(gem == null || !gem.libItem.isColored) {continue;}
					
					CellData bottomCell = cell.bottomCell;
					GemData bottomGem = bottomCell.gem;
					if(bottomGem == null || !bottomGem.libItem.isColored || bottomGem.color.id != gem.color.id) {continue;}
					
					CellData bottomBottomCell = bottomCell.bottomCell;
					GemData bottomBottomGem = bottomBottomCell.gem;
					if(bottomBottomGem == null || !bottomBottomGem.libItem.isColored || bottomBottomGem.color.id != gem.color.id) {continue;}
					
					return bottomGem;
				}
			}
			return null;
		};

		GemData foundedHorizontal = doTestHorizontal();
		if(foundedHorizontal == null) {
			foundedHorizontal = doTestVertical();
		}

		return foundedHorizontal;
	}
	
	/// <summary>
	/// Same scan, but prefers an unfettered gem of the run: middle first, then the first, then the
	/// third. If all three cells are fettered, that direction's scan returns null at once instead
	/// of looking further, and the vertical scan is tried next.
	/// </summary>
	GemData FindTripleMatchCenterGemInGame(int rowCount, int colCount, CellData[][] matrix) {
		Func<GemData> doTestHorizontal = () => {
			for(int row = 0; row < rowCount; row ++) {
				CellData[] cellRow = matrix[row];
				
				for(int col = 0; col < colCount-2; col ++) {
					CellData cell = cellRow[col];
					
					GemData gem = cell.gem;
					if(gem == null || !gem.libItem.isColored) {continue;}
					
					CellData rightCell = cell.rightCell;
					GemData rightGem = rightCell.gem;
					if(rightGem == null || !rightGem.libItem.isColored || rightGem.color.id != gem.color.id) {continue;}
					
					CellData rightRightCell = rightCell.rightCell;
					GemData rightRightGem = rightRightCell.gem;
					if(rightRightGem == null || !rightRightGem.libItem.isColored || rightRightGem.color.id != gem.color.id) {continue;}
					
					if(rightGem.cell.hasFetter == false)
					return rightGem;
					else if(gem.cell.hasFetter == false)
					return gem;
					else if(rightRightGem.cell.hasFetter == false)
					return rightRightGem;
					else return null;
					
				}
			}
			return null;
		};
		
		Func<GemData> doTestVertical = () => {
			for(int row = 0; row < rowCount-2; row ++) {
				CellData[] cellRow = matrix[row];
				
				for(int col = 0; col < colCount; col ++) {
					CellData cell = cellRow[col];
					
					GemData gem = cell.gem;
					if(gem == null || !gem.libItem.isColored) {continue;}
					
					CellData bottomCell = cell.bottomCell;
					GemData bottomGem = bottomCell.gem;
					if(bottomGem == null || !bottomGem.libItem.isColored || bottomGem.color.id != gem.color.id) {continue;}
					
					CellData bottomBottomCell = bottomCell.bottomCell;
					GemData bottomBottomGem = bottomBottomCell.gem;
					if(bottomBottomGem == null || !bottomBottomGem.libItem.isColored || bottomBottomGem.color.id != gem.color.id) {continue;}
					
					if(bottomGem.cell.hasFetter == false)
					return bottomGem;
					else if(gem.cell.hasFetter == false)
					return gem;
					else if(bottomBottomGem.cell.hasFetter == false)
					return bottomBottomGem;
					else return null;

				}
			}
			return null;
		};
		
		GemData foundedHorizontal = doTestHorizontal();
		if(foundedHorizontal == null) {
			foundedHorizontal = doTestVertical();
		}
		
		return foundedHorizontal;
	}

	/// <summary>
	/// Gems in fettered cells and rune gems stay in place. Then up to cellCount * 2 random swaps
	/// run until GetMoveCount reports at least 3; with 40 cells that is at most 80 swaps, and the
	/// loop may end with fewer moves.
	/// </summary>
	public void StupporShuffle() {
        List<GemData> gemList = new List<GemData>();
        foreach(GemData aGem in list){
            if(aGem.cell.hasFetter || aGem.libItem.isGuidable)
                continue;
            gemList.Add(aGem);
        }
        
        gemList.PFShuffle();

        int maxLoopCount = cells.cellCount * 2;
        while(maxLoopCount > 0 && GetMoveCount(cells.rowCount, cells.colCount, cells.matrix) < 3) {
            maxLoopCount --;
            SwapRandomCellGems(gemList);
        }
    }

	/// <summary>
	/// Besides the test, the call refreshes availableTurns, which is why FillManually and
	/// RestoreFromSave call it and ignore the result.
	/// </summary>
	public bool CheckHasMoves() {
		return GetMoveCount(cells.rowCount, cells.colCount, cells.matrix) > 0;
	}

	
	/// <summary>
	/// Counts, per enabled cell, at most one line-of-three pattern plus at most one special combo,
	/// so two neighbouring specials that can combo are counted once from each. availableTurns is
	/// cleared and refilled on every call.
	/// </summary>
	int GetMoveCount(int rowCount, int colCount, CellData[][] matrix) {
		// Out-of-range rows or columns and null entries count as absent, so patterns near the edge
		// can probe freely.
		Func<int, int, bool> CellTest = (int row, int col) => {
			if(row < 0 || col < 0) return false;
			if(row >= matrix.Length || matrix[row] == null) return false;
			if(col >= matrix[row].Length || matrix[row][col] == null) return false;

			return matrix[row][col].enabled;
		}; 
		
		// A cell counts as swappable only if it is enabled and its TestAllowsSwapOutGem agrees.
		Func<int, int, bool> SwappableCellTest = (int row, int col) => {
			return CellTest(row, col) && matrix[row][col].TestAllowsSwapOutGem();
		};

		// shift.x is added to the row and shift.y to the column; on a hit the pair (neighbour,
		// this gem) is recorded as a turn.
		Func<int, int, Vector2, GemLibItem, bool> CheckNeighborOnSpecial = (int row, int col, Vector2 shift, GemLibItem mainGemLibItem) => {
			
			if(SwappableCellTest(row + (int)shift.x, col + (int)shift.y)) {
				GemData neighbor = matrix[row+(int)shift.x][col+(int)shift.y].gem;
		        if(neighbor != null && GemLibrary.instance.TestItemsCanMakeComboSwap(mainGemLibItem, neighbor.libItem)) {
		            availableTurns.Add(new List<GemData> { neighbor, matrix[row][col].gem });
		            return true;
		        }
			}
			
	        return false;
	    };


		// Fills 'availableTurns' List with available turns for player.
		Vector2 vecUp = Vector2.up;
		// Vector2.up is (0,1), so vecUp probes col+1 and vecRight (1,0) probes row+1; the four
		// vectors together reach all four neighbours.
		Vector2 vecDown = -Vector2.up;
		Vector2 vecRight = Vector2.right;
		Vector2 vecLeft = -Vector2.right;

		// Stops at the first neighbour that works, so at most one combo turn is recorded per cell.
		Func<int, int, GemLibItem, bool> CheckSpecialGem = (int row, int col, GemLibItem mainGemLibItem) => {
			
			return
				CheckNeighborOnSpecial(row, col, vecUp, mainGemLibItem)
				|| CheckNeighborOnSpecial(row, col, vecDown, mainGemLibItem)
				|| CheckNeighborOnSpecial(row, col, vecRight, mainGemLibItem)
				|| CheckNeighborOnSpecial(row, col, vecLeft, mainGemLibItem);
			
		};
		
		// Indexes the matrix directly, so callers test the target cell with CellTest or
		// SwappableCellTest first and the && short-circuit keeps out-of-range offsets from being
		// read. Only the second gem must be coloured; the first just needs a colour with the same
		// id.
		Func<int, int, int, int, bool> CheckSimilarColor = (int row, int col, int offsetRow, int offsetCol) => {
			CellData[] firstCellsArray = matrix[row];
			CellData firstCell = firstCellsArray[col];
			GemData firstGem = firstCell.gem;

			CellData[] secondCellsArray = matrix[row + offsetRow];
			CellData secondCell = secondCellsArray[col + offsetCol];
			GemData secondGem = secondCell.gem;

			bool canHandle = firstGem != null && secondGem != null && firstGem.color != null && secondGem.color != null;
			return canHandle && (secondGem.libItem.isColored && firstGem.color.id == secondGem.color.id);
		};

		List<GemData> availableTurnGems = new List<GemData>();

		// availableTurnGems is replaced on each call and kept only when all three conditions hold.
		// Example: a mustHave of (0,1), swapping offset (0,-1) and needOne {(0,-2),(-1,-1),(1,-1)}
		// at (3,3) need (3,4) to match, (3,2) to be swappable, and one of (3,1), (2,2), (4,2) to
		// be swappable and match.
		Func<Vector2, Cell, Cell, int[][], bool> CheckMatchPatterns = (Vector2 coord, Cell mustHave, Cell swappingGem, int[][] needOne) => {
			availableTurnGems = new List<GemData>();
			bool hasMustHave = false;
        	bool hasNeedOne = false;
			int row = (int)coord.x, col = (int)coord.y;
			// The swapping cell must allow its gem out; its colour is not checked.
			bool hasSwappingGem = SwappableCellTest(row + swappingGem.row, col + swappingGem.col);

			int needRow = mustHave.row;
			int needCol = mustHave.col;
			// mustHave only needs an enabled cell, not a swappable one.
			bool needCellExistsState = CellTest(row + needRow, col + needCol);
			
			if (needCellExistsState && CheckSimilarColor(row, col, needRow, needCol)) {
				hasMustHave = true;
				availableTurnGems.Add(cells.matrix[row + needRow][col + needCol].gem);
			}

			// break keeps only one needOne gem in the turn even if several match.
			for(int i = 0; i < needOne.Length; i++) {
				int aRow = needOne[i][0];
        		int aCol = needOne[i][1];

				needCellExistsState = SwappableCellTest(row + aRow, col + aCol);
				
				if (needCellExistsState && CheckSimilarColor(row, col, aRow, aCol)) {
					hasNeedOne = true;
					availableTurnGems.Add(cells.matrix[row + aRow][col + aCol].gem);
					break;
				}
			}

			bool result = hasNeedOne && hasSwappingGem && hasMustHave;
			
			if(result == true) {
				availableTurnGems.Add(cells.matrix[row][col].gem);
				availableTurns.Add(availableTurnGems);
			}

			return result;
		};
		
		// Returns on the first pattern that succeeds, so the order of TURN_COMBINTION_SHIFTS
		// decides which turn is recorded for a cell.
		Func<int, int, bool> CheckTripleMatches = (int row, int col) => {
			Vector2 vec = new Vector2(row, col);
			foreach(TurnCombinationShiftStruct turn in TURN_COMBINTION_SHIFTS) {
				if(CheckMatchPatterns(vec, turn.mustHave, turn.swappingCell, turn.needOne)) {
					return true;
				}
			}
			return false;
		};
		
		int count = 0;
		availableTurns.Clear();
		GemLibrary gemLibrary = GemLibrary.instance;


		for(int row = 0; row < rowCount; row ++) {
			for(int col = 0; col < colCount; col ++) {
				// The matrix is read at [row][col] without range checks here, so it must hold
				// rowCount rows of colCount cells.
				if(!matrix[row][col].enabled) {continue;}
				
				if(CheckTripleMatches(row, col)) {
					count ++;
				}

				GemData gem = matrix[row][col].gem;
				// Only gems the library marks as able to combo with their own kind trigger the
				// neighbour test.
				if(gem != null && gemLibrary.TestItemCanMakeComboSwapWithSame(gem.libItem)) {
					if(CheckSpecialGem(row, col, gem.libItem)) {
						count ++;
					}
				}
			}
		}
		
		return count;
	}

	/// <summary>
	/// Places each custom-fill entry into its cell, pulling birds and timer bombs by colour, runes
	/// by id and nut gems by state from the level, and building any other gem from the entry
	/// itself. Entries outside the grid or on disabled cells are skipped.
	/// </summary>
	void FillManually() {
		int rowCount = cells.rowCount;
		int colCount = cells.colCount;
		
		CellData[][] matrix = cells.matrix;

		List<CellData> manuallyFilledCells = new List<CellData>();
		
		foreach(CustomFillColorStruct info in levelLib.customFillColors) {
			int row = info.row;
			int col = info.col;

			bool outOfRange = row < 0 || col < 0 || row >= rowCount || col >= colCount;
			if(outOfRange) {continue;}
			
			CellData cell = matrix[row][col];
			
			bool canUse = cell.enabled;
			if(!canUse) {continue;}

			manuallyFilledCells.Add(cell);
			
			GemData gem;
			if(info.isBird) {
				ColorLibItem colorItem = ColorLibrary.instance.GetItem(info.color);
				gem = level.PopBirdForGenerationByColor(colorItem);
			}
			else if(info.isRune) {
				gem = level.PopRuneForGenerationByID(info.gem);
			}
			else if(info.isTimerBomb) {
				ColorLibItem colorItem = ColorLibrary.instance.GetItem(info.color);
				gem = level.PopTimerBombForGenerationByColor(colorItem);
				hasTimerBombsStartPositions = true;
			}
			else if(info.gem == GemLibrary.instance.nutItemState1.id || info.gem == GemLibrary.instance.nutItemState2.id) {
				gem = level.PopNutGemByState(info.gem);
			}
			else {
				gem = new GemData();
				gem.LoadFromCustomFillStruct(info);
			}
			
			SetGemToCell(gem, cell);

			list.Add(gem);
		}

		// Except removes the hand-filled cells from the enabled set, leaving only the cells
		// generation must fill.
		autoGenerationCellList = cells.GetEnabledCellArray().Except(manuallyFilledCells).ToList();

		// When every enabled cell was filled by hand, generation is skipped, so the tutorial
		// override in Generate does not run; CheckHasMoves only refills availableTurns and the
		// counters are tallied here instead.
		if(autoGenerationCellList.Count > 0) {
			Generate(manuallyFilledCells);
		} else {
			CheckHasMoves();
		
			UpdateSpecialGemCounters();
		}
	}


	/// <summary>
	/// The timer-bomb check reads gem.libItem before Transform runs, so the level is told while the
	/// gem is still a timer bomb.
	/// </summary>
	public void TransformGem(GemData gem, GemLibItem targetLibItem, bool isVertical = false) {
		if(GemLibrary.instance.IsTimerBombItem(gem.libItem)) {
			level.onTimerBombTransformedOut(gem);
		}
		gem.Transform(targetLibItem, isVertical);
	}

	
	/// <summary>
	/// Only the first matching category is counted, in the order coin, clew, bird, rune, timer
	/// bomb; RemoveGem checks the same order so the two stay balanced.
	/// </summary>
	public void AddGem(GemData gem) {
		list.Add(gem);

		GemLibrary gemLibrary = GemLibrary.instance;
		GemLibItem gemLibItem = gem.libItem;
		
		if(gemLibrary.IsCoinItem(gemLibItem)) {
			coinCount ++;
			return;
		}
		
		if(gemLibrary.IsClewItem(gemLibItem)) {
			clewCount ++;
			return;
		}
		
		if(gemLibrary.IsBirdItem(gemLibItem)) {
			birdCount ++;
			return;
		}
		
		if(gemLibItem != null && gemLibItem.isGuidable) {
			runeCount ++;
			return;
		}

		if(gemLibrary.IsTimerBombItem(gemLibItem)) {
			timerBombCount ++;
			return;
		}
	}
	
	/// <summary>
	/// The gem leaves list even when its libItem is null; the counters are then left as they are.
	/// </summary>
	public void RemoveGem(GemData gem) {
		list.Remove(gem);

		GemLibrary gemLibrary = GemLibrary.instance;
		GemLibItem gemLibItem = gem.libItem;
		
		if(gemLibItem == null) {return;}
		
		if(gemLibrary.IsCoinItem(gemLibItem)) {
			coinCount --;
		}
		else if(gemLibrary.IsClewItem(gemLibItem)) {
			clewCount --;
		}
		else if(gemLibrary.IsBirdItem(gemLibItem)) {
			birdCount --;
		}
		else if(gemLibItem.isGuidable) {
			runeCount --;
		}
		else if(gemLibrary.IsTimerBombItem(gemLibItem)) {
			timerBombCount --;
		}
	}
	
	/// <summary>
	/// Leaves fettered, rune and mechanics-body gems in place and makes cellCount * 2 random swaps
	/// with no early stop, remembering the layout with the fewest moves above zero, the start
	/// included. If the final layout has no moves it is put back to that one; the callback gets
	/// true when one was found. Example: counts 0, then 5, 2, 0 record the 2-move layout, restore
	/// it and pass true.
	/// </summary>
	public void StuporShuffle(Action<bool> callback) {
		
		List<GemData> gemList = new List<GemData>();
		foreach(GemData aGem in list){
			if(aGem.cell.hasFetter || aGem.libItem.isGuidable || aGem.cell.isMechanicsBody)
				continue;
			gemList.Add(aGem);
		}
		
		gemList.PFShuffle();
		
		int maxLoopCount = cells.cellCount * 2;
		int prevMoveCount = GetMoveCount(cells.rowCount, cells.colCount, cells.matrix);
		// gemList is the same list object on every pass, so prevMoveCountList always refers to it.
		// Assigning it back does not return the board to an earlier layout; prevMoveCountCells
		// records the cells of that layout.
		List<GemData> prevMoveCountList = gemList;
		// Cells are captured in gemList order, so index i of prevMoveCountCells is the cell
		// gemList[i] held at that moment.
		List<CellData> prevMoveCountCells = gemList.Select(g => g.cell).ToList();

		while(maxLoopCount > 0) {
			maxLoopCount --;
			SwapRandomCellGems(gemList);

			int currMoveCount = GetMoveCount(cells.rowCount, cells.colCount, cells.matrix);
			if (currMoveCount != 0) {
				if (prevMoveCount == 0) {
					prevMoveCount = currMoveCount;
					prevMoveCountList = gemList;
					prevMoveCountCells = gemList.Select(g => g.cell).ToList();
				}
				else if (prevMoveCount > currMoveCount) {
					prevMoveCount = currMoveCount;
					prevMoveCountList = gemList;
					prevMoveCountCells = gemList.Select(g => g.cell).ToList();
				}
				
			}
		}
		
		// Reassigning each gem to its recorded cell stays consistent because the swaps only
		// exchange cells among the gems in gemList; the trailing GetMoveCount refreshes
		// availableTurns for the restored board.
		if (GetMoveCount(cells.rowCount, cells.colCount, cells.matrix) == 0) {
			gemList = prevMoveCountList;
			for(int i = 0; i < gemList.Count; i++) {
				gemList[i].cell = prevMoveCountCells[i];
				prevMoveCountCells[i].gem = gemList[i];
			}
			GetMoveCount(cells.rowCount, cells.colCount, cells.matrix);
		}
		
		callback(prevMoveCount != 0);
	}
	
	/// <summary>
	/// Retries recursively until it draws two gems of different colours that are not runes and not
	/// fettered. If gemList has no such pair, nothing is swapped.
	/// </summary>
	void SwapRandomCellGems(List<GemData> gemList) {
		// Checking for a valid pair first lets the recursion below end; with a list of one colour
		// it would otherwise recurse until the stack overflows.
		if(!gemList.Any(a => !a.libItem.isGuidable && !a.cell.hasFetter
			&& gemList.Any(b => !b.libItem.isGuidable && !b.cell.hasFetter && !ColorLibrary.instance.Compare(a.color, b.color)))) {
			return;
		}
		GemData rndGem1 = gemList.PFGetRandomElement();
		GemData rndGem2 = gemList.PFGetRandomElement();
		if(ColorLibrary.instance.Compare(rndGem1.color, rndGem2.color) 
			|| rndGem1.libItem.isGuidable || rndGem2.libItem.isGuidable 
			|| rndGem1.cell.hasFetter || rndGem2.cell.hasFetter) {
			
			SwapRandomCellGems(gemList);
		} else {
			SwapCellGems(rndGem1, rndGem2);
		}
	}
	
	/// <summary>
	/// Both links are swapped so each cell and its gem keep pointing at each other.
	/// </summary>
	void SwapCellGems(GemData gem1, GemData gem2) {
		CellData cell1 = gem1.cell;
		CellData cell2 = gem2.cell;
		
		cell1.gem = gem2;
		cell2.gem = gem1;
		
		gem1.cell = cell2;
		gem2.cell = cell1;
	}
	
	/// <summary>
	/// level must already be set by Load, since Clear nulls levelLib and it is read back from level
	/// here. Counters come from the save as stored, not recounted; each gem is rebuilt, linked to
	/// its saved cell and fixed, and CheckHasMoves then refills availableTurns.
	/// </summary>
	public void RestoreFromSave(LevelDataSaver save) {
		Clear();

		levelLib = level.levelLib;

		runeCount = save.gems.runeCount;
		coinCount = save.gems.coinCount;
		clewCount = save.gems.clewCount;
		birdCount = save.gems.birdCount;
		timerBombCount = save.gems.timerBombCount;

		list.Clear();

		foreach(GemDataSaver gemSaver in save.gems.saveList) {
			GemData gemData = new GemData();
			gemData.RestoreFromSave(gemSaver);
			SetGemToCell(gemData, gemSaver.cell);
			list.Add(gemData);
		}
		
		CheckHasMoves();
	}
	
	/// <summary>
	/// Counters and cell-to-gem links are left as they are; Load and RestoreFromSave set the
	/// counters again.
	/// </summary>
	public void Clear() {
		list.Clear();
		levelLib = null;
		availableTurns.Clear();
		hasTimerBombsStartPositions = false;
	}
	
	/// <summary>
	/// Draws from the turns found by the most recent GetMoveCount, so the result is stale if the
	/// board changed since.
	/// </summary>
	public List<GemData> GetRandomTurnVariant() {
		return availableTurns.GetRandomElement();
	}
	
	/// <summary>
	/// Public wrapper over SwapCellGems that swaps two gems' cells without checking any move rule.
	/// </summary>
	public void Swap(GemData firstGem, GemData secondGem) {
		SwapCellGems(firstGem, secondGem);
	}
}

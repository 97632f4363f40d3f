/*
 * Places a background tile for every enabled cell of the level grid at 70-unit spacing. Each
 * tile's Transform is recorded in a row-by-column array, with null for disabled cells.
 * GetFrameCode builds a 4-bit mask from the cells around a grid corner, and GetCell treats
 * out-of-range columns as disabled.
 */
using UnityEngine;

public class FieldLayer : MonoBehaviour {

	[SerializeField]
	private GameObject fieldBG;
	public Transform[,] fieldBgTransforms ;

	public void CreateFieldLayer() {
		
		int rowCount = LevelScene.levelData.cells.rowCount;
		int colCount = LevelScene.levelData.cells.colCount;
		
		fieldBgTransforms = new Transform[rowCount, colCount];
		
		var matrix = LevelScene.levelData.cells.matrix;
		var frameParent = transform;
		CellData[] row;
		GameObject frameInstance = null;
		
		for (int i = 0; i < rowCount; i++) {
			row = matrix[i];
			
			for (int j = 0; j < colCount; j++) {
				
				frameInstance = null;
				
				if (row[j].enabled) {
					
					frameInstance = GameObject.Instantiate(fieldBG) as GameObject;
					frameInstance.transform.parent = frameParent;
					frameInstance.transform.localPosition = new Vector3(j * 70, -i * 70, 0);
					
				}
				
				if (frameInstance == null) {
					fieldBgTransforms[i,j] = null;
				} else {
					fieldBgTransforms[i, j] = frameInstance.transform;
				}
			}
		}
	}
	
	/// <summary>
	/// frameRow and frameCol name a corner between cells. Bits 1 and 2 are the cells above-left and
	/// above, bits 4 and 8 the cells below-left and below. Example: at corner (1,1) with only cells
	/// (0,1) and (1,1) enabled, the code is 2+8=10. Row 0 skips the upper pair and rowCount skips
	/// the lower pair, so edge corners stay in range.
	/// </summary>
	public int GetFrameCode(CellData[][] matrix, int frameRow, int frameCol, int rowCount, int colCount) {
		
		var code = 0;
		
		if (frameRow > 0) {
			var precedingRow = matrix[frameRow - 1];
			if(GetCell(precedingRow, frameCol - 1, colCount))
				code += 1;
			
			if (GetCell(precedingRow, frameCol, colCount))
				code += 2;
		}
		
		
		if (frameRow < rowCount) {
			var followingRow = matrix[frameRow];
			
			if (GetCell (followingRow, frameCol - 1, colCount))
				code += 4;
			
			if (GetCell (followingRow, frameCol, colCount))
				code += 8;
		}
		
		return code;
	}
	
	public bool GetCell(CellData[] matrixRow, int col, int colCount) {
		
		if (col >= 0 && col < colCount) {
			return matrixRow[col].enabled;
		} else {
			return false;
		}
	}
}

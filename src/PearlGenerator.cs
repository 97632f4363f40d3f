/*
 * Tops up a level's pearls to its required total. It counts cells already marked with a pearl and
 * subtracts that from the level's pearl total. It then marks that many more randomly chosen cells
 * that have a shellPearl but no pearl yet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PearlGenerator : MonoBehaviour
{ 
	private int colOfPearlsToSpawn;
	private List<int[]> coords = new List<int[]>();

	public void Load (LevelData level)
	{
		
		CalculatePearlsToSpawn (GetColOfPearlsFromLibrary(), level.GetPearlTotalCount());
		// Zero or negative means the preset pearls already meet the requirement, so nothing is
		// spawned.
		if (colOfPearlsToSpawn > 0) {
			SpawnDifPearlsOnLevel ();
		}
	}

	public int GetColOfPearlsFromLibrary() 
	{
		int i = 0;
		foreach (var vcell in LevelScene.levelData.cells.matrix) {
			foreach (var hcell in vcell) {
				if (hcell.hasPearl) {
					i++;
				}
			}
		}
		return i;
	}

	public void CalculatePearlsToSpawn(int colFromLibSpawned, int conditionReq) 
	{
		// For example, a requirement of 5 with 2 preset pearls leaves 3 to spawn.
		colOfPearlsToSpawn = conditionReq - colFromLibSpawned;
	}

	public void SpawnDifPearlsOnLevel() 
	{
		foreach (var vcell in LevelScene.levelData.cells.matrix) {
			foreach (var hcell in vcell) {
				// Candidates are cells with a shell and no pearl, stored as row and column pairs.
				if (!hcell.hasPearl && hcell.shellPearl != null ) {
					coords.Add(new int[] {hcell.row, hcell.col});
				}
			}
		}

		for (int i = 0; i < colOfPearlsToSpawn; i++) {
			int rand = Garmerel.Random.Range(0, coords.Count);
			CellData ob = LevelScene.levelData.cells.list.Find (o => o.row == coords[rand][0] && o.col == coords[rand][1]);
			if (ob != null) {
				ob.hasPearl = true;
				// Removing the chosen coordinate keeps the same cell from being picked twice.
				int index = coords.FindIndex(o => o[0] == ob.row && o[1] == ob.col);
				if (index != -1) {
					coords.RemoveAt (index);
				}
			}
		}
	}

}

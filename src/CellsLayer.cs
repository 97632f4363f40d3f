/*
 * Builds one CellView per CellData of the level grid and keeps them in a dictionary keyed by cell.
 * Each view sits at col*70 and -row*70, so rows grow downward. Per-cell changes to shells, blocks,
 * ravels, fetters and fog are routed to the matching view. Create starts a fresh dictionary, while
 * Load adds views into the existing one and so needs Create to have run first. Clear calls Cleanup
 * on every view and empties the map.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CellsLayer : MonoBehaviour {

	[SerializeField]
	private GameObject cellViewPrefab;
	public Dictionary<CellData, CellView> cellViews;
	
	[SerializeField]
	private Transform mainLayer;
	[SerializeField]
	private Transform backLayer;
	[SerializeField]
	private Transform frontLayer;
	[SerializeField]
	private Transform highFrontLayer;

	public void Create() {
		cellViews = new Dictionary<CellData, CellView>();
		
		foreach (var row in LevelScene.levelData.cells.matrix) {
			foreach (var cell in row) {
				
				var cViewGameObject = GameObject.Instantiate(cellViewPrefab) as GameObject;
				var cView = cViewGameObject.GetComponent<CellView>();
				
				cView.Load(cell, backLayer, frontLayer, highFrontLayer);
				// Example: a cell at row 2, col 3 lands at (210, -140, 1).
				cViewGameObject.transform.localPosition = new Vector3(cell.col * 70, -cell.row * 70, 1);
				
				cellViews[cell] = cView;
			}
		}
	}

	public void Load(CellListData cells) {
		
		foreach (var row in cells.matrix) {
			foreach (var cell in row) {
				
				var cViewGameObject = GameObject.Instantiate(cellViewPrefab) as GameObject;
				var cView = cViewGameObject.GetComponent<CellView>();
				
				cView.Load(cell, backLayer, frontLayer, highFrontLayer);
				cViewGameObject.transform.localPosition = new Vector3 (cell.col * 70, -cell.row * 70,1);
				
				// Indexer assignment overwrites any entry already held for the same cell instead
				// of throwing as Add would.
				cellViews[cell] = cView;
			}
		}
	}
	
	public void TransformShell(CellData cell) {
		// Throws KeyNotFoundException when the cell has no view; the other lookups here behave the
		// same way.
		var cView = cellViews[cell];
		cView.TransformShell(PlayPanel.instance.ShowParts);
	}
	
	public void TransformShellPearl(CellData cell) {
		var cView = cellViews[cell];
		cView.TransformShellPearl(PlayPanel.instance.ShowParts);
	}
	
	public void TransformBlock(CellData cell) {
		
		var cView = cellViews[cell];
		cView.TransformBlock(PlayPanel.instance.ShowParts);
	}
	
	public void TransformRavel(CellData cell) {
		var cView = cellViews[cell];
		cView.TransformRavel();
	}
	
	public void BlowFetter(CellData cell) {
		// Cells marked isNoExist return before the lookup, so they need no view.
		if(cell.isNoExist)
			return;
		
		var cView = cellViews[cell];
		cView.BlowFetter(PlayPanel.instance.ShowParts);
	}
	
	public void BlowFog(CellData cell) {
		var cView = cellViews[cell];

		cView.DeleteFog();

	}

	public void ShowFog(CellData cell, Action callback) {
		var cView = cellViews[cell];
		cView.ShowFog(callback);
	}
	
	public void Clear() {
		foreach (var cellView in cellViews.Values) {
            cellView.Cleanup();
		}
		cellViews.Clear();
	}
}

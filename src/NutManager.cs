/*
 * A lazily created singleton that queues cells for combo blasts in two stacks, one for boom cells
 * and one for line combos; popping an empty stack returns null. It also maps nut item ids to their
 * downgrade and to virtual colors. Id 21 downgrades to the library's second-state nut and gets
 * color id 1001, while id 22 has no downgrade and gets 1002.
 */
using System.Collections.Generic;
using UnityEngine;

public class NutManager
{
	private static NutManager instance;

	/// <summary>
	/// Stacks, so each pop returns the most recently pushed entry first.
	/// </summary>
	private Stack<CellData> comboBoomBlast = new Stack<CellData>();
	private Stack<LineCombo> verHorLineCombos = new Stack<LineCombo>();
	/// <summary>
	/// Shared instances; every GetVirtulColorForNut call for the same id returns the same object
	/// with its id overwritten.
	/// </summary>
	private ColorLibItem nutState1ColorLib = new ColorLibItem();
	private ColorLibItem nutState2ColorLib = new ColorLibItem();
	

	public static NutManager Instance
	{
		get 
		{
			// Created on first access and reused afterwards.
			if (instance == null) {
				instance =  new NutManager();
			}
			return instance;
		}
	}

	public bool IsReadyToFlyOut(NutGemData nutData) {
		// Tests PrevLibItem, the item the nut held before its last Transform, rather than its
		// current item.
		return GemLibrary.instance.IsNutItemState2 (nutData.PrevLibItem);
	}

	public void PushNutForComboBlastBoom(CellData celldata)
	{
		comboBoomBlast.Push (celldata);
	}

	public void PushNutForComboBlastLine(CellData celldata, bool isVertical = false, bool isFull = false)
	{
		verHorLineCombos.Push (new LineCombo (celldata, isVertical, isFull));
	}

	public CellData ComboBoomBlastCellPop()
	{
		if (comboBoomBlast.Count == 0) {
			return null;
		}
		return comboBoomBlast.Pop ();
	}

	public LineCombo ComboLineBlastCellPop()
	{
		if (verHorLineCombos.Count > 0) {
			return verHorLineCombos.Pop ();
		}
		return null;
	}

	public GemLibItem NextDownGradeForNut(int currentLibItemID, NutGemViewState state)
	{
		// Full Nut in 1st state
		if (currentLibItemID == 21) {
			GemLibItem nutItemState2 = GemLibrary.instance.nutItemState2;
			return nutItemState2;

		}
		// Second state - Broken Nut
		else if(currentLibItemID == 22)
		{
			return null;
		}

		// Any id other than 21 or 22 also has no downgrade.
		return null;
	}

	public ColorLibItem GetVirtulColorForNut(int nutLibItemID) {
		switch (nutLibItemID) {
		case 21:
			// Virtual ColorLibItem to pluck out
			nutState1ColorLib.id = 1001;
			return nutState1ColorLib;
		case 22:
			nutState2ColorLib.id = 1002;
			return nutState2ColorLib;
		}
		return null;
	}

}

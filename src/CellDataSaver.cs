/*
 * Snapshots a cell's row, column and a shallow copy of its element list, which
 * CellData.RestoreFromSave reads back.
 */
using System.Collections.Generic;
using UnityEngine;

public class CellDataSaver
{
    public int row;
    public int col;
    public List<CellElementLibItem> elements;

    public CellDataSaver(CellData data)
    {
        row = data.row;
        col = data.col;
        elements = new List<CellElementLibItem>(data.elements);
    }
}

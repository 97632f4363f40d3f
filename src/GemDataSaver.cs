/*
 * Records the fields of a gem that RestoreFromSave reads back.
 */
using UnityEngine;

public class GemDataSaver {
    public GemDataSaver(GemData data) {
        libItem = data.libItem;
        color = data.color;
        isVertical = data.isVertical;
        blowRadius = data.blowRadius;
        cell = data.cell;
        // bubbleSaveData stays null for gems with no bubble controller.
        if(data.bubbleController != null){
            bubbleSaveData = data.bubbleController.GetSaveData();

        }
    }

    public GemLibItem libItem;
    public ColorLibItem color;
    public bool isVertical;
    public int blowRadius;
    public CellData cell;
    public BubbleSaveData bubbleSaveData;
}

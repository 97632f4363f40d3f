/*
 * Base for tutorial levels. Awake records the static instance, loads Tutorial/TutorialData<dotID>
 * from Resources, parses its JSON into tutorialData, and immediately calls the subclass's
 * ShowDialog.
 */
using UnityEngine;

public abstract class TutorialLevel : MonoBehaviour
{
    public string
        tutorialStepsAssetName = string.Empty;
    public bool
        tutorialComplete = false;
    public static TutorialLevel
        instance;
    public int currentTutorialStep;
    public TutorialData tutorialData;
    
    protected virtual void Awake()
    {
        instance = this;
        tutorialStepsAssetName = "Tutorial/TutorialData" + LevelScene.levelLib.dotID;
        TextAsset loadedJson = Resources.Load(tutorialStepsAssetName) as TextAsset;
        tutorialData = JsonUtility.FromJson<TutorialData>(loadedJson.text);
        ShowDialog();
    }

    public abstract void ShowDialog();

    /// <summary>
    /// True when the cell matches one of the hint's tutorial cells, comparing col to x and row to
    /// y; false when there is no hint instance or no cell list.
    /// </summary>
    public static bool IsTutorialCell(CellData cell)
    {
        if (TutorialHint.instance == null || TutorialHint.TutorialCells == null)
            return false;

        foreach (Vector2 tutorialCellXy in TutorialHint.TutorialCells)
        {
            if (cell.col == tutorialCellXy.x && cell.row == tutorialCellXy.y)
                return true;
        }

        return false;
    }
}

/*
 * Builds a LevelLibItem for a tutorial level from a JSON text resource whose name is
 * Tutorial/TutorialLevel followed by the level number. It reads the fixed fields, the optional
 * special generators, the cell field, the colours, the optional custom fill and the condition
 * boosts. The restriction, conditions, needs and drops are handed to their own constructors. Cell
 * and custom fill positions are rebased on the field's smallest row and column, and those offsets
 * are kept on the item.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialLevelJsonLoader
{
    private static string baseAssetName = "Tutorial/TutorialLevel";
    private void My() { }
    public static LevelLibItem Load(int levelNumber)
    {
        Debug.Log(baseAssetName + levelNumber);
        // Resources.Load gives null when no matching TextAsset exists, and reading asset.text then
        // throws, so every level number passed in needs such a resource.
        TextAsset asset = Resources.Load(baseAssetName + levelNumber) as TextAsset;
        Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(asset.text);
        var item = new LevelLibItem();

        // Integer fields cast directly, like these, must be present. In this method only
        // special_generator, custom_fill and condition_boost are checked for null.
        item.id = (int)o["id"];
        item.type = (string)o["type"];

        item.gradingPoints = new List<int>();
        item.gradingPoints.Add((int)o["grading_points1"]);
        item.gradingPoints.Add((int)o["grading_points2"]);
        item.gradingPoints.Add((int)o["grading_points3"]);

        item.additionalDescription = (string)o["desc"];

        item.restriction = new LevelRestriction(o["restriction_turns"]);
        item.dotID = (int)o["dot_id"];
        item.globalMapID = (int)o["zone_id"];

        item.specialGeneratorIDs = new List<int>();
        var specialGeneratorJs = o["special_generator"];
        if (specialGeneratorJs != null)
        {
            foreach (var sg in specialGeneratorJs)
            {
                // Every generator id is kept in the list. The three checks below add settings only
                // for the generator types they recognise, and an id that matches none of them is
                // stored without extra fields.
                item.specialGeneratorIDs.Add((int)sg["id"]);
                if ((int)sg["id"] == LevelLibItem.ID_TIMER_BOMB_GENERATOR)
                {
                    item.generateTimerBombs = true;
                    item.timerBombMaxInterval = (int)sg["interval"];
                    item.timerBombTurnsCount = (int)sg["value"];
                }

                if ((int)sg["id"] == LevelLibItem.ID_CRYSTALL_GENERATOR)
                {
                    item.generateCrystall = true;
                    item.maxCrystallCount = (int)sg["count"];
                    item.crystallProbability = (float)sg["probability"];
                }

                if ((int)sg["id"] == LevelLibItem.ID_SPHERE_GENERATOR)
                {
                    item.generateSphere = true;
                    item.maxSphereCount = (int)sg["count"];
                    item.sphereProbability = (float)sg["probability"];
                }
            }
        }

        // The maximums start at 0 and the minimums at int.MaxValue, so the loop narrows them to
        // the occupied rows and columns.
        int minRow = int.MaxValue;
        int maxRow = 0;
        int minCol = int.MaxValue;
        int maxCol = 0;

        item.cells = new List<FieldCellStruct>();
        // field holds a JSON string rather than an array, so it is parsed a second time before
        // iterating. custom_fill below is handled the same way.
        foreach (var cell in Newtonsoft.Json.Linq.JToken.Parse((string)o["field"]))
        {
            FieldCellStruct cellStruct = new FieldCellStruct(cell);

            item.cells.Add(cellStruct);
            minRow = Mathf.Min(minRow, cellStruct.row);
            maxRow = Mathf.Max(maxRow, cellStruct.row);
            minCol = Mathf.Min(minCol, cellStruct.col);
            maxCol = Mathf.Max(maxCol, cellStruct.col);
        }

        // For example, cells in rows 2 to 5 give rowCount 4 and rowOffset 2. Each cell is then
        // passed the minimum row and column through TranslatePos.
        item.rowCount = maxRow - minRow + 1;
        item.colCount = maxCol - minCol + 1;
        item.rowOffset = minRow;
        item.colOffset = minCol;
        foreach (var cell in item.cells)
        {
            cell.TranslatePos(minRow, minCol);
        }

        item.colors = new List<int>();
        foreach (var color in o["color_list"])
        {
            item.colors.Add((int)color["id"]);
        }

        item.customFillColors = new List<CustomFillColorStruct>();

        var customFillColorJs = o["custom_fill"];
        if (customFillColorJs != null)
        {
            // The presence of a custom_fill key switches free generation off; without it,
            // isFreeGreneration is true.
            item.isFreeGreneration = false;
            foreach (var cfc in Newtonsoft.Json.Linq.JToken.Parse((string)customFillColorJs))
            {
                var cfStruct = new CustomFillColorStruct(cfc);
                // Shifted by the same offsets as the cells.
                cfStruct.TranslatePos(item.rowOffset, item.colOffset);
                item.customFillColors.Add(cfStruct);
            }
        }
        else
        {
            item.isFreeGreneration = true;
        }



        // LevelConditions receives the whole object rather than a single key.
        item.conditions = new LevelConditions(o);

        item.needs = new Needs(o["needs"]);

        item.boostsByCondition = new List<int>();
        if (o["condition_boost"] != null)
        {
            foreach (var bbc in o["condition_boost"])
            {
                item.boostsByCondition.Add((int)bbc["id"]);
            }
        }

        item.dropsPoints1 = new Drops(o["drops_points1"]);
        item.dropsPoints2 = new Drops(o["drops_points2"]);
        item.dropsPoints3 = new Drops(o["drops_points3"]);

        return item;
    }
}

/*
 * Records which tutorial scenarios are passed, saved as a comma-separated string such as "1,12".
 * An empty string loads as no scenarios.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class PlayerTutorialData
{
    public const int TALES_BOOK_TUTORIAL = 1;
    public const int HIGHLIGHT_LEVEL = 12;

    public PlayerTutorialData()
    {
        passedScenarios = new List<int>();
    }

    public List<int> passedScenarios { get; private set; }

    public bool TestScenarioPassed(int scenario)
    {
        return passedScenarios.IndexOf(scenario) >= 0;
    }

    /// <summary>
    /// Duplicates are kept; TestScenarioPassed gives the same answer either way.
    /// </summary>
    public void PassScenario(int scenario)
    {
        passedScenarios.Add(scenario);
    }

    public void LoadFromSave(JToken source)
    {
        passedScenarios.Clear();

        if (((string)source).Length == 0) return;

        var splitStart = ((string)source).Split(',');

        foreach (var item in splitStart)
        {
            passedScenarios.Add(Convert.ToInt32(item));
        }
    }

    public string ToJson()
    {
        string finalString = string.Empty;

        foreach (var item in passedScenarios)
        {
            finalString += item + ",";
        }

        // Removes the comma after the last id, so the list [1, 12] gives "1,12".
        finalString = finalString.TrimEnd(',');

        return finalString;
    }
}

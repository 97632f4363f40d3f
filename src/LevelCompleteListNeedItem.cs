/*
 * Requirement that a set of levels be completed, with the levels read from the ids in the
 * "completed_level_list" entries.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class LevelCompleteListNeedItem : BaseNeedItem {

    [SerializeField] public List<int> items; 

    public LevelCompleteListNeedItem(JToken source) : base(source) {
        // A null or valueless token leaves items null.
        if (source == null || !source.HasValues) { return; }
        if (source["completed_level_list"] != null)
        {
            foreach (var i in source["completed_level_list"])
            {
                // The list is created on the first entry, so an empty list array also leaves items
                // null and the need counts as empty.
                if (items == null) { items = new List<int>(); }
                items.Add((int)i["id"]);
            }
        }
    }

    /// <summary>
    /// Met when every listed level has statistics; an empty need is met.
    /// </summary>
    public override bool TestPlayerMeets(UserData userData) {
        if (isEmpty) { return true; }
        foreach (int id in items) {
            // A level counts as completed when any statistics record exists for it.
            if (userData.levelStatistics.GetStatistics(id) == null) { 
                return false; 
            }
        }
        return true;
    }

    public override bool isEmpty {
        get {
            return items == null;
        }
    }
}

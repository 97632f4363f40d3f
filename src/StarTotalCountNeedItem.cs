/*
 * Reads a total star requirement from "total_stars", defaulting to 0, plus an optional "star_zone"
 * list. Only the total is checked against the player's summed stars from levelStatistics.
 */
using ZalmeNex;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

[Serializable]
public class StarTotalCountNeedItem : BaseNeedItem
{
    [SerializeField] public int starCount;
    [SerializeField] public StarZone starZone;

    public StarTotalCountNeedItem(JToken source) : base(source)
    {
        if (source == null || source.HasValues == false) return;

        starCount = source["total_stars"] != null ? (int)source["total_stars"] : 0;

        if (source["star_zone"] != null)
        {
            // Each entry overwrites starZone's id and count, so only the last entry's values
            // remain.
            foreach (var zone in source["star_zone"])
            {
                starZone.id = (int)zone["id"];
                starZone.count = (int)zone["count"];
            }
        }
    }

    public override bool TestPlayerMeets(UserData userData)
    {
        if (userData.levelStatistics.GetTotalStarCount() >= starCount)
            return true;

        return false;
    }

    /// <summary>
    /// A zero requirement counts as empty.
    /// </summary>
    public override bool isEmpty { get { return starCount == 0; } }
}

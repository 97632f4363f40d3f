/*
 * Builds per-day drop records from the response's data drop array and finds the first record with
 * a matching day, or null.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class DropInfoContainer
{
    private List<DropInfo> drops = new List<DropInfo>();

    public DropInfoContainer(string source)
    {
        // Any parse failure, including an absent array, is logged and keeps only the records
        // parsed so far.
        try
        {
            JArray hash = (JArray)JToken.Parse(source)["response"]["data"]["drop"];
            for (int i = 0; i < hash.Count; i++)
            {
                DropInfo dropInfo = new DropInfo(hash[i]);
                drops.Add(dropInfo);
            }
        }
        catch
        {
            Debug.LogWarning("There is no drop info!");
        }
    }

    public DropInfo GetDropInfoByDay(int dayNum)
    {
        foreach (DropInfo drop in drops)
        {
            if (drop.day == dayNum)
            {
                return drop;
            }
        }
        return null;
    }
}

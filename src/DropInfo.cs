/*
 * One day's drop record from server JSON; a missing or empty id reads as day 0, and "taken" is
 * true only for the exact string "yes".
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class DropInfo
{
    public int day;
    public int dropId;
    public bool bTaken;

    public DropInfo(JToken source)
    {
        day = source["id"] != null && !string.IsNullOrEmpty((string)source["id"]) ? (int)source["id"] : 0;
        dropId = (int)source["drop_id"];
        // Drop id 7 is remapped to 1 before any library lookup.
        if (dropId == 7)
            dropId = 1;
        bTaken = (string)source["taken"] == "yes";
    }

    public string ConverToDailyBonusFormat()
    {
        string s = string.Format("[[{0},{1}]]", day, bTaken ? 1 : 0);
        return s;
    }

    public override string ToString()
    {
        string s = string.Format("DropInfo: day = {0}; dropId = {1}; bTaken = {2}", day, dropId, bTaken);
        return s;
    }
}

/*
 * Carries one rating entry's avatar link, names, platform id and score, with a multi-line ToString
 * for display.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class RatingPlaceInfo
{
    public string avaUrl;
    public string firstName;
    public string lastName;
    public string platformID;
    public string scores;

    public override string ToString()
    {
        return string.Format("Ratiing Info:\n avatartUrl:{0}\n firstName:{1}\n lastName:{2}\n platformID:{3}\n scores:{4}\n", avaUrl, firstName, lastName, platformID, scores);
    }
}

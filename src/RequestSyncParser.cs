using System.Text.RegularExpressions;
using TALTETRA;
using Newtonsoft.Json.Linq;

/// <summary>
/// Pulls the library URL from a sync response and the IDs, language and timestamp from asset URLs.
/// Each getter returns an empty string when its pattern finds nothing.
/// </summary>
public class RequestSyncParser
{
    //Getters
    public static string GetLibraryUrl(JToken syncResponseToken)
    {
        // This throws when "data" is missing, because indexing its null value raises an exception.
        JToken libraryUrlToken = syncResponseToken["data"]["library_url"];
        string libraryUrl = libraryUrlToken.ToString();

        return libraryUrl;
    }

    /// <summary>
    /// [0-9]{0,} can match zero digits, so "lib__" gives an empty ID and not a failed match.
    /// </summary>
    public static string GetLibraryId(string libraryUrl)
    {
        //Find id within ".../static/android/l20150826/lib_1_en_ce46695428be33df1213786f1d73d7bf.swf.unity3d"
        string regularExpression = @"(?<=/lib_)[0-9]{0,}(?=_)";

        Regex regex = new Regex(regularExpression);

        Match match = regex.Match(libraryUrl);

        string result = match.ToString();

        return result;
    }

    /// <summary>
    /// Takes the first lowercase run that sits between "&lt;digit&gt;_" and "_".
    /// </summary>
    public static string GetLibraryLanguage(string libraryUrl)
    {
        //Find language within ".../static/android/l20150826/lib_1_en_ce46695428be33df1213786f1d73d7bf.swf.unity3d"
        string regularExpression = @"(?<=[0-9]_)[a-z]+(?=_)";

        Regex regex = new Regex(regularExpression);

        Match match = regex.Match(libraryUrl);

        string result = match.ToString();

        return result;
    }

    /// <summary>
    /// Takes the digits right after "zone_" that are followed by "_&lt;digits&gt;". In the example
    /// this is "96".
    /// </summary>
    public static string GetZoneId(string zoneUrl)
    {
        //Find id within ".../static/android/z20150817/zone_96_1440501436_d7ed496fdc19335a12bd15f7937b6529.swf.unity3d"
        string regularExpression = @"(?<=zone_)[0-9]+(?=_[0-9]+)";

        Regex regex = new Regex(regularExpression);

        Match match = regex.Match(zoneUrl);

        string result = match.ToString();

        return result;
    }

    /// <summary>
    /// Takes the first digit run that follows "&lt;digit&gt;_". In the example this is the
    /// "1440501436" after "96_".
    /// </summary>
    public static string GetZoneTimestamp(string zoneUrl)
    {
        //Find timestamp within ".../static/android/z20150817/zone_96_1440501436_d7ed496fdc19335a12bd15f7937b6529.swf.unity3d"
        string regularExpression = @"(?<=[0-9]_)[0-9]+(?=_)";

        Regex regex = new Regex(regularExpression);

        Match match = regex.Match(zoneUrl);

        string result = match.ToString();

        return result;
    }
}

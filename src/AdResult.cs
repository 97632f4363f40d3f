/// <summary>
/// What an ad network reports about one ad.
/// </summary>
public enum AdResult
{
    Loaded,
    Started,
    Finished,
    Skipped,
    Clicked,
    Failed
}

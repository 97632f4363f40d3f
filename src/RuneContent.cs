/// <summary>
/// Holds one MovieClipPoolHelper built from the prefab under rune_ plus the id; Clear forwards to
/// it.
/// </summary>
public class RuneContent
{
    public MovieClipPoolHelper runeHelper { get; private set; }

    public RuneContent(UnityEngine.GameObject prefab, string id)
    {
        runeHelper = new MovieClipPoolHelper(prefab, "rune_" + id);
    }

    public void Clear()
    {
        runeHelper.Clear();
    }
}

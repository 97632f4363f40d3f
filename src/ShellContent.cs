/*
 * Pairs two MovieClipPoolHelpers from one prefab, named shell_ and parts_front_ plus the id, e.g.
 * shell_3 and parts_front_3. Clear forwards to both.
 */
using UnityEngine;

public class ShellContent
{
    public MovieClipPoolHelper shell { get; private set; }

    public MovieClipPoolHelper partsFront { get; private set; }

    public ShellContent(GameObject prefab, string id)
    {
        this.shell = new MovieClipPoolHelper(prefab, "shell_" + id);
        this.partsFront = new MovieClipPoolHelper(prefab, "parts_front_" + id);
    }

    public void Clear()
    {
        shell.Clear();
        partsFront.Clear();
    }
}

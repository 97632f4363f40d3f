/*
 * Holds a single MovieClipPoolHelper named bomb_ plus the numeric id, e.g. bomb_2; Clear forwards
 * to it.
 */
using UnityEngine;

public class TimerBombContent
{
    public MovieClipPoolHelper timerbomb { get; private set; }

    public TimerBombContent(GameObject prefab, int id)
    {
        timerbomb = new MovieClipPoolHelper(prefab, "bomb_" + id);
    }

    public void Clear()
    {
        timerbomb.Clear();
    }
}

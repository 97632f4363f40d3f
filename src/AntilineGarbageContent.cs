/*
 * Loads the special tiles prefab and wraps its "shell_17" clip in one pool helper; Clear just
 * forwards to that helper.
 */
using UnityEngine;

public class AntilineGarbageContent 
{
	public MovieClipPoolHelper antilineGarbageHelper { get; private set; }

	public AntilineGarbageContent() 
	{
		var explosionPrefab = Resources.Load<GameObject>("SpecialTiles/specialTiles");
		antilineGarbageHelper = new MovieClipPoolHelper(explosionPrefab, "shell_17");
	}

	public void Clear() 
	{
		antilineGarbageHelper.Clear();
    }
}

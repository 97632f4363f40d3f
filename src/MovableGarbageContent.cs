/*
 * Loads the special tiles prefab once and wraps it in a pool helper for the shell_11 clip; Clear
 * empties that pool.
 */
using UnityEngine;

public class MovableGarbageContent {

	public MovableGarbageContent() {
		var asset = Resources.Load<GameObject>("SpecialTiles/specialTiles");
		movableGarbageHelper = new MovieClipPoolHelper(asset, "shell_11");
	}

	public MovieClipPoolHelper movableGarbageHelper { get; private set; }

	public void Clear() {
		movableGarbageHelper.Clear();
	}

}

/*
 * Holds the pools for one colour's gem graphic and its front and back part clips.
 */
using UnityEngine;

public class GemContent {

	public GemContent(GameObject prefab, int id) {
		gemHelper = new MovieClipPoolHelper(prefab, "gem_" + id);
		partsFrontHelper = new MovieClipPoolHelper(prefab, "parts_front_" + id);
		partsBackHelper = new MovieClipPoolHelper(prefab, "parts_back_" + id);
	}

	public MovieClipPoolHelper gemHelper { get; private set; }
    public MovieClipPoolHelper partsFrontHelper { get; private set; }
    public MovieClipPoolHelper partsBackHelper { get; private set; }

	/// <summary>
	/// Preload and Clear act only on the gem pool. The parts pools are left to whoever uses them.
	/// </summary>
	public void Preload(int count) {
		gemHelper.Fill(count);
	}

	public void Clear() {
		gemHelper.Clear();
	}
}

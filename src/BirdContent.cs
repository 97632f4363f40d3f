/*
 * Builds two pool helpers from a caller-supplied prefab, for "bird_<id>" and "bird_boom_<id>";
 * Clear clears both.
 */
using UnityEngine;

public class BirdContent 
{
	public MovieClipPoolHelper bird { get; private set; }
	public MovieClipPoolHelper boom { get; private set; }

	public BirdContent(GameObject prefab, int id) 
	{
		bird = new MovieClipPoolHelper(prefab, "bird_" + id);
		boom = new MovieClipPoolHelper(prefab, "bird_boom_" + id);
	}

	public void Clear() 
	{
		bird.Clear();
		boom.Clear();
	}
}

/*
 * On start, takes the loader movie clip from the loading prefab's MovieClipController and attaches
 * it under this object with zero offset and unit scale.
 */
using UnityEngine;
public class LevelLoadBarController : MonoBehaviour
{
	private void Start()
	{
		GameObject prefab = PrefabHelper.GetPrefab("Loading/loading");
		MovieClipController component = prefab.GetComponent<MovieClipController>();
		MovieClip movieClip = component.GetMovieClip("loader", 1, "Windows");
		movieClip.transform.parent = base.transform;
		movieClip.transform.localPosition = Vector3.zero;
		movieClip.transform.localScale = Vector3.one;
	}
}

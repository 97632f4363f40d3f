/*
 * Shows a loading overlay. Start adds the "loader" movie clip from the loading prefab as a child
 * and blocks map touch pan and zoom. Close destroys the overlay and the clip, restoring touch only
 * on the map scene with fewer than two curtains and no daily-bonus window open.
 */
using UnityEngine;

public class LoadingWindowController : MonoBehaviour {
    MovieClipRoot mc;

	public void Close(bool forced) {
        if (SceneManager.instance.IsMapScene() && WindowsManager.instance.curtainCounter < 2 && !WindowDailyBonusController.isOpen) {
            TouchMove.touchAvailable = true;
            TouchZoom.touchAvailable = true;
        }
        Destroy(gameObject);
        if (mc != null) {
            Destroy(mc.gameObject);
        }
    }

	protected virtual void Start() {
        GameObject loadingPB = PrefabHelper.GetPrefab("Loading/loading");
        MovieClipController mcC = loadingPB.GetComponent<MovieClipController>();
        mc = mcC.GetMovieClip("loader", 10, "Windows");

        mc.transform.parent = transform;
        mc.transform.localPosition = Vector3.zero;
        mc.transform.localScale = Vector3.one;
		TouchZoom.touchAvailable = false;
		TouchMove.touchAvailable = false;
    }
}

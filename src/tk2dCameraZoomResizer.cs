/*
 * In portrait orientations, multiplies the main camera's zoom by playPanelScaleFactor and divides
 * the level background's scale by the same factor. It runs at Start and on each orientation change
 * while the component is enabled.
 */
using UnityEngine;

public class tk2dCameraZoomResizer : MonoBehaviour {

	private float oldCameraZoom;
	private Vector3 oldBackgroundScale;
	private bool oldValuesRead;
	public float playPanelScaleFactor = .85f;

	void Start() {
		ResizePlayPanel(Screen.orientation);
	}

	private void ResizePlayPanel(ScreenOrientation newOrientation) {
		if (newOrientation != ScreenOrientation.Portrait && newOrientation != ScreenOrientation.PortraitUpsideDown) {
			return;
		}
		// Values are read two frames later and applied on the third, so the read comes first. The
		// background scale is saved only on the first read, so it is always divided from that
		// first value.
		Main.instance.InvokeAfterWaitFrame(() => {
			oldCameraZoom = SceneManager.instance.mainCamera.ZoomFactor;
			if (oldValuesRead) {
				return;
			}
			oldBackgroundScale = GameObject.FindObjectOfType<LevelScene>().background.transform.localScale;
			oldValuesRead = true;
		}, 2);
		Main.instance.InvokeAfterWaitFrame(() => {
			SceneManager.instance.mainCamera.ZoomFactor = oldCameraZoom*playPanelScaleFactor;
			GameObject.FindObjectOfType<LevelScene>().background.transform.localScale = oldBackgroundScale/playPanelScaleFactor;
		}, 3);
	}

	private void OnEnable() {
		SceneManager.instance.onScreenOrientationChange += ResizePlayPanel;
	}

	private void OnDisable() {
		SceneManager.instance.onScreenOrientationChange -= ResizePlayPanel;
	}
}

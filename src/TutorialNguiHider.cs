/*
 * Dims the screen with a UI overlay that clips to a square window over a world target. Show
 * removes any earlier overlay, focuses the camera on the target, turns off pan and zoom, limits
 * input to the Tutorial layer and spawns the prefab at alpha 0. The new instance's Start anchors
 * its texture to the UI root, then after 0.2 seconds moves the clip window over the target's
 * screen point and restores the saved alpha. An orientation change hides it at once and rebuilds
 * it half a second later. Hide restores input and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialNguiHider : MonoBehaviour
{
    /// <summary>
    /// Side of the clip window before scaling by the camera zoom; for example, zoom 1.5 gives 150.
    /// </summary>
    private const float MASK_SIZE = 100;

    private float maskSize;
    private UIWidget _textureWidget;
    
    /// <summary>
    /// Static state shared by all instances; Show destroys the previous overlay through Hide before
    /// creating another.
    /// </summary>
    private static GameObject
        _hider;
    private static Vector3
        _targetWorldPosition;
    private static UIRoot
        _uiRoot;
    private static float
        _panelAlpha;


    void Awake()
    {
        Debug.Log("MASK HIDER: awake");
        SceneManager.instance.onScreenOrientationChange += UpdateOrientation;
    }

    void OnDestroy()
    {
        Debug.Log("MASK HIDER: destroy");
        SceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }

    void Start()
    {
        maskSize = MASK_SIZE * SceneManager.instance.mainCamera.ZoomFactor;
        SetHiderSize();
        StartCoroutine(Reposition());
    }

    private void UpdateOrientation(ScreenOrientation newOrientation)
    {
        var panel = GetComponent<UIPanel>();
        panel.alpha = 0;
        
        this.Invoke(0.5f, Redraw);
        Debug.Log("MASK HIDER: update orientation");
    }

    IEnumerator Reposition()
    {
        yield return new WaitForSeconds(0.2f);
        
        Vector3 screenPos = NguiHelper.Tk2dWorldPointToScreenPoint(_targetWorldPosition);
        Debug.Log("MASK HIDER: Target screen position is " + screenPos);
        
        _hider.transform.localPosition = Vector3.zero;
        _hider.transform.localScale = Vector3.one;
        
        // Converts pixels to texture units. Example: a 1920x1080 screen over a 1536x864 texture
        // gives both ratios 1.25, so a target at pixel (960, 540) maps to (768, 432).
        var hRatio = (float)Screen.height / (float)_textureWidget.height;
        var wRatio = (float)Screen.width / (float)_textureWidget.width;
        
        var posX = screenPos.x / wRatio;
        var posY = screenPos.y / hRatio;
        
        var panel = GetComponent<UIPanel>();
        panel.baseClipRegion = new Vector4(panel.baseClipRegion.x, panel.baseClipRegion.y,
                                       maskSize, maskSize);
        // The offset is measured from the texture's center, so the example above gives (-768 +
        // 768, -432 + 432) = (0, 0), the center.
        panel.clipOffset = new Vector2(-_textureWidget.width / 2f + posX,
                                  -_textureWidget.height / 2f + posY);
        panel.alpha = _panelAlpha;

        Debug.LogFormat("MASK HIDER: texture sizes: {0},{1}; ratios: {2},{3}; pos: {4},{5}", _textureWidget.width, _textureWidget.height, wRatio, hRatio,
                        posX, posY);
    }

    public static void Redraw()
    {
        Debug.Log("MASK HIDER: redraw");
        Show(_targetWorldPosition);
    }
    
    public static void Show(Vector3 targetPosition)
    {
        Debug.Log("MASK HIDER: show");
        
        Hide();
        TouchMove.FocusOn(targetPosition);
        TouchMove.touchAvailable = false;
        TouchZoom.touchAvailable = false;
        WindowsManager.instance.LockForLayers(new string[]{"Tutorial"});

        _targetWorldPosition = targetPosition;
        Debug.Log("Target world position is " + targetPosition);
        
        
        _uiRoot = FindObjectOfType<UIRoot>();
        GameObject inst = Resources.Load("Tutorial/TutorialNguiHider") as GameObject;
        _hider = NGUITools.AddChild(_uiRoot.transform.GetChild (0).gameObject, inst);


		UIPanel panel = _hider.GetComponent<UIPanel>();
		// Saves the prefab's authored alpha only the first time, because each overlay is set to 0
		// right away and Reposition later restores this saved value.
		if (_panelAlpha == 0)
		{
			_panelAlpha = panel.alpha;
		}
		
		panel.alpha = 0;
    }

    void SetHiderSize()
    {
        _textureWidget = _hider.transform.GetChild(0).GetComponent<UIWidget>();

        var rootTransform = _uiRoot.transform.GetChild(0);
        
        _textureWidget.leftAnchor.target = rootTransform;
        _textureWidget.rightAnchor.target = rootTransform;
        _textureWidget.bottomAnchor.target = rootTransform;
        _textureWidget.topAnchor.target = rootTransform;
    }

    public static bool IsActive
    {
        get { return _hider != null; }
    }

    /// <summary>
    /// Restores UI-layer input and pan and zoom even when no overlay exists.
    /// </summary>
    public static void Hide()
    {
        Debug.Log("MASK HIDER: hide");
        WindowsManager.instance.LockForLayers(new string[]{"UI"});
        TouchMove.touchAvailable = true;
        TouchZoom.touchAvailable = true;
        if (_hider != null)
        {
            NGUITools.Destroy(_hider);
            _hider = null;
        }
    }
}

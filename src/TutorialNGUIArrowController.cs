/*
 * Puts a tutorial arrow prefab on a named NGUI object. Create finds the target by name,
 * instantiates Tutorial/ArrowNGUI at its position and loads it. On every screen orientation change
 * the arrow shows its portrait or landscape variant, re-parents itself under the target (found
 * again by name) and resets its scale.
 */
using UnityEngine;

public class TutorialNGUIArrowController : MonoBehaviour
{
    [SerializeField]
    private GameObject
        uiLandscape;
    [SerializeField]
    private GameObject
        uiPortrait;
    [SerializeField]
    private TweenPosition
        animatorLandscape;
    [SerializeField]
    private TweenPosition
        animatorPortrait;

    [HideInInspector]
    public GameObject
        targetNGUIObject;
    
    /// <summary>
    /// Static, so the most recent Create call decides the target for every live arrow when the
    /// orientation changes.
    /// </summary>
    private static string
        _targetName;


    public void Load()
    {
        OnChangeRotation(Screen.orientation);
    }

    void Start()
    {
        SceneManager.instance.onScreenOrientationChange += OnChangeRotation;
    }

    public static TutorialNGUIArrowController Create(string targetName)
    {
        // An empty name yields no arrow, so callers must accept null.
        if (string.IsNullOrEmpty(targetName))
            return null;
        
        _targetName = targetName;
        
        var nguiObject = GameObject.Find(_targetName);
        var instance = (Instantiate(Resources.Load("Tutorial/ArrowNGUI"), 
                                          nguiObject.transform.position, new Quaternion(0, 0, 0, 0)) as GameObject).GetComponent<TutorialNGUIArrowController>();
        instance.Load();
        
        return instance;
    }

    public static void Remove(TutorialNGUIArrowController nguiArrowController)
    {
        Destroy(nguiArrowController.gameObject);
    }

    void OnDestroy()
    {
        SceneManager.instance.onScreenOrientationChange -= OnChangeRotation;
    }

    public void OnChangeRotation(ScreenOrientation orientation)
    {
        if (orientation == ScreenOrientation.Portrait ||
            orientation == ScreenOrientation.PortraitUpsideDown)
        {
            uiLandscape.SetActive(false);
            uiPortrait.SetActive(true);
        }
        else
        {
            uiPortrait.SetActive(false);
            uiLandscape.SetActive(true);
        }

        // worldPositionStays is false, so the arrow keeps its prefab-relative local position under
        // the target; the scale is reset to one.
        var nguiObject = GameObject.Find(_targetName);
        transform.SetParent(nguiObject.transform, false);
        transform.localScale = Vector3.one;
        targetNGUIObject = nguiObject;
    }
}

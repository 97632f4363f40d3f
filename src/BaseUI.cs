/*
 * Base for UI screens: scales the child named Panel by screen width at Start and on each
 * SceneManager orientation change, and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class BaseUI : MonoBehaviour
{
    [SerializeField] protected UIRoot uiRoot;
    public static Transform panelRune;
    protected virtual void Awake()
    {

    }

    protected virtual void Start()
    {
        SceneManager.instance.onScreenOrientationChange += UpdateOrientation;
        UpdateOrientation(Screen.orientation);
    }

    protected virtual void Update()
    {

    }

    protected virtual void OnDestroy()
    {
        SceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }

    protected virtual void UpdateOrientation(ScreenOrientation newOrientation)
    {
        UIPanel panel = transform.Find("Panel").GetComponent<UIPanel>();
        // Up to 320 px gives 0.45, below 640 gives 0.75, above 1280 gives 1.5 and anything else 1;
        // e.g. 800 px keeps 1. panelRune is static, so it holds the panel scaled most recently by
        // any screen.
        if (Screen.width <= 320)
        {
            panel.transform.localScale = Vector3.one *0.45f;
            
        }
        else if (Screen.width < 640)
        {
            panel.transform.localScale = Vector3.one* 0.75f;
        }else if (Screen.width > 1280)
        {
             panel.transform.localScale = Vector3.one * 1.5f;
        }
        else
        {
            panel.transform.localScale = Vector3.one;
        }
        panelRune = panel.transform;
    }

    protected float ratio
    {
        get
        {
            return (float) uiRoot.activeHeight / (float) Screen.height;
        }
    }
}

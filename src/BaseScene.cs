/*
 * Base for scene scripts. Start subscribes UpdateOrientation to SceneManager's orientation event
 * and runs it once for the current orientation. OnDestroy unsubscribes, so overrides must call the
 * base versions.
 */
using UnityEngine;

public class BaseScene : MonoBehaviour
{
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

    }
}

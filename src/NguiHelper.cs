/*
 * Helpers between NGUI and tk2d. Points pass through screen space: one camera converts world to
 * screen, and the other converts screen to world. setButtonEnabled toggles a UIButton and tints
 * its child "Label" grey when disabled and white when enabled.
 */
using UnityEngine;

public class NguiHelper
{
  public static void setButtonEnabled(UIButton button, bool enabled = true)
  {
    button.isEnabled = enabled;
    if (!enabled)
    {
      button.transform.Find("Label").GetComponent<UILabel>().color = new Color(0.494f, 0.517f, 0.549f);
    }
    else
    {
      button.transform.Find("Label").GetComponent<UILabel>().color = Color.white;
    }
  }

  public static Vector3 NGUIToTk2dWorldPoint(tk2dCamera tkCamera, UICamera nguiCamera, Vector3 nguiPoint)
  {
    return tkCamera.ScreenCamera.ScreenToWorldPoint(nguiCamera.cachedCamera.WorldToScreenPoint(nguiPoint));
  }

  /// <summary>
  /// Takes both cameras from SceneManager.instance instead of from arguments.
  /// </summary>
  public static Vector3 NGUIToTk2dWorldPoint(Vector3 nguiWorldPoint)
  {
    var screenP = SceneManager.instance.NguiCamera.cachedCamera.WorldToScreenPoint(nguiWorldPoint);
    var tk2dWorldP = SceneManager.instance.mainCamera.ScreenCamera.ScreenToWorldPoint(screenP);
    return tk2dWorldP;
  }

  public static Vector3 Tk2dWorldPointToScreenPoint(Vector3 tk2dWorldPoint)
  {
    var screenP = SceneManager.instance.mainCamera.ScreenCamera.WorldToScreenPoint(tk2dWorldPoint);
    return screenP;
  }

  public static Vector3 ScreenPointToNguiWorldPoint(Vector3 screenPoint)
  {
    var nguiWorldPoint = SceneManager.instance.NguiCamera.cachedCamera.ScreenToWorldPoint(screenPoint);
    return nguiWorldPoint;
  }
}

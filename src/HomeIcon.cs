/*
 * Asks an Android Java plugin to create a home-screen shortcut while the shortcutCreated setting
 * is empty or "false". The first call also creates a GameObject named HomeIcon that holds this
 * component. OnSetIconDone stores "true" only when it receives "OK", so a failed attempt runs
 * again on the next Create.
 */
using UnityEngine;

public class HomeIcon : MonoBehaviour {
  static AndroidJavaClass javaClass;

	public static void Create(string appBundle, string iconFilter = "YES"){
    string val = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.shortcutCreated);
    Debug.Log("HomeIcon CREATE: " + val);
    if (val == "false" || string.IsNullOrEmpty(val)){
      if(javaClass == null) {
        GameObject go = new GameObject("HomeIcon");
        go.AddComponent<HomeIcon>();
        javaClass = new AndroidJavaClass("com.garmerel.homeicon.Main");
      }
      AndroidJavaObject activity  = Garmerel.Native.Crossplatform.DeviceInfo.Android.GetUnityActivity();
      javaClass.CallStatic("SetIcon", activity, appBundle, iconFilter);
    }
	}

  public void OnSetIconDone(string msg){
    if(msg == "OK") {
      Debug.Log("Set home icon done");
      SettingsManager.SetSettingValue(SettingsManager.SETTINGS.shortcutCreated, "true");
    } else {
      Debug.Log("Can't create application icon on home screen");
    }
  }
}

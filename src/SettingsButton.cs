/*
 * Opens a new settings window as a child of this button on each click, at the button's origin with
 * unit scale.
 */
using UnityEngine;
using ZalmeNex;

public class SettingsButton : MonoBehaviour {

    private void Awake()
    {
        UIEventListener.Get(this.gameObject).onClick += ShowPanel;
    }

    private void ShowPanel(GameObject button)
    {
        GameObject panel = PrefabHelper.InstantiatePrefab("Windows/WindowSettings", this.gameObject, true);
        // Reset after instantiating so the window sits at the button's origin with unit scale.
        panel.transform.localPosition = Vector3.zero;
        panel.transform.localScale = Vector3.one;
    }
}

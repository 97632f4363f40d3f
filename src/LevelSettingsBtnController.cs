/*
 * Pauses the play panel and opens the settings window when the serialized settings button is
 * clicked.
 */
using UnityEngine;

public class LevelSettingsBtnController : MonoBehaviour
{
    [SerializeField]
    private GameObject settingsBtn;

	void Start ()
    {
        UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;	
    }
	
    private void OnSettingsClick(GameObject btn)
    {
        PlayPanel.instance.Pause();
        WindowsManager.instance.ShowSettings();
    }
}

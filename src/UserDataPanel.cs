/*
 * Fills the player panel with the avatar and first name. It uses the label_you text when the name
 * renders under 7 units wide, then sizes the background to fit the label.
 */
using System.Collections;
using UnityEngine;

public class UserDataPanel : MonoBehaviour
{
    [SerializeField]
    private UILabel label;

    [SerializeField]
    private UISprite icon;

    [SerializeField]
    private UISprite background;

    [SerializeField]
    private DownloadTexture ava;

    private void Awake()
    {
        SetAvatar();
        SetName();

        StartCoroutine(ResizeBackground());
    }

    private void SetAvatar()
    {
        ava.gameObject.SetActive(false);
        ava.url = UserData.instance.avatar;
        ava.gameObject.SetActive(true);
    }

    private void SetIcon()
    {
        icon.spriteName = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform) + "_icon";
    }

    private void SetName()
    {
        label.text = UserData.instance.firstName;
        if (label.width < 7)
        {
            label.text = LocaleManager.instance.GetItem("label_you");
        }
    }

    /// <summary>
    /// This waits for the end of the frame so label.width reflects the new text. The background
    /// then ends 25 units past the label: at x 40 with width 100 it is 165.
    /// </summary>
    private IEnumerator ResizeBackground()
    {
        yield return new WaitForEndOfFrame();
        background.width = (int) label.transform.localPosition.x + label.width + 25;
    }
}

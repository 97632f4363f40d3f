/*
 * Offers a newly opened tale. Load sets the preview, the title and the zone's virality entry. OK
 * without the share toggle just shows the map; with it, TellTale shares first, after sign-in when
 * not synchronized. Sharing shows a loading screen and posts to the current platform's wall, whose
 * callback records the tale once and shows its map.
 */
using System;
using Facebook.Unity;
using UnityEngine;
using Assets.Game.Scripts.SocialNetworking.VK;


using Assets.Game.Scripts.SocialNetworking.OK;

public class OpenTaleController : WindowController
{
	[SerializeField]
	private UILabel _title;
	[SerializeField]
	private UITexture _talePreview;
	[SerializeField]
	private GameObject _okBtn;
	[SerializeField]
	private GameObject _cancelBtn;
    [SerializeField]
    private UIToggle _toggle;

    private int _taleId;
	private ViralityLibItem _virality;
	private const string urlFB = "https://apps.facebook.com/thefairytale";
	private const string urlVK = "https://vk.com/APP_ID?mid=OWNER_ID";
	private const string googlePlay = "https://play.google.com/store/apps/details?id=PACKAGE_ID&hl=ru";
	
	private void Start()
	{
		base.Start();

		UIEventListener.Get(_okBtn).onClick += OkClick;
		UIEventListener.Get(_cancelBtn).onClick += CancelClick;
	}

	public void Load(int tale)
	{
		_taleId = tale;
		// The preview is loaded from Resources by tale id, so tale 3 reads MapsPreview/map_3_prv.
		_talePreview.mainTexture = Resources.Load<Texture>("MapsPreview/map_" + _taleId + "_prv");
		ZoneLibItem zone = ZoneLibrary.instance.GetItem(_taleId);
		_virality = ViralityLibrary.instance.GetItem(Convert.ToInt32(zone.openedVirality));
		_title.text = LocaleManager.instance.GetItem(zone.title);
	}

	private void OkClick(GameObject btn)
	{
		if (_toggle.value)
		{
			if (!SettingsManager.IsSynchronized)
			{
				WindowsManager.instance.ShowAuth3(OnSignInSuccess);
				// Returns without closing; OnSignInSuccess shares and closes once sign-in
				// completes.
				return;
			}
			TellTale();
		} else
		{
			SceneManager.instance.ShowMap(_taleId);
		}

		Close();
	}

	private void OnSignInSuccess(bool profileChange, string platform)
	{
		TellTale();
		Close();
	}

	private void TellTale()
	{        
            WindowsManager.instance.ShowLoading();

            Action tellTale = delegate {
                // The Contains check keeps postIdTales free of duplicates when the same tale is
                // shared again.
                if (!UserData.instance.postIdTales.Contains(_taleId))
                {
                    UserData.instance.postIdTales.Add(_taleId);
                }
                SceneManager.instance.ShowMap(_taleId);
            };

            // Each platform takes its post fields as a string array in its own order.
            if (SettingsManager.IsPlatform(PlatformFB.name))
            {
                PlatformFB.instance.WallPost(new string[] { "new_tale", "me/thefairytale:open", LocaleManager.instance.GetItem(_virality.windowTitle),
                    _virality.wallPicture, _virality.wallMessage, googlePlay }, tellTale);
            } else if (SettingsManager.IsPlatform("vk"))
            {
                PlatformVK.Instance.WallPost(new string[] { _virality.wallMessage, urlVK, SettingsManager.GetId(), _virality.wallPicture }, tellTale);
            } else if (SettingsManager.IsPlatform("ok"))
            {
                PlatformOK.Instance.WallPost(new string[] { LocaleManager.instance.GetItem(_virality.windowTitle), _virality.wallPicture, _virality.wallMessage, googlePlay }, tellTale);
            }
	}
	
	private void CancelClick(GameObject btn)
	{
		Close();
	}
}

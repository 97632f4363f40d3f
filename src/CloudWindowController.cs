/*
 * Lets the player choose between the local save and the cloud save when the two differ.
 * CloudWindowController drives two CloudWindowView layouts, one per screen orientation. It fills
 * both with the same level and money strings and routes their clicks to its own handlers. Either
 * choice ends in CloseWindow, which reports status None to CloudDelegate and removes its
 * listeners. Load must run before any click, because SetButtons is what attaches the button
 * listeners.
 */
using System;
using UnityEngine;
using Garmerel.Native.Crossplatform.Cloud;

public class CloudWindowController : WindowController {

    /// <summary>
    /// The orientation layout that was active at the last check; Update replaces it when that
    /// layout is hidden.
    /// </summary>
    private GameObject currentUI;

    [SerializeField]
    private CloudWindowView landscapeView, portraitView;

    protected override void Start()
    {
        showHider = true;
        base.Start();

		// The views forward their clicks through these Action fields, so they must be set before a
		// button is pressed.
		landscapeView.OnLocalSaveClick = OnLocalSaveClick;
		portraitView.OnLocalSaveClick = OnLocalSaveClick;    
		landscapeView.OnCloudSaveClick = OnCloudSaveClick;
		portraitView.OnCloudSaveClick = OnCloudSaveClick;
        Init();

        Open();
    }

    protected override void Update()
    {
        base.Update();

        // When the tracked layout has been deactivated, tracking moves to whichever of the two
        // layouts is active.
        if (this.currentUI == uiLandscape && !uiLandscape.activeInHierarchy ||
            this.currentUI == uiPortrait && !uiPortrait.activeInHierarchy)
        {
            currentUI = uiLandscape.activeInHierarchy ? uiLandscape : uiPortrait;
        }
    }

	private void Init()
	{
        orientationCurrent = Screen.orientation;

        // Both portrait orientations use the portrait layout. Every other orientation value uses
        // the landscape one.
        if (orientationCurrent == ScreenOrientation.PortraitUpsideDown || orientationCurrent == ScreenOrientation.Portrait)
        {
            currentUI = uiPortrait;
            uiPortrait.SetActive(true);
            uiLandscape.SetActive(false);
        }
        else
        {
            currentUI = uiLandscape;
            uiPortrait.SetActive(false);
            uiLandscape.SetActive(true);
        }

        Reposition();
	}

    void OnLocalSaveClick()
    {
		try {
			// On the local platform, this choice pushes data to the cloud; on other platforms
			// nothing is saved here. An exception is logged, and the window still closes.
			if(SettingsManager.IsPlatform(PlatformLocal.name))
			{
				FindObjectOfType<CloudDelegate>().SaveToCloud("fairytale");
			}
		}
		catch (Exception e) {
			Debug.LogError ("Caught exception! Local save click failed: " + e);
		}
		
		CloseWindow();
    }

    void OnCloudSaveClick()
    {
		try {
			// Off the local platform, this also marks cloud auth as synced and resets the
			// temporary cloud money to 0. Failures are logged, and the window still closes.
			FindObjectOfType<CloudDelegate>().SetLocalData();

			if(!SettingsManager.IsPlatform(PlatformLocal.name))
			{
				UserData.instance.isCloudAuthSynced = true; 
				UserData.instance.cloudMoneyTmp = 0;
			}
		}
		catch (Exception e) {
			Debug.LogError ("Caught exception! Cloud save click failed: " + e);
		}		
		
		CloseWindow();
    }

    /// <summary>
    /// Closes first, then reports status None to CloudDelegate and removes all of its listeners.
    /// </summary>
    private void CloseWindow()
    {
		Close();
		CloudDelegate.InvokeOnFinish (CloudDelegate.ECloudStatusCode.None);
		CloudDelegate.RemoveAllListiners ();
    }

    /// <summary>
    /// Each array holds level text at index 0 and money text at index 1. Off the local platform,
    /// the cloud money text goes through int.Parse, so it must be a plain integer or the call
    /// throws. For example, {"12", "350"} stores 350.
    /// </summary>
    public void Load(string[] localArgs, string[] cloudArgs)
    {
		if (!SettingsManager.IsPlatform (PlatformLocal.name)) {
			UserData.instance.cloudMoneyTmp = int.Parse (cloudArgs [1]);
		}

        landscapeView.InitConstText();
        landscapeView.SetText(localArgs[0], localArgs[1], cloudArgs[0], cloudArgs[1]);
        landscapeView.SetButtons();

        portraitView.InitConstText ();
        portraitView.SetText(localArgs[0], localArgs[1], cloudArgs[0], cloudArgs[1]);
        portraitView.SetButtons();
    }
}

public class CloudWindowView:MonoBehaviour{

    [SerializeField]
    UILabel _localLevelHeader;

    [SerializeField]
    UILabel _localMoneyHeader;

    [SerializeField]
    UILabel _cloudLevelHeader;

    [SerializeField]
    UILabel _cloudMoneyHeader;

    [SerializeField]
    UILabel _localCurrentLevelText;

    [SerializeField]
    UILabel _localMoneyCountText;

    [SerializeField]
    UILabel _cloudCurrenLevelText;

    [SerializeField]
    UILabel _cloudMoneyCountText;

    [SerializeField]
    GameObject _localSaveButton;

    [SerializeField]
    GameObject _cloudSaveButton;

    [SerializeField]
    UILabel _headerTitle;

    [SerializeField]
    UILabel _localTitle;

    [SerializeField]
    UILabel _cloudTitle;

    [SerializeField]
    UILabel _localBtnTitle;

    [SerializeField]
    UILabel _cloudBtnTitle;


    public Action OnLocalSaveClick;
    public Action OnCloudSaveClick;

    public void InitConstText()
    {
        _headerTitle.text = LocaleManager.instance.GetItem("cloud-header-title");
        _localTitle.text = LocaleManager.instance.GetItem("cloud-localBtn-desc");
        _cloudTitle.text = LocaleManager.instance.GetItem("cloud-cloudBtn-desc");
        _localBtnTitle.text = LocaleManager.instance.GetItem("cloud-localBtn-title");
        _cloudBtnTitle.text = LocaleManager.instance.GetItem("cloud-cloutBtn-title");

        _localLevelHeader.text = LocaleManager.instance.GetItem("cloud-locallevel-header");
        _localMoneyHeader.text = LocaleManager.instance.GetItem("cloud-localmoney-header");
        _cloudLevelHeader.text = LocaleManager.instance.GetItem("cloud-cloudlevel-header");
        _cloudMoneyHeader.text = LocaleManager.instance.GetItem("cloud-cloudmoney-header");
    }

    public void SetText(string localLevelLabel, string localMoneyLabel, string cloudLevelLabel, string cloudMoneyLabel)
    {
        _localCurrentLevelText.text = localLevelLabel;
        _localMoneyCountText.text = localMoneyLabel;

        _cloudCurrenLevelText.text = cloudLevelLabel;
        _cloudMoneyCountText.text = cloudMoneyLabel;
    }

    /// <summary>
    /// Listeners are added with +=, so calling this more than once makes a single click fire the
    /// action more than once.
    /// </summary>
    public void SetButtons()
    {
        UIEventListener.Get(_localSaveButton).onClick += LocalSaveClick;
        UIEventListener.Get(_cloudSaveButton).onClick += CloudSaveClick;
    }

    void LocalSaveClick(GameObject btn)
    {
        OnLocalSaveClick();
    }

    void CloudSaveClick(GameObject btn)
    {
        OnCloudSaveClick();
    }

    /// <summary>
    /// Clears every click listener on both buttons when the view is destroyed.
    /// </summary>
    void OnDestroy()
    {
        UIEventListener.Get(_localSaveButton).onClick = null;
        UIEventListener.Get(_cloudSaveButton).onClick = null;
    }
}

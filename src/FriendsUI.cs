/*
 * Drives the friends scene's header: Back shows the map, bank opens after a connection check,
 * settings and lives open their windows. The money and life labels follow UserData events,
 * subscribed in Start and removed in OnDestroy. On each orientation update, MoveToggle reparents
 * the select-all toggle under an anchor for that orientation at a fixed local offset.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendsUI : BaseUI 
{
    [SerializeField] UITexture back;
    [SerializeField] UITexture title;
    [SerializeField] GameObject backBtn, bankBtn, settingsBtn, livesBtn;
    [SerializeField] UIGrid friendsGrid;
    [SerializeField] GameObject friendItem;
    [SerializeField] UIScrollView scrollView;
    [SerializeField] UIToggle selectAllToggle;
    [SerializeField] UIAnchor bottomAnchor, bottomRightAnchor;
    [SerializeField] TabFriendsWindowController friendsWindow;
    [SerializeField] UILabel moneyCountLabel, lifeCountLabel;

	protected override void Start () 
	{
        base.Start();

        // These handlers are anonymous lambdas, so they cannot be unsubscribed individually later.
        UIEventListener.Get(backBtn).onClick += (GameObject btn) => { SceneManager.instance.ShowMap(); };
        UIEventListener.Get(bankBtn).onClick += (GameObject btn) => { NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank); };
        UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
        UIEventListener.Get(livesBtn).onClick += (GameObject btn) => { WindowsManager.instance.ShowNoLives(); };

        UserData.instance.money.onMoneyChange += OnMoneyChange;
        // Called once right away so the labels show current values before the first event fires.
        OnMoneyChange();
        UserData.instance.life.onLifesChange += OnLifesChange;
        OnLifesChange();
    }

    void OnSettingsClick(GameObject btn)
    {
        WindowsManager.instance.ShowSettings();
    }

    void OnMoneyChange()
    {
        var currencyLibItem = CurrencyLibrary.instance.GetItem(2);
        moneyCountLabel.text = UserData.instance.money.GetCount(currencyLibItem).ToString();
    }

    void OnLifesChange()
    {
        lifeCountLabel.text = UserData.instance.life.count + "/" + UserData.instance.life.maxCount;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UserData.instance.money.onMoneyChange -= OnMoneyChange;
        // Only the named handlers are removed; the button lambdas go away with their listeners.
        UserData.instance.life.onLifesChange -= OnLifesChange;
    }

    protected override void UpdateOrientation(ScreenOrientation newOrientation)
    {
        base.UpdateOrientation(newOrientation);
        MoveToggle(newOrientation);
    }

    void Resize()
    {
        FitBack();
    }

    void FitBack()
    {
        // Covers the screen by scaling uniformly with the larger of the two axis ratios; ratio
        // comes from BaseUI.
        float scaleX = (float)Screen.width * ratio / (float) back.width;
        float scaleY = (float)Screen.height * ratio / (float) back.height;
            
        back.transform.localScale = Vector3.one;
        back.transform.localScale *= Mathf.Max(scaleX, scaleY);          
    }

    void ClearGrid()
    {
        // The children are collected first and destroyed afterwards, so the grid's child list is
        // not changed while it is being enumerated.
        List<GameObject> toRemove = new List<GameObject>();
        foreach (Transform child in friendsGrid.transform)
        {
            toRemove.Add(child.gameObject);
        }
        toRemove.ForEach(delegate (GameObject child){
            Destroy(child);
        }); 
    }

    void MoveToggle(ScreenOrientation newOrientation)
    {
        // The cases fall through: AutoRotation, Unknown and both landscape values share the
        // bottom-right placement, and both portrait values share the bottom placement.
        switch (newOrientation)
        {
            case ScreenOrientation.AutoRotation:
                // Sent when the screen auto-rotates based on user input.
            case ScreenOrientation.Unknown: 
                // The screen is in an unknown orientation.
            case ScreenOrientation.LandscapeLeft: 
                // The screen is in landscape mode with the device on the left side.
            case ScreenOrientation.LandscapeRight: 
                // The screen is in landscape mode with the device on the right side.
                selectAllToggle.transform.SetParent(bottomRightAnchor.transform, false);
                selectAllToggle.transform.localPosition = new Vector3(-480, 40, 0);
                break;
            case ScreenOrientation.Portrait: 
                // The screen is in portrait mode and the device is held upright.
            case ScreenOrientation.PortraitUpsideDown: // The screen is in portrait mode but the device is upside down.
                // With worldPositionStays set to false, the localPosition that follows is measured
                // from the new anchor.
                selectAllToggle.transform.SetParent(bottomAnchor.transform, false);
                selectAllToggle.transform.localPosition = new Vector3(-55, 135, 0);
                break;
        }
    }
}

/*
 * Market window holding a landscape and a portrait copy of the same panel. Load fills both with
 * windows for the given boost, activates the one that matches the current orientation and keeps
 * the money label in step with the balance. Update watches the orientation and asks the matching
 * panel to re-place its windows when it changes. The back button closes the window and then runs
 * the callback passed to Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MarketController: WindowController
{
	[SerializeField]
	private GameObject backBtn;

	[SerializeField]
	private GameObject settingsBtn;

	[SerializeField]
	private UILabel userMoney;

	private ScreenOrientation screenOrin;

	/// <summary>
	/// Supplied by Load and run after a back-button close; it may be null.
	/// </summary>
	private Action callBack;

	private List<WindowMarketController> landscapeWindowMarketControllers;
	private List<WindowMarketController> portaitWindowMarketControllers;

	public List<WindowMarketController> LandscapeWindowMarketControllers
	{
		get
		{
			return landscapeWindowMarketControllers;
		}
	}

	public List<WindowMarketController> PortaitWindowMarketControllers
	{
		get
		{
			return portaitWindowMarketControllers;
		}
	}

	public GameObject LandscapeUI
	{
		get
		{
			return uiLandscape;
		}
	}

	public GameObject PortaitUI
	{
		get
		{
			return uiPortrait;
		}
	}


	public virtual void Awake()
	{
		base.Awake();
	}

	public void Load(int boostID, Action callBack)
	{
		this.callBack = callBack;
		UIEventListener.Get(backBtn).onPress += OnClickBack;
		UIEventListener.Get(settingsBtn).onPress += OnSettingsClick;

		userMoney.text = UserData.instance.money.GetCount(CurrencyLibrary.instance.GetItem(2)).ToString();
		UserData.instance.money.onMoneyChange += OnMoneyChange;
		OnMoneyChange();


		// Both panels are loaded up front, so an orientation change only needs a layout pass, not
		// a reload.
		landscapeWindowMarketControllers = uiLandscape.GetComponent<MarketPanel>().LoadWindows(boostID);
		portaitWindowMarketControllers = uiPortrait.GetComponent<MarketPanel>().LoadWindows(boostID);


		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			uiPortrait.SetActive(true);
			uiLandscape.SetActive(false);
		}
		else
		{
			uiLandscape.SetActive(true);
			uiPortrait.SetActive(false);

		}
	}


	public void OnClickBack(GameObject btn, bool isPressed)
	{
		// Acts on press-down only; Close(false) runs before the callback.
		if (isPressed)
		{
			Close(false);
			if (this.callBack != null)
			{
				callBack();
			}
		}

	}

	public void OnSettingsClick(GameObject btn, bool isPressed)
    {
		if (isPressed)
		{
			WindowsManager.instance.ShowSettings();
		}
	}

	protected override void Update()
	{
		base.Update();
		// screenOrin starts at the enum default, so the first Update that sees a different
		// orientation triggers a layout pass.
		if (screenOrin != Screen.orientation)
		{
			screenOrin = Screen.orientation;

			if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
			{
				uiPortrait.GetComponent<MarketPanel>().UpdatePositionWindow();
			}
			else
			{
				uiLandscape.GetComponent<MarketPanel>().UpdatePositionWindow();
			}
		}
	}
	
	private void OnMoneyChange()
	{
		CurrencyLibItem currency = CurrencyLibrary.instance.GetItem(2);
		userMoney.text = UserData.instance.money.GetCount(currency).ToString();
	}
}

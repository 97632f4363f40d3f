/*
 * Builds the tales screen: a horizontal scroll of zone cards plus money and lives indicators.
 * Start loads the cards, subscribes to money and life changes and refreshes both at once, starts
 * the life timer and applies the orientation. It then shows an internet alert if the DLC error
 * flag is set, clears the flag and hides the splash. OnDestroy removes the subscriptions and ends
 * the "Navigator" tracking that Start began.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Garmerel;
using Garmerel.Log;
using ZalmeNex;

public class TalesUI : BaseUI
{
	[SerializeField] private UITexture back;
	
	[SerializeField] private UIScrollView scrollView;
	
	[SerializeField] private GameObject BGHorizontal;
	[SerializeField] private GameObject BGVertical;
	[SerializeField] private GameObject settingsBtn;
	[SerializeField] private GameObject backBtn;
	[SerializeField] private GameObject moneyBtn;
	[SerializeField] private GameObject livesBtn;
	[SerializeField] private UILabel moneyCountLabel;
	[SerializeField] private UILabel lifeCountLabel;
	[SerializeField] private UILabel lifeTimeLabel;
	
	private int _countWindowTales;
	
	protected override void Awake()
	{
		base.Awake();
		
		UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
		UIEventListener.Get(backBtn).onClick += OnBackClick;
		UIEventListener.Get(moneyBtn).onClick += OnMoneyClick;
		UIEventListener.Get(livesBtn).onClick += OnLivesClick;
	}

	protected override void Start()
	{
		DebugLogger.StartTracking("Navigator");
		base.Start();
		
		Load();
		
		UserData.instance.money.onMoneyChange += OnMoneyChange;
		OnMoneyChange();
		UserData.instance.life.onLifesChange += OnLifesChange;
		OnLifesChange();
		UpdateLifeTime();

		UpdateOrientation(Screen.orientation);

		// The flag is cleared before HideSplash, so noneAutoHide becomes false and the splash is
		// actually removed.
		if (DLCManager.hasErrorDownloadBundle)
			WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("window-error-internet-alert-title"), LocaleManager.instance.GetItem("window-error-internet-alert"));
		
		DLCManager.hasErrorDownloadBundle = false;
		SceneManager.instance.HideSplash();

		Resize();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		UserData.instance.money.onMoneyChange -= OnMoneyChange;
		UserData.instance.life.onLifesChange -= OnLifesChange;
		
		DebugLogger.FinishTracking("Navigator");
	}

	protected override void UpdateOrientation(ScreenOrientation newOrientation)
	{
		base.UpdateOrientation(newOrientation);
	}
	
	private void Resize()
	{
		FitBack();
	}
	
	/// <summary>
	/// Covers the screen: the scale is reset to one and then multiplied by the larger of the two
	/// axis ratios, so repeated calls do not compound.
	/// </summary>
	private void FitBack()
	{
		float ratioW = Screen.width * ratio / back.width;
		float ratioH = Screen.height * ratio / back.height;
		back.transform.localScale = Vector3.one;
		back.transform.localScale *= Math.Max(ratioW, ratioH);
	}
	
	/// <summary>
	/// Only zones up to the first under-construction zone are considered. Each common zone present
	/// in a bundle gets a TaleWindow prefab instance named after its id under the grid, and only
	/// playable cards are counted.
	/// </summary>
	private void Load()
	{
		UIGrid grid = scrollView.GetComponentInChildren<UIGrid>();
		GameObject prefab = (GameObject)Resources.Load("MapsPreview/TaleWindow");
		
		// open after zone under construction
		LevelLibItem underConstruction = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, Controls.instance.underConstructionTriggerLevel);
		int firstZoneUnderConstruction = ZoneLibrary.instance.GetItemByLevel(underConstruction.id).id;
		List<ZoneLibItem> zones = ZoneLibrary.instance.items.Where(zone => zone.id <= firstZoneUnderConstruction).ToList();
		
		// windows tales
		foreach (ZoneLibItem zone in zones)
		{
			if (zone.type != "common")
				continue;
			
			if (!BundleLibrary.instance.isBundleZone(zone.id))
				continue;
			
			GameObject currentTaleObject = (GameObject)Instantiate(prefab);
			currentTaleObject.name = zone.id.ToString();
			currentTaleObject.transform.parent = grid.transform;
			currentTaleObject.transform.localScale = Vector3.one;
			
			if (currentTaleObject.GetComponent<TaleWindowController>().Init(zone))
			{
				_countWindowTales++;
			}
		}
		
		grid.Reposition();
		// Centering is deferred by one frame, after the grid has been repositioned.
		this.InvokeAfterWaitFrame(CenterOnTale, 1);
	}
	
	/// <summary>
	/// Assumes a spacing of 490 units per card. For example, 3 playable cards shift the view by
	/// -980 and set the clip offset to 980, so the scroll and the clip move together.
	/// </summary>
	private void CenterOnTale()
	{
		scrollView.transform.localPosition = new Vector3(-(_countWindowTales - 1) * 490, 0);
		scrollView.GetComponent<UIPanel>().clipOffset = new Vector2((_countWindowTales - 1) * 490, 0);
		scrollView.UpdatePosition();
	}
	
	private void OnSettingsClick(GameObject btn)
	{
		WindowsManager.instance.ShowSettings();
	}
	
	private void OnBackClick(GameObject btn)
	{
		SceneManager.instance.ShowMap();
	}
	
	private void OnMoneyClick(GameObject btn)
	{
		// The bank opens only after the connection check passes.
		NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank);
	}
	
	private void OnLivesClick(GameObject btn)
	{
		WindowsManager.instance.ShowNoLives();
	}
	
	private void OnLifesChange()
	{
		lifeCountLabel.text = UserData.instance.life.count + "/" + UserData.instance.life.maxCount;
	}
	
	private void OnMoneyChange()
	{
		// Shows the balance of the currency with library id 2.
		CurrencyLibItem currency = CurrencyLibrary.instance.GetItem(2);
		moneyCountLabel.text = UserData.instance.money.GetCount(currency).ToString();
	}
	
	/// <summary>
	/// While lives are not full, the timer slides into view at (100, 0, 0), shows the time to the
	/// next life and reschedules itself every second. Once lives are full it slides to (100, 70,
	/// 0), shows the full message and stops rescheduling.
	/// </summary>
	private void UpdateLifeTime()
	{
		if (!UserData.instance.life.isFull)
		{
			TweenPosition pos = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();
		
			pos.to = new Vector3(100, 0, 0);
			pos.PlayForward();
		
			int seconds = UserData.instance.life.GetTimeToNextAutoIncrement();
			lifeTimeLabel.text = seconds.SecondsToTime(false, true, true);
		
			this.Invoke(1f, UpdateLifeTime);
		}
		else
		{
			TweenPosition pos = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();
		
			pos.to = new Vector3(100, 70, 0);
			pos.PlayForward();
		
			lifeTimeLabel.text = LocaleManager.instance.GetItem("lives-are-full");
		}
	}
}

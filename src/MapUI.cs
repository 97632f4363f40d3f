/*
 * Drives the map screen's HUD. It wires the side and bottom buttons to their windows or scenes,
 * mirrors money, lives, zone stars and message count into labels, and decides which optional
 * buttons and popups appear. Awake sets the static instance, the click handlers and the supersale
 * button; Start reads server time, starts the map music, subscribes to user data change events and
 * runs the one-shot checks for rate-app, the daily bonus dot and the integration reward. OnDestroy
 * removes the data subscriptions that Start added.
 */
using TALTETRA;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalmeNex;
using Garmerel.Native.Crossplatform;

public class MapUI : BaseUI
{
	[SerializeField]
	private GameObject bookBtn;

	[SerializeField]
	private UIGrid bottomButtonsGrid;

	[SerializeField]
	private GameObject bulbulyatorBtn;

	/// <summary>
	/// Server time captured once in Start; day checks compare against it rather than the device
	/// clock.
	/// </summary>
	private DateTime currentTime;

	[SerializeField]
	private GameObject dailyBonusBtn;

	[SerializeField]
	private GameObject dailyBonusBtnNotification;

	[SerializeField]
	private GameObject fortuneBtn;

	[SerializeField]
	private GameObject friendsBtn;

	[SerializeField]
	private GameObject leftAnchorObject;

	[SerializeField]
	private UILabel lifeCountLabel;

	[SerializeField]
	private UILabel lifeTimeLabel;

	[SerializeField]
	private GameObject livesBtn;

	[SerializeField]
	private GameObject mailBtn;

	[SerializeField]
	private GameObject mailBtnCounter;

	[SerializeField]
	private GameObject mailIcon;

	[SerializeField]
	private GameObject mailSocialIcon;

	[SerializeField]
	private GameObject marketBtn;

	[SerializeField]
	private GameObject moneyBtn;

	[SerializeField]
	private UILabel moneyCountLabel;

	[SerializeField]
	private GameObject nextZoneBtn;

	[SerializeField]
	private GameObject settingsBtn;

	[SerializeField]
	private UILabel starsCountLabel;

	[SerializeField]
	private UILabel viralityCountLabel;

	[SerializeField]
	private UIGrid _rightButtonsGrid;

	[SerializeField]
	private IntegrationButtonsGridController _integrationButtonGridController;

	[SerializeField]
	private GameObject _supersaleButton;

	[SerializeField]
	private GameObject _integrationRewardPrefab;

	/// <summary>
	/// Computed by CheckNeedShowRateApp and read once by TryShowRateApp during Start.
	/// </summary>
	public static bool NeedShowRateApp { get; set; }
	/// <summary>
	/// One-shot flag: TryShowIntegrationReward clears it on every map start, whether or not the
	/// window opened.
	/// </summary>
	public static bool NeedShowIntegrationReward { get; set; }
	public static IntegrationLibItem CurrentIntegrationItem { get; private set; }

	/// <summary>
	/// Points at the most recent MapUI to run Awake; nothing here clears it when that UI is
	/// destroyed.
	/// </summary>
	public static MapUI instance { get; private set; }

	protected override void Awake()
	{
		instance = this;

		base.Awake();

		CheckBulbylator();

		UIEventListener.Get(marketBtn).onClick += OnMarketClick;
		UIEventListener.Get(moneyBtn).onClick += OnMoneyClick;
		UIEventListener.Get(livesBtn).onClick += OnLivesClick;
		UIEventListener.Get(dailyBonusBtn).onClick += OnDailyBonusClick;
		UIEventListener.Get(friendsBtn).onClick += OnFriendsClick;
		UIEventListener.Get(bookBtn).onClick += OnBookClick;
		UIEventListener.Get(fortuneBtn).onClick += OnFortuneClick;
		UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;

		// Unsynchronized players get the social icon and a mail button that opens sign-in;
		// synchronized players get the mail icon, counter and message screen. The handler is
		// chosen once here, so after a sign-in OnSignInSuccess reloads the map.
		if(!SettingsManager.IsSynchronized)
		{
			mailSocialIcon.SetActive(true);
			UIEventListener.Get(mailBtn).onClick += OnAuthClick;
		}
		else
		{
			mailIcon.SetActive(true);
            mailBtnCounter.SetActive(true);
            UIEventListener.Get(mailBtn).onClick += OnMailClick;
		}

		// The answer may arrive after this UI is destroyed; Unity's overloaded == makes a
		// destroyed component compare equal to null, so the callback returns before touching its
		// fields.
		SupersaleManager.Instance.CheckSupersaleAvailability((isAvailable) => {
			if (this == null)
				return;

			_supersaleButton.SetActive(isAvailable);
			_rightButtonsGrid.repositionNow = true;
		});

		// Lays the right grid out again one second later, so buttons whose visibility changes
		// after Start are packed too.
		this.Invoke(1f, () =>
		{
			_rightButtonsGrid.repositionNow = true;
		});
	}

	protected override void Start()
	{
		base.Start();

		currentTime = UserData.instance.serverTimestamp.TimestampToDateTime();

		// Level music is removed, and the map theme starts only if no "map" track is registered,
		// so an already playing map theme is not restarted.
		AudioManager.instance.RemoveMusic("level");
		if (!AudioManager.instance.HasMusic("map"))
		{
			var musicObject = AudioManager.instance.PlayLooped("game_theme_1_1", true, AudioManager.instance.gameObject);
			AudioManager.instance.AddMusic("map", musicObject);
		}

		// The star label is earned stars over three per level in the zone, e.g. a zone of 20
		// levels shows "x/60".
		ZoneLibItem zone = ZoneLibrary.instance.items.Find((i) => { return i.id == MapScene.currentZoneID; });
		starsCountLabel.text = UserData.instance.levelStatistics.GetZoneStarCount(zone) + "/" +
			zone.levels.Count * 3;

		UserData.instance.money.onMoneyChange += OnMoneyChange;
		OnMoneyChange();

		UserData.instance.life.onLifesChange += OnLifesChange;
		OnLifesChange();

		// The daily bonus button stays hidden until the current level reaches 3.
		if(UserData.instance.levelStatistics.currentLevel < 3)
		{
			dailyBonusBtn.SetActive(false);
		}

		viralityCountLabel.text = "0";
		UserData.instance.onMessageCountChange += OnMessageCountChange;
		// The bottom grid is repositioned when the presents count request reports back.
		MessageUI.GetPresentsCount(SetBottomButtonsPositions);

		ShowZoneAchievment();

		TryShowRateApp();
		TryShowDailyBonusButtonNotificationIcon();

		TryShowIntegrationReward();

		_rightButtonsGrid.repositionNow = true;

		IntegrationController.Instance.ShowIntegrations();
	}

	private void TryShowDailyBonusButtonNotificationIcon()
	{
		// Offline or unsynchronized players always see the notification dot; otherwise the
		// server's answer decides.
		if (DeviceInfo.IsNetworkAvailable() && SettingsManager.IsSynchronized) {
			RequestDailyBonus.GetDailyBonusInfo (UserData.instance.socialID, DbBtnNotificationCallback);
		} else {
			dailyBonusBtnNotification.SetActive (true);
		}
	}

	/// <summary>
	/// A failed request shows the dot; on success the loaded info hides it only when the bonus is
	/// reported as taken.
	/// </summary>
	private void DbBtnNotificationCallback(Request.ResponseStatus status, string response)
	{
		bool needEnableFlag;
		if (status == Request.ResponseStatus.Success) {
			DailyBonus.Instance.LoadDbInfo(response);
			needEnableFlag = !DailyBonus.Instance.IsDailyBonusTaken();
		} else {
			needEnableFlag = true;
		}

		dailyBonusBtnNotification.SetActive (needEnableFlag);
	}

	private void TryShowRateApp()
	{
		if(NeedShowRateApp) {
			WindowsManager.instance.ShowRateApp();
		}
	}

	/// <summary>
	/// All five conditions must hold: network available, trigger enabled, user flag set, more time
	/// passed since the last showing than the configured gap, and the level at least the trigger
	/// level. For example, with a trigger level of 10, finishing level 9 leaves the flag false.
	/// </summary>
	public static void CheckNeedShowRateApp(int currentLevel)
    {
		NeedShowRateApp = DeviceInfo.IsNetworkAvailable()
					&& Controls.instance.rateTriggerEnabled
					&& UserData.instance.needShowRateApp
					&& DorbeVan.GetTimestamp() - UserData.instance.lastShowRateApp > Controls.instance.
							timeForRateAppWindowAfterLastShowing
					&& currentLevel >= Controls.instance.rateTriggerLevel;
	}

    /// <summary>
    /// Reports 100 percent progress to Google Play Games for each zone whose highest level has
    /// saved statistics. Zones without a max level or without statistics are skipped, and a
    /// reporting exception is only logged, so the loop carries on with the next zone.
    /// </summary>
    public void ShowZoneAchievment()
	{
		foreach(ZoneLibItem zone in ZoneLibrary.instance.items)
		{
			LevelLibItem maxLevelInZone = ZoneLibrary.instance.FindMaxLevelOfZone(zone.id);

			if (maxLevelInZone == null) continue;

			CompletedLevelStatisticsStruct statistic = UserData.instance.levelStatistics.GetStatistics(maxLevelInZone.id);

			if (statistic == null) continue;


			string googleAchievement = zone.googleAchievement;
			try
            {
				GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(googleAchievement, 100.0f,
						(bool success) => { });
			}
			catch (Exception ex)
			{
				Debug.Log("EXEPTION ACHIEVEMENT = " + ex);
			}
			
		}
	}

	private void TryShowDailyBonus()
	{
		TimeSpan span = currentTime - UserData.instance.dailyBonusLastTaken;
		bool available = span.TotalDays >= 1;

		if (!Main.dailyBonusShown && (currentTime - UserData.instance.dailyBonusLastTaken).TotalDays > 1f)
        {
			Main.dailyBonusShown = true;
			WindowsManager.instance.ShowDailyBonus();
        }
		else
        {
			UserData.instance.dailyBonusLastSeen = currentTime;
        }
	}

	/// <summary>
	/// Hides the mail button when the virality count is zero and re-lays the bottom grid around it.
	/// The message screen opens automatically only while Main.messageShowCount is still 0; the
	/// counter is bumped first, so later changes don't reopen it.
	/// </summary>
	private void OnMessageCountChange()
	{
		mailBtn.SetActive(UserData.instance.ViralityCount != 0);
		SetBottomButtonsPositions();
		viralityCountLabel.text = UserData.instance.ViralityCount.ToString();

		if (DeviceInfo.IsNetworkAvailable()
			&& SettingsManager.IsSynchronized
			&& UserData.instance.ViralityCount > 0
			&& Main.messageShowCount == 0) {
				Main.messageShowCount++;
				SceneManager.instance.ShowMessage();
			}
	}

	private void SetBottomButtonsPositions()
	{
		bottomButtonsGrid.Reposition();
	}

	private void CheckAvailableSecondaryPanel()
	{
		if ((currentTime - UserData.instance.secondaryPanel_lastRequest).TotalDays > 1)
		{
			UserData.instance.secondaryPanel_requestCount = 0;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		UserData.instance.money.onMoneyChange -= OnMoneyChange;
		UserData.instance.life.onLifesChange -= OnLifesChange;
		UserData.instance.onMessageCountChange -= OnMessageCountChange;
	}

	protected override void UpdateOrientation(ScreenOrientation newOrientation)
	{
		base.UpdateOrientation(newOrientation);
	}

	/// <summary>
	/// While lives aren't full, it redraws the countdown and schedules itself again one second
	/// later; once lives are full the chain stops and the localized full text is shown. On the map
	/// scene each pass also tweens the label's parent to one of two positions.
	/// </summary>
	private void UpdateLifeTime()
	{
		if (!UserData.instance.life.isFull)
		{
			if (SceneManager.instance.IsMapScene())
			{
				TweenPosition tween = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();
				tween.to = new Vector3(100, 000, 0);
				tween.PlayForward();
			}
			int timeToNextLife = UserData.instance.life.GetTimeToNextAutoIncrement();
			lifeTimeLabel.text = timeToNextLife.SecondsToTime(false, true, true);
			this.Invoke(1f, UpdateLifeTime);
		}
		else
		{
			if (SceneManager.instance.IsMapScene())
			{
				TweenPosition tween = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();
				tween.to = new Vector3(100, 070, 0);
				tween.PlayForward();
			}
			lifeTimeLabel.text = LocaleManager.instance.GetItem("lives-are-full");
		}
	}
	
	/// <summary>
	/// Waits three frames before requesting the presents count; it must be run through
	/// StartCoroutine.
	/// </summary>
	public IEnumerator UpdateVirality()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		MessageUI.GetPresentsCount();
	}

	/// <summary>
	/// Changes only the local count and label, and never goes below zero; at zero it logs a warning
	/// instead.
	/// </summary>
	public void DecreaseVirality()
	{
		if (UserData.instance.ViralityCount > 0)
		{
			UserData.instance.ViralityCount--;
			viralityCountLabel.text = UserData.instance.ViralityCount.ToString();
		}
		else
		{
			Debug.LogWarning("Virality count less 0");
		}
	}

	/// <summary>
	/// The button appears only when the user flag is on and the network is up. onPress is assigned
	/// rather than added, so repeated calls don't stack handlers.
	/// </summary>
	public void CheckBulbylator()
	{
		if (UserData.instance.bulbulyatorActive)
		{
			if(Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
			{
				bulbulyatorBtn.SetActive(true);
				UIEventListener.Get(bulbulyatorBtn).onPress = OnBulbulyatorClick;
			}
			else
			{
				bulbulyatorBtn.SetActive(false);
			}
		}
		else
		{
			bulbulyatorBtn.SetActive(false);
		}
	}

	private void OnLifesChange()
	{
		// Shows lives as "count/max", e.g. "3/5", then restarts the countdown display.
		lifeCountLabel.text = UserData.instance.life.count + "/" + UserData.instance.life.maxCount;
		UpdateLifeTime();
	}

	private void OnMoneyChange()
	{
		CurrencyLibItem currency = CurrencyLibrary.instance.GetItem(2);
		moneyCountLabel.text = UserData.instance.money.GetCount(currency).ToString();
	}

	/// <summary>
	/// Acts on press-down only; the release event, with isPressed false, is ignored.
	/// </summary>
	private void OnBulbulyatorClick(GameObject btn, bool isPressed)
	{
		if (isPressed)
			SceneManager.instance.ShowBonus();
	}

	private void OnSettingsClick(GameObject btn)
	{
		WindowsManager.instance.ShowSettings();
	}

	private void OnMarketClick(GameObject btn)
	{
		WindowsManager.instance.ShowMarket(0);
	}

	private void OnMoneyClick(GameObject btn)
	{
		// The bank opens only after NetworkChecker confirms a connection.
		NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank);
	}

	private void OnLivesClick(GameObject btn)
	{
		WindowsManager.instance.ShowNoLives();
	}

	private void OnMailClick(GameObject btn)
	{
		if (!SettingsManager.IsSynchronized)
		{ 
			WindowsManager.instance.ShowAuth(OnSignInSuccess);
		}
		else
		{
			NetworkChecker.CheckConnection(SceneManager.instance.ShowMessage);
		}
	}

	private void OnAuthClick(GameObject btn)
	{
		WindowsManager.instance.ShowAuth(OnSignInSuccess);
	}

	/// <summary>
	/// Any successful sign-in reloads the map; both arguments are ignored.
	/// </summary>
	private void OnSignInSuccess(bool profileChange, string platform)
	{
		SceneManager.instance.ShowMap();
	}
	private void OnDailyBonusClick(GameObject btn)
	{
		if (!SettingsManager.IsSynchronized)
		{
			WindowsManager.instance.ShowAuth();
		}
		else
		{
			// The loading indicator is shown before the daily bonus window, and both run only once
			// a connection is confirmed.
			Action action = () =>
			{
				WindowsManager.instance.ShowLoading();
				WindowsManager.instance.ShowDailyBonus();
			};

			NetworkChecker.CheckConnection(action);
		}
	}

	/// <summary>
	/// Unsynchronized players get the alternate auth window; synchronized players who are offline
	/// get a localized internet alert instead of the friends scene.
	/// </summary>
	private void OnFriendsClick(GameObject btn)
	{
		if (SettingsManager.IsSynchronized)
		{
			if(Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
			{
				SceneManager.instance.ShowFriends();
			}
			else
			{
				WindowsManager.instance.ShowAlert(
					LocaleManager.instance.GetItem("window-error-internet-alert-title"), 
					LocaleManager.instance.GetItem("window-error-internet-alert")
				);
			}
		}
		else
		{
			WindowsManager.instance.ShowAuth2();
		}
	}

	/// <summary>
	/// Runs only when the user's bonus flag is off and the network is up. It asks for one app
	/// friend and, if any come back, reuses the bonus button with a press handler that opens the
	/// return-friend window.
	/// </summary>
	private void ShowReturnFriendWindow()
	{
		if(!UserData.instance.bulbulyatorActive && Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
		{
			RequestVirality.GetFilter(TALTETRA.FilterType.APP_FRIEND, 1,
				(Request.ResponseStatus status, string friendsId) => 
				{
					JArray array = (JArray)JToken.Parse(friendsId)["response"]["data"];
					if(status == Request.ResponseStatus.Success && array.Count > 0)
					{
						bulbulyatorBtn.SetActive(true);
						UIEventListener.Get(bulbulyatorBtn).onPress = OnSecondBulbulyatorClick;
					}
				}
			);
		}
	}

	private void OnSecondBulbulyatorClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			WindowsManager.instance.ShowReturnFriend();
		}
	}

	private void OnBookClick(GameObject btn)
	{
		SceneManager.instance.ShowTales();
	}

	private void OnFortuneClick(GameObject btn)
	{
		WindowsManager.instance.ShowAlert("title", "fortune");
	}

	private void TryShowIntegrationReward()
	{
		if (NeedShowIntegrationReward)
		{
			WindowsManager.instance.ShowIntegrationRewardWindow();
		}

		NeedShowIntegrationReward = false;
	}

	/// <summary>
	/// Passes the integration ids to the grid controller, which builds the buttons.
	/// </summary>
	public void ShowIntegrationButtons(List<string> integrationIds)
	{
		_integrationButtonGridController.Initialize(integrationIds);
	}
}

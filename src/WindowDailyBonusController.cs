/*
 * Drives the daily-quest window. On start it wires buttons and money/life listeners, starts a
 * countdown to local midnight, opens itself and sends two server requests. DbInfoCallback loads
 * its reply into DailyBonus.Instance, sets the bonus panel, then reuses task rows already under
 * the grid or instantiates taskAmount rows from the prefab, and hands each row its DailyTaskInfo
 * through WindowDailyTaskController.Load. PlayerRatingCallback fills the day and week rating
 * panels. Each widget comes as a P and an L copy that are always set together, and Update swaps
 * uiLandscape and uiPortrait when the orientation changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class WindowDailyBonusController : WindowController
{
	/// <summary>
	/// Number of rows CreateTaskWindows instantiates when the grid has no task rows; SetTasksInfo
	/// then fills at most this many, or fewer when fewer tasks arrive.
	/// </summary>
	public int taskAmount = 3;

	public GameObject cancelBtn;

	public GameObject settingsBtn;

	public GameObject moneyBtn;

	public GameObject livesBtn;

	public UILabel moneyCountLabel;

	public UILabel lifeCountLabel;

	public UIButton dailyBonusBtnP;

	public UIButton dailyBonusBtnL;

	public UILabel timerLabelP;

	public UILabel timerLabelL;

	public UIScrollView scrollView;

	public UIGrid grid;

	public GameObject taskWindowPrefab;

	/// <summary>
	/// Rows that receive task data, taken either from existing grid children or from freshly
	/// instantiated prefabs.
	/// </summary>
	public WindowDailyTaskController[] taskWindows;

	public GameObject dayRatingGO;

	public GameObject weekRatingGO;

	public RatingPlace userDayRatingPlace;

	public RatingPlace userWeekRatingPlace;

	public UISprite dailyBonusBoostSpriteP;

	public UISprite dailyBonusBoostSpriteL;

	public GameObject dailyBonusRewardP;

	public GameObject dailyBonusRewardL;

	public GameObject dailyBonusRewardTakenP;

	public GameObject dailyBonusRewardTakenL;

	public GameObject dailyBonusRewardButtonP;

	public GameObject dailyBonusRewardButtonL;

	/// <summary>
	/// Looked up in Start as child 0 of the matching boost sprite, so each boost sprite needs a
	/// UILabel as its first child.
	/// </summary>
	private UILabel dailyBonusBoostAmountLabelP;

	private UILabel dailyBonusBoostAmountLabelL;

	/// <summary>
	/// Rebuilt from the children of dayRatingGO and weekRatingGO each time a rating reply arrives.
	/// </summary>
	private RatingPlace[] dayRatingPlayers;

	private RatingPlace[] weekRatingPlayers;

	/// <summary>
	/// Static flag readable from elsewhere; set to true in Start and cleared only by CloseWindow.
	/// </summary>
	public static bool isOpen;

	protected override void Start()
	{
		DebugLogger.StartTracking("Daily Quest");
		WindowDailyBonusController.isOpen = true;

		// Take buttons stay hidden until DbInfoCallback knows whether today's bonus can be
		// claimed.
		this.SetActiveTakeButton(false);
		this.isCenter = true;
		this.showHider = true;
		base.Start();
		// Resetting the cached orientation makes the next Update see a change and lay out the
		// grid, unless the screen itself reports Unknown.
		this.orientationCurrent = ScreenOrientation.Unknown;
		// Bonus buttons stay disabled until the server reply says the bonus is available.
		this.dailyBonusBtnP.isEnabled = (this.dailyBonusBtnL.isEnabled = false);
		this.dailyBonusBoostAmountLabelP = this.dailyBonusBoostSpriteP.transform.GetChild(0).GetComponent<UILabel>();
		this.dailyBonusBoostAmountLabelL = this.dailyBonusBoostSpriteL.transform.GetChild(0).GetComponent<UILabel>();
		// The countdown runs as a coroutine on this component for as long as the window exists.
		base.StartCoroutine(this.CountdownTimer());
		UIEventListener.Get(this.cancelBtn).onClick += new UIEventListener.VoidDelegate(this.CloseWindow);
		UIEventListener.Get(this.dailyBonusBtnP.gameObject).onClick += new UIEventListener.VoidDelegate(this.DailyBonusBtnClick);
		UIEventListener.Get(this.dailyBonusBtnL.gameObject).onClick += new UIEventListener.VoidDelegate(this.DailyBonusBtnClick);
		UIEventListener.Get(this.settingsBtn).onPress += new UIEventListener.BoolDelegate(this.OnSettingsClick);
		UIEventListener.Get(this.moneyBtn).onClick += new UIEventListener.VoidDelegate(this.OnMoneyClick);
		UIEventListener.Get(this.livesBtn).onClick += new UIEventListener.VoidDelegate(this.OnLivesClick);
		UserData.instance.money.onMoneyChange += new PlayerMoneyData.MoneyChangeDelegate(this.OnMoneyChange);
		// Called once by hand after subscribing so the label shows the current value before any
		// change event fires.
		this.OnMoneyChange();
		UserData.instance.life.onLifesChange += new PlayerLifeData.LifesChangeDelegate(this.OnLifesChange);
		this.OnLifesChange();
		this.Open(true);
		// The two replies are handled separately: this one fills the bonus and tasks, the next one
		// the rating panels.
		TALTETRA.RequestDailyBonus.GetDailyBonusInfo(UserData.instance.socialID, new Action<TALTETRA.Request.ResponseStatus, string>(this.DbInfoCallback));
		TALTETRA.RequestDailyBonus.GetRatingInfo(UserData.instance.socialID, new Action<TALTETRA.Request.ResponseStatus, string>(this.PlayerRatingCallback));
	}

	/// <summary>
	/// Lays out only when Screen.orientation differs from the cached value, so the grid is
	/// repositioned once per orientation change rather than every frame.
	/// </summary>
	protected override void Update()
	{
		if (this.orientationCurrent == Screen.orientation)
		{
			return;
		}
		this.orientationCurrent = Screen.orientation;
		// The orientation is cached before this check, so while zt is false the layout is skipped
		// until the next orientation change.
		if (!this.zt)
		{
			return;
		}
		if (this.uiLandscape == null && this.uiPortrait == null)
		{
			Debug.Log("uiLandscape или uiPortrait равны null");
			return;
		}
		// Unknown and AutoRotation take the landscape layout, with the grid lowered 120 units and
		// 670-wide cells; portrait keeps the grid at the origin with 550-wide cells.
		switch (Screen.orientation)
		{
		case ScreenOrientation.Unknown:
		case ScreenOrientation.LandscapeLeft:
		case ScreenOrientation.LandscapeRight:
		case ScreenOrientation.AutoRotation:
			this.uiLandscape.SetActive(true);
			this.uiPortrait.SetActive(false);
			this.grid.transform.localPosition = new Vector3(0f, -120f, 0f);
			this.grid.cellWidth = 670f;
			break;
		case ScreenOrientation.Portrait:
		case ScreenOrientation.PortraitUpsideDown:
			this.uiLandscape.SetActive(false);
			this.uiPortrait.SetActive(true);
			this.grid.transform.localPosition = new Vector3(0f, 0f, 0f);
			this.grid.cellWidth = 550f;
			break;
		}
		// Reposition applies the new cellWidth to the rows already in the grid.
		this.grid.Reposition();
	}

	/// <summary>
	/// Shows the taken marker and hides the reward and take button in both layouts; used when the
	/// server says the bonus was taken and after a successful claim.
	/// </summary>
	private void SetupBonusTakenState()
	{
		Debug.Log("SetupBonusTakenState");
		this.dailyBonusRewardP.SetActive(false);
		this.dailyBonusRewardL.SetActive(false);
		this.dailyBonusRewardTakenP.SetActive(true);
		this.dailyBonusRewardTakenL.SetActive(true);
		this.dailyBonusRewardButtonP.SetActive(false);
		this.dailyBonusRewardButtonL.SetActive(false);
	}

	private void SetActiveTakeButton(bool active)
	{
		this.dailyBonusRewardButtonL.SetActive(active);
		this.dailyBonusRewardButtonP.SetActive(active);
	}

	/// <summary>
	/// Handles the bonus info reply. An empty data array or a failed request is treated as a
	/// connection error and closes the window; otherwise the reply drives the button state, the
	/// boost reward sprite and amount, and the task rows.
	/// </summary>
	private void DbInfoCallback(TALTETRA.Request.ResponseStatus status, string response)
	{
		if (status == TALTETRA.Request.ResponseStatus.success)
		{
			string text = JToken.Parse(response)["response"]["data"].ToString();
			// Only data that serializes to exactly an empty JSON array takes this branch; any
			// other data goes on to LoadDbInfo.
			if (text == "[]")
			{
				this.CloseWindowWithConnectionError();
				// Loading is hidden here as well because this branch returns before the shared
				// HideLoading at the end.
				WindowsManager.instance.HideLoading(true);
				return;
			}
			DailyBonus.Instance.LoadDbInfo(response);
			this.dailyBonusBtnP.isEnabled = (this.dailyBonusBtnL.isEnabled = DailyBonus.Instance.CheckDailyBonusAvailability());
			this.SetActiveTakeButton(DailyBonus.Instance.CheckDailyBonusAvailability());
			// Applied after the availability calls so the taken state overrides the take button
			// they may have shown.
			if (DailyBonus.Instance.IsDailyBonusTaken())
			{
				this.SetupBonusTakenState();
			}
			this.dailyBonusBoostSpriteL.gameObject.SetActive(true);
			this.dailyBonusBoostSpriteP.gameObject.SetActive(true);
			this.dailyBonusBoostSpriteP.spriteName = (this.dailyBonusBoostSpriteL.spriteName = DailyBonus.Instance.GetRewardBoostName());
			this.dailyBonusBoostAmountLabelP.text = (this.dailyBonusBoostAmountLabelL.text = DailyBonus.Instance.GetRewardBoostAmount().ToString());
			// Rows already under the grid are reused, so a later reply does not add a second set.
			if (!this.TryToFindTaskWindows())
			{
				this.CreateTaskWindows();
			}
			this.SetTasksInfo(DailyBonus.Instance.GetTasksForToday());
			// Lays out any rows that were just instantiated.
			this.grid.Reposition();
		}
		else
		{
			this.CloseWindowWithConnectionError();
		}
		// Reached on both the success and failure paths, so the loading indicator is hidden
		// however the reply ends.
		WindowsManager.instance.HideLoading(true);
	}

	/// <summary>
	/// Handles the rating reply: loads the day and week lists into DailyBonus.Instance and fills
	/// both panels; an empty data array or a failed status leaves the panels as they were.
	/// </summary>
	private void PlayerRatingCallback(TALTETRA.Request.ResponseStatus status, string response)
	{
		string text = JToken.Parse(response)["response"]["data"].ToString();
		if (text == "[]")
		{
			return;
		}
		if (status == TALTETRA.Request.ResponseStatus.success)
		{
			DailyBonus.Instance.LoadRatingInfo(response);
			this.SetupDayPlayerRating();
			this.SetupWeekPlayerRating();
		}
	}

	/// <summary>
	/// Collects a RatingPlace from every child of dayRatingGO, then fills and activates the smaller
	/// of that count and the number of entries. Example: 10 children and 4 entries fill places 0 to
	/// 3 and leave the other six untouched. The user's own place gets the user's avatar and day
	/// points.
	/// </summary>
	private void SetupDayPlayerRating()
	{
		int count = this.dayRatingGO.transform.childCount;
		this.dayRatingPlayers = new RatingPlace[count];
		for (int i = 0; i < count; i++)
		{
			this.dayRatingPlayers[i] = this.dayRatingGO.transform.GetChild(i).GetComponent<RatingPlace>();
		}
		if (DailyBonus.Instance.dayRatingList.Count < count)
		{
			count = DailyBonus.Instance.dayRatingList.Count;
		}
		for (int j = 0; j < count; j++)
		{
			this.dayRatingPlayers[j].SetupPlayerInfo(DailyBonus.Instance.dayRatingList[j].avaUrl, DailyBonus.Instance.dayRatingList[j].scores);
			this.dayRatingPlayers[j].gameObject.SetActive(true);
		}
		this.userDayRatingPlace.SetupPlayerInfo(UserData.instance.avatar, DailyBonus.Instance.userRatingDayPoints);
		this.userDayRatingPlace.ReloadInfoView();
	}

	/// <summary>
	/// Same steps as SetupDayPlayerRating, using weekRatingGO, the week list and the week points.
	/// </summary>
	private void SetupWeekPlayerRating()
	{
		int count = this.weekRatingGO.transform.childCount;
		this.weekRatingPlayers = new RatingPlace[count];
		for (int i = 0; i < count; i++)
		{
			this.weekRatingPlayers[i] = this.weekRatingGO.transform.GetChild(i).GetComponent<RatingPlace>();
		}
		if (DailyBonus.Instance.weekRatingList.Count < count)
		{
			count = DailyBonus.Instance.weekRatingList.Count;
		}
		for (int j = 0; j < count; j++)
		{
			this.weekRatingPlayers[j].SetupPlayerInfo(DailyBonus.Instance.weekRatingList[j].avaUrl, DailyBonus.Instance.weekRatingList[j].scores);
			this.weekRatingPlayers[j].gameObject.SetActive(true);
		}
		this.userWeekRatingPlace.SetupPlayerInfo(UserData.instance.avatar, DailyBonus.Instance.userRatingWeekPoints);
		this.userWeekRatingPlace.ReloadInfoView();
	}

	/// <summary>
	/// Gathers WindowDailyTaskController components from the grid's direct children, skipping
	/// children without one; returns false when none exist so the caller instantiates rows.
	/// </summary>
	private bool TryToFindTaskWindows()
	{
		List<WindowDailyTaskController> list = new List<WindowDailyTaskController>();
		for (int i = 0; i < this.grid.transform.childCount; i++)
		{
			WindowDailyTaskController component = this.grid.transform.GetChild(i).GetComponent<WindowDailyTaskController>();
			if (component != null)
			{
				list.Add(component);
			}
		}
		if (list.Count > 0)
		{
			this.taskWindows = list.ToArray();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Instantiates rows only when taskWindows is still null or empty, so rows assigned in the
	/// inspector are kept.
	/// </summary>
	private void CreateTaskWindows()
	{
		if (this.taskWindows == null || this.taskWindows.Length == 0)
		{
			this.taskWindows = new WindowDailyTaskController[this.taskAmount];
			for (int i = 0; i < this.taskAmount; i++)
			{
				GameObject gameObject = this.CreateTaskWindow();
				this.taskWindows[i] = gameObject.GetComponent<WindowDailyTaskController>();
			}
		}
	}

	/// <summary>
	/// Fills rows pairwise up to the shorter of rows and tasks. Example: 3 rows and 5 tasks fill
	/// rows 0 to 2; 3 rows and 2 tasks leave row 2 untouched. Zero tasks or zero rows is treated as
	/// a connection error.
	/// </summary>
	private void SetTasksInfo(List<DailyTaskInfo> taskInfoList)
	{
		int i = (this.taskWindows.Length >= taskInfoList.Count) ? taskInfoList.Count : this.taskWindows.Length;
		for (int j = 0; j < i; j++)
		{
			this.SetTaskInfo(j, this.taskWindows[j], taskInfoList[j]);
		}
		if (i == 0)
		{
			this.CloseWindowWithConnectionError();
		}
	}

	/// <summary>
	/// Instantiates one row under the grid. SetParent keeps world scale by default, so local scale
	/// is reset to 1. The UIDragScrollView on children 0 and 1 is pointed at scrollView so dragging
	/// a row scrolls the list; the prefab needs that component on both.
	/// </summary>
	private GameObject CreateTaskWindow()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.taskWindowPrefab);
		gameObject.transform.SetParent(this.grid.transform);
		gameObject.transform.localScale = Vector3.one;
		UIDragScrollView component = gameObject.transform.GetChild(0).GetComponent<UIDragScrollView>();
		component.scrollView = this.scrollView;
		component = gameObject.transform.GetChild(1).GetComponent<UIDragScrollView>();
		component.scrollView = this.scrollView;
		return gameObject;
	}

	/// <summary>
	/// Skips the row quietly when LevelLibrary is not ready or the row is missing; otherwise the
	/// row loads itself with its zero-based order number.
	/// </summary>
	private void SetTaskInfo(int orderNum, WindowDailyTaskController taskWindowController, DailyTaskInfo taskInfo)
	{
		DebugLogger.StepTracking("Daily Quest", string.Format("SetTaskInfo order {0}", orderNum));
		if (LevelLibrary.instance == null)
		{
			return;
		}
		if (taskWindowController == null)
		{
			return;
		}
		taskWindowController.Load(orderNum, this, taskInfo);
	}

	/// <summary>
	/// The argument is ignored, so this also serves as the cancel button's click handler.
	/// </summary>
	public void CloseWindow(GameObject gOb)
	{
		this.Close(false);
		WindowDailyBonusController.isOpen = false;
	}

	/// <summary>
	/// Shows the localized no-internet alert, then closes the window.
	/// </summary>
	public void CloseWindowWithConnectionError()
	{
		WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("window-error-internet-alert-title"), LocaleManager.instance.GetItem("window-error-internet-alert"), false, null);
		this.CloseWindow(null);
	}

	/// <summary>
	/// The claim runs only after NetworkChecker confirms a connection. Availability is checked
	/// again at that point, and the taken state is shown only when GiveDailyBonus returns true.
	/// </summary>
	public void DailyBonusBtnClick(GameObject gOb)
	{
		DebugLogger.StepTracking("Daily Quest", "DailyBonusBtnClick");
		Action onConnected = delegate()
		{
			if (!DailyBonus.Instance.CheckDailyBonusAvailability())
			{
				return;
			}
			if (!DailyBonus.Instance.GiveDailyBonus())
			{
				return;
			}
			this.SetupBonusTakenState();
		};
		NetworkChecker.CheckConnection(onConnected, null);
	}

	/// <summary>
	/// Counts down to local midnight: starting at 21:30:15, it begins near 02:29:45. The span drops
	/// by one second per one-second wait rather than being re-read from the clock. The last value
	/// shown is 00:00:01, since the loop exits once the span reaches zero.
	/// </summary>
	private IEnumerator CountdownTimer()
	{
		TimeSpan dayTimeSpan = new TimeSpan(24, 0, 0);
		TimeSpan timeToReloadTasks = dayTimeSpan.Subtract(DateTime.Now.TimeOfDay);
		TimeSpan oneSecond = new TimeSpan(0, 0, 1);
		while (timeToReloadTasks.TotalSeconds > 0.0)
		{
			this.timerLabelP.text = (this.timerLabelL.text = this.FormatTime(timeToReloadTasks));
			timeToReloadTasks = timeToReloadTasks.Subtract(oneSecond);
			yield return new WaitForSeconds(1f);
		}
		yield break;
	}

	/// <summary>
	/// Two-digit fields, e.g. 2 h 5 m 9 s gives 02:05:09; hours come from TotalHours cast to int.
	/// </summary>
	private string FormatTime(TimeSpan ts)
	{
		string text = string.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
		return text;
	}

	/// <summary>
	/// Acts only when the toggle turns on: shows the day list and the user's day place, and hides
	/// the week ones.
	/// </summary>
	public void DayRatingToggle(bool bState)
	{
		if (bState)
		{
			this.weekRatingGO.SetActive(false);
			this.dayRatingGO.SetActive(true);
			this.userWeekRatingPlace.gameObject.SetActive(false);
			this.userDayRatingPlace.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Mirror of DayRatingToggle for the week panel.
	/// </summary>
	public void WeekRatingToggle(bool bState)
	{
		if (bState)
		{
			this.dayRatingGO.SetActive(false);
			this.weekRatingGO.SetActive(true);
			this.userDayRatingPlace.gameObject.SetActive(false);
			this.userWeekRatingPlace.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Opens settings on press down only, not on release.
	/// </summary>
	public void OnSettingsClick(GameObject btn, bool isPressed)
	{
		if (isPressed)
		{
			WindowsManager.instance.ShowSettings();
		}
	}

	/// <summary>
	/// The bank opens only after a connection check succeeds.
	/// </summary>
	private void OnMoneyClick(GameObject btn)
	{
		NetworkChecker.CheckConnection(new Action(WindowsManager.instance.ShowBank), null);
	}

	private void OnLivesClick(GameObject btn)
	{
		WindowsManager.instance.ShowNoLives();
	}

	/// <summary>
	/// Shows lives as count/max, e.g. 3/5.
	/// </summary>
	private void OnLifesChange()
	{
		this.lifeCountLabel.text = UserData.instance.life.count + "/" + UserData.instance.life.maxCount;
	}

	/// <summary>
	/// Shows only the soft-currency balance.
	/// </summary>
	private void OnMoneyChange()
	{
		CurrencyLibItem item = CurrencyLibrary.instance.GetItem(CurrencyType.Soft);
		this.moneyCountLabel.text = UserData.instance.money.GetCount(item).ToString();
	}

	/// <summary>
	/// Removes the handlers added in Start so UserData no longer calls into the destroyed window.
	/// </summary>
	protected void OnDestroy()
	{
		UserData.instance.money.onMoneyChange -= new PlayerMoneyData.MoneyChangeDelegate(this.OnMoneyChange);
		UserData.instance.life.onLifesChange -= new PlayerLifeData.LifesChangeDelegate(this.OnLifesChange);
		DebugLogger.FinishTracking("Daily Quest");
	}
}

/*
 * Fills one daily-task row from a DailyTaskInfo: title with its 1-based number, reward amount,
 * earned stars, the level's goal icons, and a completed look once the task has attempts.
 * WindowDailyBonusController calls Load per row. Load looks up the level in LevelLibrary, and the
 * star and condition helpers read that level. The start button stores the row number in DailyBonus
 * and shows the level, or opens the no-lives window when lives are zero. Update swaps the portrait
 * and landscape roots on orientation change.
 */
using System.Collections.Generic;
using UnityEngine;

public class WindowDailyTaskController : MonoBehaviour
{
	[SerializeField]
	private UILabel titleLabelP;

	[SerializeField]
	private UILabel titleLabelL;

	[SerializeField]
	private Color normalTitleColor;

	[SerializeField]
	private Color completeTitleColor;

	[SerializeField]
	private UILabel rewardLabelP;

	[SerializeField]
	private UILabel rewardLabelL;

	[SerializeField]
	private GameObject startButtonP;

	[SerializeField]
	private GameObject startButtonL;

	[SerializeField]
	private GameObject[] activeStarsP;

	[SerializeField]
	private GameObject[] activeStarsL;

	[SerializeField]
	private UISprite[] condSpritesP;

	[SerializeField]
	private UISprite[] condSpritesL;

	[SerializeField]
	private GameObject uiPortrait;

	[SerializeField]
	private GameObject uiLandscape;

	[SerializeField]
	private GameObject normalBackgroundP;

	[SerializeField]
	private GameObject normalBackgroundL;

	[SerializeField]
	private GameObject rewardP;

	[SerializeField]
	private GameObject rewardL;

	[SerializeField]
	private GameObject taskCompleteP;

	[SerializeField]
	private GameObject taskCompleteL;

	/// <summary>
	/// Reset to Unknown in Load so the next Update applies the layout.
	/// </summary>
	protected ScreenOrientation orientationCurrent;

	/// <summary>
	/// Level this row plays; set in Load and read by the condition helpers and StartLevel.
	/// </summary>
	private LevelLibItem levelLib;

	/// <summary>
	/// Zero-based row index, shown plus one in the title.
	/// </summary>
	private int taskOrderNum;

	public void Load(int orderNum, WindowDailyBonusController controller, DailyTaskInfo taskInfo)
	{
		this.orientationCurrent = ScreenOrientation.Unknown;
		UIEventListener.Get(this.startButtonP).onClick += new UIEventListener.VoidDelegate(this.OnClickStartButton);
		UIEventListener.Get(this.startButtonL).onClick += new UIEventListener.VoidDelegate(this.OnClickStartButton);
		// Any attempt marks the row complete; the rest of Load still runs, so stars and goals also
		// show on a completed row.
		if (taskInfo.attempts > 0)
		{
			this.SetupTaskCompleteState();
		}
		this.levelLib = LevelLibrary.instance.GetItem(taskInfo.levelId);
		if (this.levelLib != null)
		{
			// Empty arrays only log a warning here.
			if (this.activeStarsP.Length == 0 || this.activeStarsL.Length == 0)
			{
				Debug.LogWarning("activeStars is empty!");
			}
			if (this.condSpritesP.Length == 0 || this.condSpritesL.Length == 0)
			{
				Debug.LogWarning("condSprites is empty!");
			}
			this.taskOrderNum = orderNum;
			this.SetupConditionSprites();
			// Stars come from the level's grading of the task's points.
			this.ActivateStars(this.levelLib.GetCompleteStarsCount(taskInfo.points));
			// Example: orderNum 0 gives the localized title followed by 1.
			this.titleLabelP.text = (this.titleLabelL.text = LocaleManager.instance.GetItem("window_task_title") + " " + (1 + this.taskOrderNum));
			this.rewardLabelP.text = (this.rewardLabelL.text = Controls.instance.dailyQuestDrop.GetCurrency2Count().ToString());
		}
		else
		{
			Debug.LogWarning("levelLib is null!");
		}
	}

	/// <summary>
	/// Swaps the normal background and reward for the completed marker in both layouts and sets the
	/// title effect color to the completed one.
	/// </summary>
	private void SetupTaskCompleteState()
	{
		this.normalBackgroundP.SetActive(false);
		this.normalBackgroundL.SetActive(false);
		this.rewardP.SetActive(false);
		this.rewardL.SetActive(false);
		this.taskCompleteP.SetActive(true);
		this.taskCompleteL.SetActive(true);
		this.titleLabelP.effectColor = this.completeTitleColor;
		this.titleLabelL.effectColor = this.completeTitleColor;
	}

	private void SetupTaskNormalState()
	{
		this.normalBackgroundP.SetActive(true);
		this.normalBackgroundL.SetActive(true);
		this.rewardP.SetActive(true);
		this.rewardL.SetActive(true);
		this.taskCompleteP.SetActive(false);
		this.taskCompleteL.SetActive(false);
		this.titleLabelP.effectColor = this.normalTitleColor;
		this.titleLabelL.effectColor = this.normalTitleColor;
	}

	/// <summary>
	/// Slot 0 always shows the level's first grading value. Conditions fill slots 1 onward, capped
	/// at one less than the sprite count. Example: 4 sprites and 5 conditions fill slots 1 to 3; 2
	/// conditions fill slots 1 and 2 and leave slot 3 as it was. The dictionary's enumeration order
	/// decides which conditions appear.
	/// </summary>
	private void SetupConditionSprites()
	{
		Dictionary<string, int> dictionary = this.CreateConditionDict();
		int shownCount = dictionary.Count;
		if (shownCount > this.condSpritesP.Length - 1)
		{
			shownCount = this.condSpritesP.Length - 1;
		}
		this.SetConditionValue(0, this.levelLib.gradingPoints[0]);
		int slot = 1;
		foreach (KeyValuePair<string, int> current in dictionary)
		{
			if (slot > shownCount)
			{
				break;
			}
			this.condSpritesP[slot].spriteName = current.Key;
			this.condSpritesL[slot].spriteName = current.Key;
			this.SetConditionValue(slot, current.Value);
			this.condSpritesP[slot].gameObject.SetActive(true);
			this.condSpritesL[slot].gameObject.SetActive(true);
			slot++;
			if (slot > shownCount)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Writes the value into the UILabel on child 0 of the sprite at index, in both layouts; a side
	/// whose child has no UILabel is skipped.
	/// </summary>
	private void SetConditionValue(int index, int val)
	{
		UILabel component = this.condSpritesP[index].gameObject.transform.GetChild(0).GetComponent<UILabel>();
		if (component != null)
		{
			component.text = val.ToString();
		}
		component = this.condSpritesL[index].gameObject.transform.GetChild(0).GetComponent<UILabel>();
		if (component != null)
		{
			component.text = val.ToString();
		}
	}

	/// <summary>
	/// Switches on the first starAmount stars, capped at the P array's length; none are switched
	/// off.
	/// </summary>
	private void ActivateStars(int starAmount)
	{
		int count = this.activeStarsP.Length;
		if (count > starAmount)
		{
			count = starAmount;
		}
		for (int i = 0; i < count; i++)
		{
			this.activeStarsP[i].SetActive(true);
			this.activeStarsL[i].SetActive(true);
		}
	}

	/// <summary>
	/// Maps each condition's sprite name to its goal count. Types 2 and 15 read a freshly loaded
	/// LevelData, giving the shell count for 2 and the pearl total for 15; other types use
	/// GetTotalCount. Two conditions with the same sprite name make Add throw. A null list gives an
	/// empty map and a warning.
	/// </summary>
	private Dictionary<string, int> CreateConditionDict()
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		List<BaseLevelCondition> allConditions = this.levelLib.conditions.allConditions;
		if (allConditions != null)
		{
			using (List<BaseLevelCondition>.Enumerator enumerator = allConditions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BaseLevelCondition current = enumerator.Current;
					string spriteName = current.GetSpriteName(this.levelLib);
					int goalCount;
					if ((current.type == 2 || current.type == 15) ? true : false)
					{
						LevelData levelData = new LevelData();
						levelData.Load(this.levelLib, new List<int>(), false);
						if (current.type == 10)
						{
							goalCount = levelData.mouseMechanicsConditionData.GoalCount;
						}
						else if (current.type == 11)
						{
							goalCount = levelData.mouseMechanicsConditionData.GoalCount;
						}
						else if (current.type == 15)
						{
							goalCount = levelData.GetPearlTotalCount();
						}
						else
						{
							goalCount = levelData.cells.shellCount;
						}
					}
					else
					{
						goalCount = current.GetTotalCount();
					}
					dictionary.Add(spriteName, goalCount);
				}
				return dictionary;
			}
		}
		Debug.LogWarning("levelConditions is null!");
		return dictionary;
	}

	/// <summary>
	/// Stores the row's order number in DailyBonus before showing the level, which is looked up
	/// again by id.
	/// </summary>
	public void StartLevel()
	{
		DailyBonus.Instance.currentTaskNumber = this.taskOrderNum;
		SceneManager.instance.ShowLevel(LevelLibrary.instance.GetItem(this.levelLib.id), new List<int>());
	}

	/// <summary>
	/// Needs at least one life; otherwise opens the no-lives window and plays the end_energy sound
	/// on this row.
	/// </summary>
	private void OnClickStartButton(GameObject btn)
	{
		if (UserData.instance.life.count > 0)
		{
			this.StartLevel();
		}
		else
		{
			WindowsManager.instance.ShowNoLives();
			AudioManager.instance.Play("end_energy", false, base.gameObject);
		}
	}

	/// <summary>
	/// Same orientation check as the bonus window, but only toggles this row's two roots.
	/// </summary>
	private void Update()
	{
		if (this.orientationCurrent == Screen.orientation)
		{
			return;
		}
		this.orientationCurrent = Screen.orientation;
		if (this.uiLandscape == null && this.uiPortrait == null)
		{
			Debug.Log("uiLandscape или uiPortrait равны null");
			return;
		}
		switch (Screen.orientation)
		{
		case ScreenOrientation.Unknown:
		case ScreenOrientation.LandscapeLeft:
		case ScreenOrientation.LandscapeRight:
		case ScreenOrientation.AutoRotation:
			this.uiLandscape.SetActive(true);
			this.uiPortrait.SetActive(false);
			break;
		case ScreenOrientation.Portrait:
		case ScreenOrientation.PortraitUpsideDown:
			this.uiLandscape.SetActive(false);
			this.uiPortrait.SetActive(true);
			break;
		}
	}
}

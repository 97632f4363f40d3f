/*
 * Runs a match level scene. Awake seeds randomness, resets the camera and makes fresh level data;
 * Start loads that data with the chosen boosts, spends them, starts the play panel and attaches
 * any tutorial. During play FixedUpdate drives two queues of per-step work, gem processes and
 * particles, each entry reporting true once finished. Orientation changes rezoom the camera,
 * rescale the background and reposition the play panel. When the panel reports the play is done,
 * the result picks win handling, daily task reporting, a fail window or an offer of extra moves;
 * pause and quit record a quit timestamp while play is unfinished.
 */
using UnityEngine;
using System.Collections;
using Garmerel;
using System.Collections.Generic;

public class LevelScene : BaseScene
{
    /// <summary>
    /// Set before the scene starts; Start and TryShowTutorial read them.
    /// </summary>
    public static LevelLibItem levelLib;
    public static List<int> startBoosts;
    /// <summary>
    /// True once the play panel reports completion; gates the quit timestamp in pause and quit
    /// handlers.
    /// </summary>
    public static bool playDone;

    /// <summary>
    /// Replaced in every Awake, so static readers see the current level's data.
    /// </summary>
    public static LevelData levelData { get; private set; }

    /// <summary>
    /// Finished entries are set to null rather than removed, keeping indices stable while the list
    /// is walked.
    /// </summary>
    private readonly List<System.Func<bool>> _gemProcesses = new List<System.Func<bool>>();

    private int _doneParticleCount;
    /// <summary>
    /// Finished gem processes since the list was last cleared.
    /// </summary>
    private int _doneProcessesCount;

    private PlayPanel _playPanel;
    private readonly List<GemParticleData> _particles = new List<GemParticleData>();

    [SerializeField]
    public GameObject background;

    public static int LevelSeed { get; set; }
    public static int LevelSpent { get; set; }
    public static bool IsAdvShowedOnLevel { get; set; }

    #region Awake

    protected override void Awake() 
	{
		// Runs first so Garmerel.Random is seeded before any level data is built.
		SetLevelSeed();
        SpriteLibrary.ClearAll();

        GameObject levelLoadBar = GameObject.Find("LevelLoadBar(Clone)");
        Destroy(levelLoadBar);

        base.Awake ();

		levelData = new LevelData ();
        _playPanel = GetComponentInChildren<PlayPanel>();
        
        //set camera to 0
        SceneManager.instance.mainCamera.transform.localPosition = Vector3.zero;
        SceneManager.instance.mainCamera.ZoomFactor = 1;
        SceneManager.instance.mainCamera.UpdateCameraMatrix ();

        IsAdvShowedOnLevel = false;
    }

    #endregion

    #region Start

    protected override void Start () {
        DebugLogger.StartTracking("Level");

        AudioManager.instance.RemoveMusic ("map");
        if (!AudioManager.instance.HasMusic("level")) {
            GameObject source = AudioManager.instance.PlayLooped ("game_theme_1_1", true, AudioManager.instance.gameObject);
            AudioManager.instance.AddMusic("level", source);
        }

        // Uses the static levelLib and startBoosts set by whoever opened the scene.
        levelData.Load (levelLib, startBoosts, true);

        // Each chosen start boost is logged as spent and taken from the user's stock once.
        foreach (int boostID in startBoosts)
        {
            LogTable.AddTransactionSpend(levelData.levelLib.id, boostID);
            UserData.instance.DecrementBoost(boostID);
        }

        LoadPlayPanel();
        TryShowTutorial();


        base.Start ();
    }

    private void TryShowTutorial()
    {
        DebugLogger.StepTracking("Level", "ShowTutorial");

        // Levels 1 to 5, 10 and 20 get the standard tutorial, level 11 the boosts tutorial, any
        // other level none.
        switch (levelLib.id)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 10:
            case 20:
                levelData.tutorialLevel = gameObject.AddComponent<StandardTutorialLevel>();
                break;
            

            case 11:
                levelData.tutorialLevel = gameObject.AddComponent<BoostsTutorialLevel>();
                break;
        }

        // While a tutorial is present the boost panels are hidden.
        if (TutorialLevel.instance != null)
        {
            LevelUI.instance.SetBoostsActive(false);
        }
    }

    #endregion

    #region Update

    private void FixedUpdate() {
		ProcessParticles();

		int processCount = _gemProcesses.Count;
		if (processCount == 0) {
			return;
		}

		// Clears one step after the last process finishes: with three processes, two finishing in
		// one step and the third in the next, the list is cleared on the step after that.
		if (processCount == _doneProcessesCount) {
			_doneProcessesCount = 0;
			_gemProcesses.Clear ();
			return;
		}

		int doneCount = 0;
		for (int i = 0; i < processCount; i++) {
			System.Func<bool> process = _gemProcesses [i];
			// Null entries are ones already finished and are skipped.
			if (process != null && process()) {
				_gemProcesses [i] = null;
				doneCount++;
			}
		}

		_doneProcessesCount += doneCount;
	}

	/// <summary>
	/// The process is called every FixedUpdate until it returns true.
	/// </summary>
	public void AddGemProcess(System.Func<bool> process) {
		_gemProcesses.Add (process);
	}

	#endregion

	#region UpdateOrientation

    protected override void UpdateOrientation(ScreenOrientation newOrientation) {
        DebugLogger.StepTracking("Level", string.Format ("UpdateOrientation {0}", newOrientation));

        base.UpdateOrientation (newOrientation);
		// The background rescale runs at end of frame, after the camera zoom below is applied.
		StartCoroutine (ResizeBack (newOrientation));

        Resize ();
        ResizePlayPanel ();
    }

    #region ResizeLevel

    private void Resize () {
        float fieldSize;

        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown) {
            // Field width to fit: 650 in portrait, 1100 in landscape.
            fieldSize = 650;
        } else {
            fieldSize = 1100;
        }

        // For example, a width of 1300 at zoom 1 in landscape gives 1300 / 1100, about 1.18.
        float koef = Mathf.Abs (SceneManager.instance.mainCamera.ScreenExtents.width * SceneManager.instance.mainCamera.ZoomFactor / fieldSize);
        ZoomCamera (koef);
    }

    private void ZoomCamera(float koef) {
        SceneManager.instance.mainCamera.ZoomFactor = koef;
        SceneManager.instance.mainCamera.UpdateCameraMatrix ();
    }

    #endregion

    private IEnumerator ResizeBack(ScreenOrientation orientation) {
		yield return new WaitForEndOfFrame ();

        tk2dSprite sprite = background.GetComponent<tk2dSprite> ();
		// Scale is reset first so the bounds measure the unscaled sprite.
		sprite.scale = Vector3.one;
		Bounds backBounds = sprite.GetBounds ();

		Rect screenExtents = SceneManager.instance.mainCamera.ScreenExtents;
		float heightKoef = Mathf.Abs (screenExtents.height / backBounds.size.y);
		float widthKoef = Mathf.Abs (screenExtents.width / backBounds.size.x);
		// The larger ratio makes the background cover both dimensions: extents 1000 by 600 over
		// bounds 800 by 800 give 1.25 and 0.75, so 1.25.
		float zoomKoef = Mathf.Max (heightKoef, widthKoef);

        sprite.scale = new Vector3 (zoomKoef, zoomKoef, 0);
	}

    #region ResizePlayPanel

    private void ResizePlayPanel() {
		float pX;
        float pY;

        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown) {
            // In portrait the panel is centred horizontally on a 70-unit offset and raised by 37%
            // of its height.
            pX = (70 - _playPanel.width) * 0.5f;
            pY = _playPanel.height * 0.37f;
        } else {
            // The constants sum to -290, so the margin is half the screen width minus 290.
            float xMargin = SceneManager.instance.mainCamera.ScreenExtents.width * 0.5f - 630 + 35 - 10 + 315;
            pX = xMargin - _playPanel.width * 0.5f;
            pY = -(70 - _playPanel.height) * 0.5f;
        }

        _playPanel.SetupPosition (pX, pY);
    }

    #endregion

    #endregion

    private void OnDestroy() {
        SceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
        // finish log session ready after OnDestroy
        DebugLogger.FinishTracking("Level");
	}
    #region LoadPlayPanel

    private void LoadPlayPanel() {
        DebugLogger.StepTracking("Level", "LoadPlayPanel");

        playDone = false;

        // The panel calls OnPlayDone at the end of play and ShowParts to animate part sprites.
        _playPanel.Load (this, levelData, OnPlayDone, ShowParts);
    }

    private void OnPlayDone() {
        DebugLogger.StepTracking("Level", "OnPlayDone");

        // Set before results are shown, so pause or quit no longer write a quit timestamp.
        playDone = true;

        ShowPlayResults ();
    }

    #endregion

    #region ShowPlayResults

    private void ShowPlayResults () {
        DebugLogger.StepTracking("Level", "ShowPlayResults");

        bool victory = levelData.TestVictory (ZalmeNex.PFExtension.GetTimestamp());
        if (victory) {
            // Normal levels go through statistics and rewards; levels loaded for a daily task only
            // report the task.
            if (!DailyBonus.Instance.IsLoadedLevelForDailyTask)
            {
                // Whole seconds since PlayPanel.levelTimeStart, truncated.
                int tTime = (int)(Time.realtimeSinceStartup - PlayPanel.levelTimeStart);
                LogTable.AddTransactionLevel(levelData.levelLib.id, levelData.useBoost, levelData.useTurns, levelData.turnsCount, LogTable.TransactionType.LEVEL_COMPLETE, levelData.levelLib.GetCompleteStarsCount(levelData.score), levelData.score, tTime, PlayPanel.match3Self, PlayPanel.match3All, true);


                //Аналитика.Основной -> Успешное завершение Части 1/Части 2/Части 3.Уровень 10 "Win"
                bool isFirstWin = UserData.instance.levelStatistics.GetStatistics(levelLib.id) == null;

                // isFirstWin is read before AddCompletionResult below records this level, so the
                // order of these steps matters.
                if (isFirstWin)
                {
                    if (levelData.levelLib.dotID == 10)
                    {
                        // Only dot 10 and dot 20 send analytics events, and only on a first win.
                        AppsFlyerHelper.SendLevelCompleted(levelData.levelLib.dotID.ToString());
                    }
                    else if (levelData.levelLib.dotID == 20)
                    {
                        FacebookEventManager.LogTutorialCompleted(true, levelData.levelLib.dotID);
                        AppsFlyerHelper.SendLevelCompleted(levelData.levelLib.dotID.ToString());
                    }



                }


                UserData.instance.levelStatistics.AddCompletionResult(levelLib, levelData.score);
                UserData.instance.Save(true);

                //Sync levelStatistics
                string platform = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
                string id = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
                // Levels queued for sync are cleared only on an OK response, so a failed sync
                // keeps them.
                TALTETRA.RequestSync.Default(platform, id, (status, callback) => {
                    if (status == TALTETRA.Request.ResponseStatus.OK)
                        UserData.instance.levelStatistics.ClearLevelsForSync();
                }, true);

                LevelLibItem nextAvailableLevel = LevelLibrary.instance.GetNextAvailableLevel(levelLib);
                // A next level in another zone is dropped, so the win window gets null.
                if (nextAvailableLevel != null && levelLib.globalMapID != nextAvailableLevel.globalMapID)
                    nextAvailableLevel = null; //clear next level, if next zone is locked

                WindowsManager.instance.ShowLevelWin(levelData, nextAvailableLevel, isFirstWin);
                //write score to leaderboard
                Debug.Log("achi: firstWin = " + isFirstWin);

                if (isFirstWin)
                {
                    //Write score
                    if (levelLib.isUsualType)
                    {
                        // Only usual-type levels on a first win report their dot number as the
                        // leaderboard score.
                        Social.ReportScore(levelLib.dotID, Main.leaderbordID, (bool success) => {
                            Debug.Log("Report score: " + success);
                        });
                    }

                    //Write achievement
                    //A. Find out fruit garden as a current
                    ZoneLibItem currentZone = ZoneLibrary.instance.GetItem(levelLib.globalMapID);
                    //B. Find out fruid garden as a next
                    ZoneLibItem nextZone = null;
                    // The achievement fires when the next usual dot lies in a higher zone, i.e.
                    // this level finishes its zone.
                    LevelLibItem nextLevel = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, levelLib.dotID + 1);
                    Debug.Log("achi: next level id = " + (nextLevel == null ? "NULL" : nextLevel.id.ToString()));
                    if (nextLevel != null)
                        nextZone = ZoneLibrary.instance.GetItem(nextLevel.globalMapID);

                    Debug.Log("achi: next zone id = " + (nextZone == null ? "NULL" : nextZone.id.ToString()));
                    Debug.Log("achi: current zone id = " + (currentZone == null ? "NULL" : currentZone.id.ToString()));
                    //C. Compare two garden numers
                    if (nextZone != null && currentZone.id < nextZone.id)
                    {
                        //D. Write achievement
                        string achievement = currentZone.googleAchievement;
                        Debug.Log(string.Format("achi: try to give achievement: \"{0}\"", achievement));
                        Social.ReportProgress(achievement, 100f, (bool success) => {
                            Debug.Log("achi: Report progress: " + success);
                        });
                    }
                }
            }
            else
            {
                // Online, the task data is sent and the daily win shown; offline, the level id and
                // score go into slots 0 and 1 of dataToDailyBonus and an alert returns to the map.
                if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
                {
                    Debug.Log(string.Format("Daily task level completed: levelId = {0}; dotId = {1}; score = {2}", levelData.levelLib.id, levelData.levelLib.dotID, levelData.score));
                    TALTETRA.RequestDailyBonus.SendTaskData(UserData.instance.socialID, levelData.ConvertDataToDailyBonusFormat(), null);

                    WindowsManager.instance.ShowDailyTaskLevelWin(levelData, DailyBonus.Instance.currentTaskNumber);
                }
                else
                {
                    UserData.instance.dataToDailyBonus[0] = levelData.levelLib.id;
                    UserData.instance.dataToDailyBonus[1] = levelData.score;
                    WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("window-error-internet-alert-title"), LocaleManager.instance.GetItem("internet-error-daily-task"), false, SceneManager.instance.ShowMap);
                }
            }
        } else {
            // When IsShuffleOverturn is true the fail window is shown; otherwise extra moves are
            // offered.
            if (PlayPanel.instance.IsShuffleOverturn())
            {
                WindowsManager.instance.ShowLevelFail(levelData);
            }
			else
			{
				WindowsManager.instance.ShowAdditionalMoves(levelData, null, null);
			}
        }
    }

    #endregion

    #region ShowParts

    /// <summary>
    /// Queues one particle per tk2dSprite under parts; each finished part snaps back to its
    /// original local position, and onDone fires only from a part's completion, so it is never
    /// called when parts is null or has no sprites.
    /// </summary>
    private void ShowParts(GameObject parts, System.Action onDone) {
		var partCount = 0;
		var doneCount = 0;

		var onPartDone = new System.Action<tk2dSprite, int, int, GemParticleData>((part, partOrigX, partOrigY, particle) => {
			doneCount++;

			part.transform.localPosition = new Vector3(partOrigX, partOrigY);
            
			// All parts are counted before FixedUpdate processes any of them, so onDone fires on
			// the last part.
			if (doneCount >= partCount) {
				onDone();
			}
		});

		var function = new System.Action(() => {
			var sprites = parts.transform.GetComponentsInChildren<tk2dSprite> (); //children
			for(int i=0, count = sprites.Length; i<count; i++)
			{
				tk2dSprite part = sprites [i];

				GemParticleData data = new GemParticleData ();
				data.Load(part, onPartDone);
				_particles.Add(data);

                partCount++;
			}
		});
        
        if (parts != null) 
			function();
	}

	/// <summary>
	/// Unlike gem processes, the list is cleared in the same step the last particle finishes; the
	/// done counter persists across steps until then.
	/// </summary>
	private void ProcessParticles() {
		int count = _particles.Count;
		if (count == 0) {
			return;
		}

		for (int i = 0; i < count; i++) {
			GemParticleData particle = _particles [i];
			if (particle != null && particle.Process()) {		
				_particles [i] = null;
				_doneParticleCount++;
			}
		}

		if (_doneParticleCount >= count) {
			_particles.Clear ();
			_doneParticleCount = 0;
		}
	}

    #endregion

    #region OnLevelReauthorizeLogic

    /// <summary>
    /// If the previous account's active dot is not below the new one's, an alert is shown and then
    /// the map opens at the zone of the new account's current level, or the default map; otherwise
    /// friends for invite are loaded.
    /// </summary>
    public static void OnLevelReauthorizeLogic(int previousSocialNetActiveLevelDotId) {
        DebugLogger.StepTracking("Level", string.Format ("OnLevelReauthorizeLogic {0}", previousSocialNetActiveLevelDotId));

        int currentSocialNetActiveLevelDotId = 0;
        LevelLibItem currentSocialNetLastLevel = LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel);
        if (currentSocialNetLastLevel != null)
            currentSocialNetActiveLevelDotId = currentSocialNetLastLevel.dotID;
        
        System.Action actionOnDone = new System.Action(() => {
            //Go to level zone
            ZoneLibItem nextAvailableZone = null;
            if (currentSocialNetLastLevel != null)
                nextAvailableZone = ZoneLibrary.instance.GetItemByLevel(currentSocialNetLastLevel.id);
            
            if (nextAvailableZone != null)
                SceneManager.instance.ShowMap(nextAvailableZone.id);
            else
                SceneManager.instance.ShowMap();
        });

        if (previousSocialNetActiveLevelDotId >= currentSocialNetActiveLevelDotId) {
            //new network has lower achievements - SicnAction
            WindowsManager.instance.ShowAlert(
                LocaleManager.instance.GetItem("social_network_change_progress_mismatch_title"),
                LocaleManager.instance.GetItem("social_network_change_progress_mismatch_description"),
                false,
                actionOnDone);
        } else {
            //new network has higher achievements - state from this(store/level) window no matter
            levelData.LoadFrendsForInvite();
        }
    }

    #endregion

    private void OnApplicationPause(bool pause)
    {
        // Pausing mid-play stores and saves the quit time; resuming zeroes it without saving.
        if (pause)
        {
            if (!playDone)
            {
                UserData.instance.life.quitTimestamp = ZalmeNex.PFExtension.GetTimestamp();
                UserData.instance.Save();
            }
        }
        else
        {
            UserData.instance.life.quitTimestamp = 0;
        }
    }

    #region LevelSeed

    /// <summary>
    /// Reads a "min,max" range; text that fails to parse becomes 0 and min above max is lowered to
    /// max. Random.Range with ints excludes max, so "100,200" gives 100 to 199 and equal bounds
    /// give that value. Early returns leave LevelSeed and LevelSpent as they were.
    /// </summary>
    private void SetLevelSeed()
    {
        if (string.IsNullOrEmpty(Controls.instance.levelSeedRange))
        {
            Debug.LogWarning("Seed range string is empty!");
            return;
        }

        string[] minMaxValues = Controls.instance.levelSeedRange.Split(',');

        if (minMaxValues.Length < 2)
        {
            Debug.LogWarning("Seed range in wrong format!");
            return;
        }

        int minValue = 0;
        int.TryParse(minMaxValues[0], out minValue);
        int maxValue = 0;
        int.TryParse(minMaxValues[1], out maxValue);

        Debug.Log(string.Format("Level seed min = {0}, max = {1}", minValue, maxValue));

        if (minValue > maxValue)
        {
            minValue = maxValue;
        }

        LevelSpent = 0;
        LevelSeed = UnityEngine.Random.Range(minValue, maxValue);
        Debug.Log("Level seed = " + LevelSeed);
        Garmerel.Random.InitState(LevelSeed);
    }

    #endregion
    private void OnApplicationQuit()
    {
        // Same timestamp rule as pausing, applied when the app quits mid-play.
        if (!playDone)
        {
            UserData.instance.life.quitTimestamp = ZalmeNex.PFExtension.GetTimestamp();
            UserData.instance.Save();
        }
    }
}

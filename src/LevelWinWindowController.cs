/*
 * Runs the victory window after a level is won. Load fills in the title, the description and the
 * condition rows. It then either requests the friends' top for the level (when synchronized and
 * online) or shows the auth panel, and a coroutine lays out and opens the window. Once the window
 * is open, the stars animate and, a second later, ShowResult picks a panel: first place among
 * friends, a score overtake fetched from the server, a level overtake, or the plain win panel.
 * OnClosed reads the chosen panel, the share toggle and the button flags to decide between bonus,
 * auth, map, replay or next level, and may post to the social wall.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Garmerel.Native.Crossplatform;
using TALTETRA;
using static TALTETRA.Request;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
											
public class LevelWinWindowController : WindowController
{
	/// <summary>
	/// Links attached to the posts in MakeWallPost and PostOvertake: urlFB goes with Facebook
	/// shares and the overtake post, urlVK with vk posts and urlOK with ok posts.
	/// </summary>
	private const string urlFB = "https://apps.facebook.com/thefairytale";
	private const string urlVK = "https://vk.com/appchudesa?mid=100000000";
	private const string urlOK = "https://play.google.com/store/apps/details?id=com.garmerel.fairytale&hl=ru";

	/// <summary>
	/// Set in Load; the star, result and closing steps all read it, so Load must run before the
	/// window opens.
	/// </summary>
	protected LevelData levelData;

	[SerializeField] protected GameObject closeBtn;
	[SerializeField] protected GameObject replayBtn;
	[SerializeField] protected GameObject nextLevelBtn;
	[SerializeField] protected GameObject tellBtn;

	[SerializeField] protected UILabel recordLabel;

	[SerializeField] protected Animator starSmall;
	[SerializeField] protected Animator starMedium;
	[SerializeField] protected Animator starBig;

	[SerializeField] private GameObject bestPanel;
	[SerializeField] private GameObject outrunPanel;
	[SerializeField] private GameObject levelOutrunPanel;
    [SerializeField] private GameObject winPanel;
    [SerializeField] private TopPanelController topPanel;
    [SerializeField] private UILabel titleLabel;
    [SerializeField] private UIGrid conditions;
    [SerializeField] private UILabel description;
    [SerializeField] private UIToggle shareToggle;
	[SerializeField] private AuthPanel authPanel;

    /// <summary>
    /// Set by Load and the buttons, then read in OnClosed to choose the destination; a null
    /// nextLevel sends a next-level request down the map path instead.
    /// </summary>
    protected LevelLibItem nextLevel = null;
    protected bool showNextLevel = false;
	protected bool replayLevel = false;

    private ChampionsPanelController champPanel;
    private GameObject topPanelPrefab;

    /// <summary>
    /// Holds the "data" array from OnTopGet. It stays null when the request failed or the response
    /// held an error, and then ShowResult leaves the plain win panel in place.
    /// </summary>
    private JArray friendsTopArray = null;
    /// <summary>
    /// firstPlace is set in ShowResult and outranFriend in OnOutrunGet; OnTellClick picks its
    /// message from them, and outrunFriendId is the share target and the name source for
    /// PostOvertake.
    /// </summary>
    private bool firstPlace = false;
    private bool outranFriend = false;
    private bool firstWin = false;
    private string outrunFriendId = string.Empty;
    /// <summary>
    /// Becomes true the first time ShowResult runs, which tells OnTopGet that the one-second delay
    /// after opening has passed.
    /// </summary>
    private bool isVisible = false;
    /// <summary>
    /// Stored by MakeWallPost and reused by PostOvertake in a later callback.
    /// </summary>
    private string wallPicture;
    private bool hasMediator = false;

	/// <summary>
	/// The share toggle starts off; ShowResult, OnOutrunGet and checkOutranByLevel switch it on
	/// when there is a result worth sharing.
	/// </summary>
	protected override void Start() {
		base.Start();
        
		AudioManager.instance.RemoveMusic("level");
		AudioManager.instance.PlayLooped("win_theme_1_1", true, gameObject);
		UIEventListener.Get(closeBtn).onPress += OnCloseClick;
		UIEventListener.Get(replayBtn).onPress += OnReplayClick;
        UIEventListener.Get(nextLevelBtn).onPress += OnNextLevelClick;
        SceneManager.instance.onScreenOrientationChange += UpdateOrientation;
		// Calls the handler once immediately, so the auth panel is placed for the current
		// orientation before any change event arrives.
		UpdateOrientation(Screen.orientation);

		shareToggle.value = false;
	}

	/// <summary>
	/// firstWin gates the level-overtake check in checkOutranByLevel and the bonus and auth
	/// triggers in OnClosed.
	/// </summary>
	public void Load(LevelData levelData, LevelLibItem nextLevel, bool firstWin) {
		this.levelData = levelData;
		this.nextLevel = nextLevel;
        this.firstWin = firstWin;

        titleLabel.text = LocaleManager.instance.GetItem("level-title").Replace("{level}", levelData.levelLib.dotID.ToString());
        description.text = LocaleManager.instance.GetItem("window-level-win-desc-base");
        
        // Without sync or network no top request is made; ShowAuthPanel then either offers
        // authorization or, when synchronized but offline, hides both the auth panel and the top
        // panel.
        if (SettingsManager.IsSynchronized && DeviceInfo.IsNetworkAvailable()) {
			LoadTopPlayers();
		} else {
			ShowAuthPanel();
		}

        hasMediator = AdvertisementManager.Instance.CheckReadyFlag();
        StartCoroutine(LoadCoroutine());

        if (levelData.levelLib.conditions.allConditions.Count < 3) {
            conditions.gameObject.transform.localPosition += Vector3.down * 50f;            
        }

    
        // An extra row loaded with a null condition is placed in the grid first, ahead of one row
        // per level condition.
        GameObject goFake = PrefabHelper.InstantiatePrefab("Windows/LevelConditionItem", conditions.gameObject);
        LevelConditionItemController controllerFake = goFake.GetComponent<LevelConditionItemController>();
        controllerFake.Load(null, levelData);
        foreach (BaseLevelCondition c in levelData.levelLib.conditions.allConditions) {
            GameObject go = PrefabHelper.InstantiatePrefab("Windows/LevelConditionItem", conditions.gameObject);
            LevelConditionItemController controller = go.GetComponent<LevelConditionItemController>();
            controller.Load(c, levelData);
        }

        winPanel.SetActive(true);

        // On advertising-type levels, replay and next are hidden and close is centred horizontally
        // when there is no current integration, when its time to end is not above zero, or when a
        // reward can be given.
        if (levelData.levelLib.isAdvType)
        {
            if (IntegrationsManager.Instance.currentIntegration == null || 
                !(IntegrationController.Instance.GetTimeToEndIntegration(IntegrationsManager.Instance.currentIntegration.integrationId) > 0) ||
                IntegrationsManager.Instance.CanGiveReward()) 
            {
                replayBtn.SetActive(false);
                nextLevelBtn.SetActive(false);

                closeBtn.transform.localPosition = new Vector3(0f, closeBtn.transform.localPosition.y, closeBtn.transform.localPosition.z);
            }
        }        
    }

	/// <summary>
	/// Waits two frames so the rows instantiated in Load exist before Reposition lays out the
	/// window, then two more frames before Open(true); the final half-second wait only delays the
	/// end of the coroutine.
	/// </summary>
	private IEnumerator LoadCoroutine() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Reposition();

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		Open(true);

        yield return new WaitForSeconds(0.5f);
    }

	/// <summary>
	/// Uses fixed positions for the auth panel: (95, -635) in either portrait orientation and (585,
	/// -135) otherwise, then repositions. With no auth panel assigned, neither step happens.
	/// </summary>
	private void UpdateOrientation(ScreenOrientation orientation) {
		if(authPanel != null) {
			if(orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown) {
				authPanel.transform.localPosition = new Vector3(95f, -635f, 0f);
			} else {
				authPanel.transform.localPosition = new Vector3(585f, -135f, 0f);
            }

            Reposition();
		}
    }

    protected override void OnOpened() {
        base.OnOpened();

        StartCoroutine(OpenedCoroutine());
    }

    /// <summary>
    /// Waits two frames after opening, starts the stars, then schedules ShowResult one second later
    /// by name through Invoke, so the string must match the method name.
    /// </summary>
    private IEnumerator OpenedCoroutine() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ShowStars();
        
        Invoke("ShowResult", 1f);
    }

    /// <summary>
    /// Runs from the Invoke after opening, and again from OnTopGet if the top list arrives later.
    /// Without a list, or on advertising-type levels, it only marks the window visible. Otherwise
    /// it hides the win panel and asks CheckIfBestOnLevel; a non-null answer means first place,
    /// shown with the player's score as gold. Any other answer hands over to the outrun request.
    /// </summary>
    private void ShowResult() {        
        isVisible = true;
        if (friendsTopArray != null && !levelData.levelLib.isAdvType) {
            winPanel.SetActive(false);
            JToken best = FriendsManager.CheckIfBestOnLevel(levelData.score, friendsTopArray);
            firstPlace = best != null;
            if(firstPlace) {

		        shareToggle.value = true;

                int level = levelData.score;
                GameObject goGold = bestPanel.transform.Find("Gold").gameObject;
                FriendScorePanel infGold = goGold.GetComponent<FriendScorePanel>();
                infGold.initializeMe(level);

                // Entries 0 and 1 of the top list fill silver and bronze, and an entry carrying
                // the player's own social id is skipped (for bronze the slot is hidden). Example:
                // list [friend A 900, player 800] with score 950 gives gold 950, silver A 900 and
                // no bronze.
                if (friendsTopArray.Count > 0) {
                    JObject jF = (JObject)friendsTopArray[0];
                    string socialId = jF.GetValue("pid").ToString();
                    if(socialId != UserData.instance.socialID) {
                        int points = 0;
                        // A missing or non-numeric "point" leaves points at 0.
                        int.TryParse(jF.GetValue("point").ToString(), out points);                        
                        // A social id not found in the local friend list still fills the slot,
                        // with an empty name and avatar.
                        BaseFriendData friendData = FriendsManager.GetBySocialId(socialId);
                        string name = string.Empty;
                        string avatar = string.Empty;
                        if (friendData != null) {
                            name = friendData.FirstName;
                            avatar = friendData.AvatarUrl;
                        } else {
                            Debug.Log("Friend " + socialId + " not found!");
                        }
                        GameObject goSilver = bestPanel.transform.Find("Silver").gameObject;
                        goSilver.SetActive(true);
                        FriendScorePanel infSilver = goSilver.GetComponent<FriendScorePanel>();
                        infSilver.initialize(name, avatar, points);
                    }
                }

                if (friendsTopArray.Count > 1) {
                    JObject jF = (JObject)friendsTopArray[1];
                    string socialId = jF.GetValue("pid").ToString();
                    if(socialId != UserData.instance.socialID) {
                        int points = 0;
                        int.TryParse(jF.GetValue("point").ToString(), out points);
                        BaseFriendData friendData = FriendsManager.GetBySocialId(socialId);
                        string name = string.Empty;
                        string avatar = string.Empty;
                        if (friendData != null) {
                            name = friendData.FirstName;
                            avatar = friendData.AvatarUrl;
                        } else {
                            Debug.Log("Friend " + socialId + " not found!");
                        }
                        GameObject goBronze = bestPanel.transform.Find("Bronze").gameObject;
                        goBronze.SetActive(true);
                        FriendScorePanel infBronze = goBronze.GetComponent<FriendScorePanel>();
                        infBronze.initialize(name, avatar, points);
                    } else {
                        GameObject goBronze = bestPanel.transform.Find("Bronze").gameObject;
                        goBronze.SetActive(false);
                    }
                }

                description.text = LocaleManager.instance.GetItem("window-level-win-desc-best");  
                
				bestPanel.SetActive(true);
			} else {
				// Asks the server for the friend whose score this result passes; the answer
				// arrives asynchronously in OnOutrunGet.
				RequestFriends.GetOutrun(levelData.levelLib.id, levelData.score, OnOutrunGet);
			}
		}   
    }
    
    /// <summary>
    /// Reached from Load when the top cannot be requested.
    /// </summary>
    private void ShowAuthPanel() {
		if(!SettingsManager.IsSynchronized) {
			authPanel.Load(OnAuthComplete);
			authPanel.gameObject.SetActive(true);
		} else {
			authPanel.gameObject.SetActive(false);
			topPanel.gameObject.SetActive(false);
		}
		
	}

	/// <summary>
	/// If authorization changed the profile, the window closes and the map opens, dropping this
	/// result; otherwise the top is requested when sync and network are now both available.
	/// </summary>
	private void OnAuthComplete(bool profileChange) {
		authPanel.gameObject.SetActive(false);
		
		if(profileChange) {
			Close(false);
			SceneManager.instance.ShowMap();
		} else {
			if (SettingsManager.IsSynchronized && DeviceInfo.IsNetworkAvailable()) {
				LoadTopPlayers();
			}
		}
	}

	/// <summary>
	/// Reads the "response" object. With no error field, an empty "[]" data means no score was
	/// overtaken and control passes to checkOutranByLevel. Otherwise data holds one friend's point
	/// and pid, shown as silver under the player's gold score, with pid kept for the wall post. A
	/// failed request or an error field only clears outranFriend.
	/// </summary>
	private void OnOutrunGet(ResponseStatus status, string response) {
		outranFriend = false;
		if(status == ResponseStatus.RequestFinished) {
			JToken friend = JToken.Parse(response)["response"];
			if(friend["error"] == null) {
				outranFriend = true;
				JToken data = friend["data"];
				if(data.ToString() == "[]") {
					outranFriend = false;
				}
				if(outranFriend) {
					shareToggle.value = true;

					GameObject goGold = outrunPanel.transform.Find("Gold").gameObject;
					FriendScorePanel infGold = goGold.GetComponent<FriendScorePanel>();
					infGold.initializeMe(levelData.score);

                    int level;

					// A missing or non-numeric point leaves level at 0.
					int.TryParse((string)data["point"], out level);
                    outrunFriendId = (string)data["pid"];
                    BaseFriendData friendData = FriendsManager.GetBySocialId(outrunFriendId);
					GameObject goSilver = outrunPanel.transform.Find("Silver").gameObject;
					FriendScorePanel infSilver = goSilver.GetComponent<FriendScorePanel>();
					// An outrun friend missing from the local friend list is shown with an empty
					// name and avatar.
					infSilver.initialize(friendData != null ? friendData.FirstName : string.Empty, friendData != null ? friendData.AvatarUrl : string.Empty, level);			

					description.text = LocaleManager.instance.GetItem("window-level-win-desc-points");
					outrunPanel.SetActive(true);
				} else {
                    checkOutranByLevel();
				}
			}
		}
    }

    /// <summary>
    /// Only on a first win does the friend manager look for a friend passed by level. The panel
    /// then shows the dotID of the player's current unlocked level as gold and that friend's level
    /// as silver. Without such a friend, the win panel that ShowResult hid is shown again.
    /// </summary>
    private void checkOutranByLevel()
    {
        FriendData friendData = null;
        if(firstWin)
        {
            friendData = FriendsManager.GetOutrunnedByLevelFriend();
        }

        if (friendData != null)
        {
            shareToggle.value = true;
            outrunFriendId = friendData.SocialId;
            GameObject goGold = levelOutrunPanel.transform.Find("Gold").gameObject;
            FriendLevelPanel infGold = goGold.GetComponent<FriendLevelPanel>();
            infGold.initializeMe(UserData.instance.CurrentUnlockedLevel.dotID);            

            GameObject goSilver = levelOutrunPanel.transform.Find("Silver").gameObject;
            FriendLevelPanel infSilver = goSilver.GetComponent<FriendLevelPanel>();
            infSilver.initialize(friendData.FirstName, friendData.AvatarUrl, friendData.Level);            

            description.text = LocaleManager.instance.GetItem("window-level-win-desc-level");
            levelOutrunPanel.SetActive(true);
        }
        else if(winPanel != null)
        {            
            winPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Adds a champions panel built from topPanelPrefab as a child of this window. The player's
    /// stored best score (0 without statistics) goes before the first friend it ties or beats, and
    /// friends take slots only while the index is below 3. Friends missing locally are skipped
    /// without taking a slot. Example: [A 500, B 300] with 400 gives A, self, B.
    /// </summary>
    private void ShowTopPanel() {
		if(friendsTopArray == null || friendsTopArray.Count == 0) {
			return;
		}

		// With more than two entries, the player is not appended at the end when no friend was
		// tied or beaten.
		bool onLess = friendsTopArray.Count > 2;
		champPanel = NGUITools.AddChild(gameObject, topPanelPrefab).GetComponent<ChampionsPanelController>();

		CompletedLevelStatisticsStruct stat = UserData.instance.levelStatistics.GetStatistics(levelData.levelLib.id);
		int mypoints = stat != null ? stat.bestScore : 0;
		int championIdx = 0;
		bool myResultSet = false;

		foreach(JToken result in friendsTopArray) {
			JObject friendResult = (JObject)result;
			string socialId = (string)friendResult.GetValue("id");
			int friendPoints;
			int.TryParse((string)friendResult.GetValue("point"), out friendPoints);
			if (mypoints >= friendPoints && !myResultSet && !onLess) {
				champPanel.Load(championIdx, "self", true, UserData.instance.firstName, UserData.instance.avatar, mypoints);
				myResultSet = true;
				championIdx++;
			}
			if(mypoints >= friendPoints && onLess && !myResultSet) {
				champPanel.Load(championIdx, "self", true, UserData.instance.firstName, UserData.instance.avatar, mypoints);
				myResultSet = true;
				championIdx++;
			}
			if(championIdx < 3) {
				BaseFriendData friendData = FriendsManager.GetBySocialId(socialId);
                if (friendData != null)
                {
                    FriendData facebookFriendData = friendData as FriendData;
                    champPanel.Load(championIdx, socialId, facebookFriendData.HasMobile, friendData.FirstName, friendData.AvatarUrl, friendPoints);
                    championIdx++;
                }
            }
		}
		if(!myResultSet && !onLess) {
			champPanel.Load(championIdx, "self", true, UserData.instance.firstName, UserData.instance.avatar, mypoints);
		}
        // Moves this window left by half of the champions panel width minus 50; for example, a
        // 450-wide panel shifts it 200 units left.
        base.gameObject.transform.localPosition = base.gameObject.transform.localPosition - new Vector3((NGUIMath.CalculateRelativeWidgetBounds(champPanel.gameObject.transform).size.x - 50) / 2f, 0f, 0f);
    }

    /// <summary>
    /// The top is requested only once a friend list exists, loading friends first when needed,
    /// because its entries are matched against that list by social id.
    /// </summary>
    private void LoadTopPlayers() {
		System.Action loadTops = () => {
			RequestFriends.GetTop(levelData.levelLib.id.ToString(), OnTopGet);
		};
		if(FriendsManager.FriendsExist()) {
			loadTops();
		} else {
			FriendsManager.Get(true, loadTops);
		}
	}

    /// <summary>
    /// On failure the top panel stays hidden and sharing is switched off. On success the panel is
    /// shown and loaded with the list (null if the response carried an error) and the score.
    /// ShowResult reruns only if its delayed call has already happened; otherwise that pending call
    /// picks up the list.
    /// </summary>
    private void OnTopGet(ResponseStatus status, string response) {
		topPanel.gameObject.SetActive(false);
        if (status == ResponseStatus.RequestFinished) { 
			Debug.Log("OnTopGet Response: " + response);
			topPanel.gameObject.SetActive(true);
			JToken friend = JToken.Parse(response)["response"];
			if(friend["error"] == null) {
				friendsTopArray = (JArray)friend["data"];
            }

            if (isVisible)
            {
                ShowResult();
            }
			if(topPanel != null) {
				topPanel.Load(friendsTopArray, levelData.score);
			}
		} else {
			shareToggle.value = false;
        }
    }

    /// <summary>
    /// Shows the stored best score, or 0 when the level has no statistics.
    /// </summary>
    protected void LoadRecord() {
		CompletedLevelStatisticsStruct stat = UserData.instance.levelStatistics.GetStatistics(levelData.levelLib.id);
		int currentRecord = stat != null ? stat.bestScore : 0;
		recordLabel.text = currentRecord.ToString();
    }
	
	/// <summary>
	/// The star count comes from the level's thresholds for this score. Each earned star plays a
	/// sound at 0.3, 0.5 or 0.7 seconds; the small star animates at once, and the medium and big
	/// stars after 1 and 2 seconds through named Invokes. Example: two stars give small now, medium
	/// at 1 second, big untouched.
	/// </summary>
	protected void ShowStars() {
		int completeStarsCount = levelData.levelLib.GetCompleteStarsCount(levelData.score);
		if(completeStarsCount >= 1) {
			AudioManager.instance.PlayDelayed("star_end_level", false, 0.3f, gameObject);
			starSmall.SetBool("isStar", true);
		}
		if(completeStarsCount >= 2) {
			AudioManager.instance.PlayDelayed("star_end_level", false, 0.5f, gameObject);
			Invoke("ActivateMediumStar", 1f);
		}
		if(completeStarsCount >= 3) {
			AudioManager.instance.PlayDelayed("star_end_level", false, 0.7f, gameObject);
			Invoke("ActivateBigStar", 2f);
		}
	}

	private void ActivateMediumStar() {
		starMedium.SetBool("isStar", true);
	}

	private void ActivateBigStar() {
		starBig.SetBool("isStar", true);
	}

	protected void OnCloseClick(GameObject btn, bool isPressed) {
		if(isPressed) {
			Close(false);
		}
	}
	
	protected void OnReplayClick(GameObject btn, bool isPressed) {
		if(isPressed) {
			replayLevel = true;			
			Close(false);
		}
	}
	
	/// <summary>
	/// The next level is kept only while the following dotID is below the under-construction
	/// trigger. For example, with a trigger of 100, winning dotID 99 closes without moving on, so
	/// OnClosed takes the map path.
	/// </summary>
	protected void OnNextLevelClick(GameObject btn, bool isPressed) {
        if(isPressed) {
            showNextLevel = true;
            if (levelData.levelLib.dotID + 1 >= Controls.instance.underConstructionTriggerLevel)
            {
                showNextLevel = false;
            }
            Close(false);            
        }
    }

    /// <summary>
    /// First place takes precedence over an overtake. The virality message has {level.title}
    /// replaced and is wrapped in a localized confirmation; the first-place confirmation shows
    /// loading on OK and also receives OnSharingDone.
    /// </summary>
    protected virtual void OnTellClick(GameObject btn, bool isPressed) {
		if(isPressed) {
			if(firstPlace) {
				ViralityLibItem bestVirality = ViralityLibrary.instance.GetByType(ViralityType.TYPE_LEVEL_FIRST_PLACE);
				string bestMessage = bestVirality.wallMessage;
				bestMessage = Regex.Replace(bestMessage, "{level.title}", levelData.levelLib.title);
				System.Action OKCallback = () => {
					WindowsManager.instance.ShowLoading();
				};
				string postText = LocaleManager.instance.GetItem("wallpost-confirm").Replace("{text}", bestMessage);
				WindowsManager.instance.ShowConfirm("Title", postText, OKCallback, OnSharingDone);
			} else if(outranFriend) {
				ViralityLibItem outranVirality = ViralityLibrary.instance.GetByType(ViralityType.TYPE_LEVEL_OVERTAKE);
				string outranMessage = outranVirality.wallMessage;
				outranMessage = Regex.Replace(outranMessage, "{level.title}", levelData.levelLib.title);
				System.Action OKCallback = () => {
				};
				string postText = LocaleManager.instance.GetItem("request-confirm").Replace("{text}", outranMessage);
				WindowsManager.instance.ShowConfirm("Title", postText, OKCallback);
			}
		}
	}

	/// <summary>
	/// Both share callbacks hide loading and call OnSharingDone by name two seconds later.
	/// </summary>
	public void OnNotificationDone(string response) {
		WindowsManager.instance.HideLoading(true);
		Invoke("OnSharingDone", 2f);
	}

    public void onWallPostDone(string response) {
        WindowsManager.instance.HideLoading(true);
        Invoke("OnSharingDone", 2f);
    }

    /// <summary>
    /// Sets showNextLevel directly, without the under-construction check done in OnNextLevelClick,
    /// so OnClosed moves on whenever a next level exists.
    /// </summary>
    public void OnSharingDone() {
		showNextLevel = true;
        Close(false);
	}
    /// <summary>
    /// True only when an integration is current and the next level was requested.
    /// </summary>
    private bool AdvNextLevelConditions() {
        return IntegrationsManager.Instance.currentIntegration != null && showNextLevel;
    }

    /// <summary>
    /// First checks the rate-app prompt and the integration reward, then routes by priority: bonus
    /// trigger, auth trigger, rate-app map, tutorial map-on-victory, then the next level (or the
    /// same level on replay). The wall post goes through NetworkChecker only when moving on.
    /// Example: a next-level request with a null nextLevel falls to the last branch, which still
    /// posts and then shows the map unless bonus or auth apply.
    /// </summary>
    protected override void OnClosed() {
        base.OnClosed();

        MapUI.CheckNeedShowRateApp(levelData.levelLib.dotID);

        IntegrationsManager.Instance.TryGiveRewardForCurrentIntegration();

        if ((showNextLevel || AdvNextLevelConditions()) && nextLevel != null) {
            NetworkChecker.CheckConnection(MakeWallPost, null);
            if(NeedShowBonus()) {
                SceneManager.instance.ShowBonus(null);
            } else if (NeedShowAuth()) {
                Close(false);
                WindowsManager.instance.ShowAuth2(OnAuthDone, OnAuthDone, OnAuthDone);                    
            }
            else if (MapUI.NeedShowRateApp)
            {
                SceneManager.instance.ShowMap();
            }
            else if (levelData.tutorialLevel != null && levelData.tutorialLevel.tutorialData.gotoMapOnVictory)
            {
                SceneManager.instance.ShowMap();
            }
            else {
                SceneManager.instance.ShowLevel(nextLevel, new List<int>());
            }
        } else if(replayLevel) {
			if(NeedShowBonus()) {
				SceneManager.instance.ShowBonus(null);
			} else if (NeedShowAuth()) {
                Close(false);
                WindowsManager.instance.ShowAuth2(OnAuthDone, OnAuthDone, OnAuthDone);                
            }
            else if (MapUI.NeedShowRateApp)
            {
                SceneManager.instance.ShowMap();
            }
            else {
				SceneManager.instance.ShowLevel(levelData.levelLib, new List<int>());
			}
        } else {
            if (showNextLevel || AdvNextLevelConditions()) {
                if(nextLevel == null) {
                    NetworkChecker.CheckConnection(MakeWallPost, null);
                }
            }
            if(NeedShowBonus()) {
                SceneManager.instance.ShowBonus(null);
            } else if (NeedShowAuth()) {
                Close(false);
                WindowsManager.instance.ShowAuth2(OnAuthDone, OnAuthDone, OnAuthDone);                
            }  else {
                SceneManager.instance.ShowMap();                
            }      
        }
    }

	/// <summary>
	/// True only on a first win, with the bonus flag active and the bonus trigger enabled for
	/// exactly this level id.
	/// </summary>
	private bool NeedShowBonus() {
		return firstWin && UserData.instance.bulbulyatorActive && Controls.instance.bongTriggerEnabled && Controls.instance.bongTriggerLevel == levelData.levelLib.id;
	}

	/// <summary>
	/// True only on a first win by an unsynchronized player, with the auth trigger enabled for
	/// exactly this level id.
	/// </summary>
	private bool NeedShowAuth() {
		return firstWin && !SettingsManager.IsSynchronized && Controls.instance.authTriggerEnabled && Controls.instance.authTriggerLevel == levelData.levelLib.id;
	}

	/// <summary>
	/// Used for all three auth outcomes, so any result leads to the map.
	/// </summary>
	private void OnAuthDone() {
		SceneManager.instance.ShowMap();
	}

    /// <summary>
    /// Posts only when sharing is toggled on and the account is synchronized. Whichever panel
    /// ShowResult left active picks the message: best → first place, outrun → score overtake, level
    /// outrun → level overtake, none → plain completion. Each platform takes its own argument order
    /// in the string array; the Facebook first-place and overtake branches use FB.FeedShare, with
    /// the overtakes aimed at outrunFriendId.
    /// </summary>
    private void MakeWallPost() {
		Debug.Log("MakeVallPost toggle " + shareToggle.value);
        if (shareToggle.value && SettingsManager.IsSynchronized) {
            if(bestPanel.active) { //level_best
				Debug.Log("Level Win TYPE_LEVEL_FIRST_PLACE");
                ViralityLibItem levelBestViral = ViralityLibrary.instance.GetByType(ViralityType.TYPE_LEVEL_FIRST_PLACE);
                wallPicture = levelBestViral.wallPicture;
				string wallMessage = levelBestViral.wallMessage.Replace("{level}", levelData.levelLib.dotID.ToString());
                if (SettingsManager.IsPlatform(PlatformFB.name)) {
                    FB.FeedShare(string.Empty, new System.Uri(urlFB), string.Empty, LocaleManager.instance.GetItem(levelBestViral.windowTitle), wallMessage, new System.Uri(levelBestViral.wallPicture), string.Empty,
                        (IShareResult result) => {
                            Close(false);
                        }
                    );
                } else if (SettingsManager.IsPlatform("vk")) {
                    PlatformCurrent.WallPost(new string[] { wallMessage, urlVK, SettingsManager.GetId(), levelBestViral.wallPicture });
                } else if (SettingsManager.IsPlatform("ok")) {
                    PlatformCurrent.WallPost(new string[] { LocaleManager.instance.GetItem(levelBestViral.windowTitle), levelBestViral.wallPicture, wallMessage, urlOK });
                }
            } else if (outrunPanel.active) {
				Debug.Log("Level Win TYPE_SCORE_OVERTAKE");
                ViralityLibItem levelOvertakeViral = ViralityLibrary.instance.GetByType(ViralityType.TYPE_SCORE_OVERTAKE);
                wallPicture = levelOvertakeViral.wallPicture;
				string wallMessage = levelOvertakeViral.wallMessage.Replace("{level}", levelData.levelLib.dotID.ToString());
				Debug.Log(LocaleManager.instance.GetItem(levelOvertakeViral.windowTitle) + "   " + wallMessage);
				if (SettingsManager.IsPlatform(PlatformFB.name)) {
                    FB.FeedShare(outrunFriendId, new System.Uri(urlFB), string.Empty, LocaleManager.instance.GetItem(levelOvertakeViral.windowTitle), wallMessage, new System.Uri(levelOvertakeViral.wallPicture), string.Empty,
                        OnScoreOvertake
                    );
                } else if (SettingsManager.IsPlatform("vk")) {
                    PlatformCurrent.WallPost(new string[] { wallMessage, urlVK, outrunFriendId, levelOvertakeViral.wallPicture });
                } else if (SettingsManager.IsPlatform("ok")) {
                    // On ok, the score overtake switches to an ok-specific virality entry, posts
                    // nothing if that entry is missing, and uses its message without the {level}
                    // substitution.
                    levelOvertakeViral = ViralityLibrary.instance.GetByType(ViralityType.TYPE_SCORE_OVERTAKE_OK);
                    if(levelOvertakeViral != null) {
                        PlatformCurrent.WallPost(new string[] { LocaleManager.instance.GetItem(levelOvertakeViral.windowTitle), levelOvertakeViral.wallPicture, levelOvertakeViral.wallMessage, urlOK });
                    }
                }
            } else if (levelOutrunPanel.active) {
                Debug.Log("Level Win TYPE_LEVEL_OVERTAKE");
                ViralityLibItem levelOvertakeViral = ViralityLibrary.instance.GetByType(ViralityType.TYPE_LEVEL_OVERTAKE);
                wallPicture = levelOvertakeViral.wallPicture; 
                string wallMessage = levelOvertakeViral.wallMessage; 
				Debug.Log(LocaleManager.instance.GetItem(levelOvertakeViral.windowTitle) + "   " + wallMessage);
				if (SettingsManager.IsPlatform(PlatformFB.name)) {
                    FB.FeedShare(outrunFriendId, new System.Uri(urlFB), string.Empty, LocaleManager.instance.GetItem(levelOvertakeViral.windowTitle), wallMessage, new System.Uri(levelOvertakeViral.wallPicture), string.Empty,
                        OnLevelOvertake
                    );
                } else if (SettingsManager.IsPlatform("vk")) {
                    PlatformCurrent.WallPost(new string[] { wallMessage, urlVK, outrunFriendId, levelOvertakeViral.wallPicture });
                } else if (SettingsManager.IsPlatform("ok")) {
                    PlatformCurrent.WallPost(new string[] { LocaleManager.instance.GetItem(levelOvertakeViral.windowTitle), levelOvertakeViral.wallPicture, wallMessage, urlOK });
                }
            } else {
				Debug.Log("Level Win TYPE_LEVEL_COMPLETE");
                ViralityLibItem levelWinViral = ViralityLibrary.instance.GetByType(ViralityType.TYPE_LEVEL_COMPLETE);
                // When the level belongs to an integration, its localized title in quotes, with a
                // space on each side, goes before the dotID; for example, title Winter and dotID
                // 12 give ' "Winter" 12'.
                IntegrationLibItem integrationItem = IntegrationLibrary.instance.GetIntegrationByLevel(levelData.levelLib.id);
                string integrLocal = "";
                if (integrationItem!= null)
                {
                    integrLocal += string.Format(@"{0}""{1}""", " ", LocaleManager.instance.GetItem(integrationItem.title));
                    integrLocal += " ";
                }

                if (SettingsManager.IsPlatform(PlatformFB.name)) {
                    string wallMessage = levelWinViral.wallMessage.Replace("{level}", integrLocal + levelData.levelLib.dotID.ToString());
                    PlatformCurrent.WallPost(new string[] { "level", "me/thefairytale:complete", LocaleManager.instance.GetItem(levelWinViral.windowTitle).Replace("{level}", integrLocal + levelData.levelLib.dotID.ToString()), levelWinViral.wallPicture, wallMessage, "https://play.google.com/store/apps/details?id=com.garmerel.fairytale" }, () => { Close(false); });
                } else if (SettingsManager.IsPlatform("vk")) {
                    // The vk message fills the {dotID} placeholder, while the other platforms fill
                    // {level}.
                    string wallMessage = levelWinViral.wallMessage.Replace("{dotID}", integrLocal + levelData.levelLib.dotID.ToString());
                    PlatformCurrent.WallPost(new string[] { wallMessage, urlVK, SettingsManager.GetId(), levelWinViral.wallPicture });
                } else if (SettingsManager.IsPlatform("ok")) {
                    string wallMessage = levelWinViral.wallMessage.Replace("{level}", integrLocal + levelData.levelLib.dotID.ToString());
                    PlatformCurrent.WallPost(new string[] { LocaleManager.instance.GetItem(levelWinViral.windowTitle).Replace("{level}", integrLocal + levelData.levelLib.dotID.ToString()), levelWinViral.wallPicture, wallMessage, urlOK });
                }
            }
        }
    }

	/// <summary>
	/// A Facebook share counts as done when there is no error and the raw result is not the
	/// cancelled JSON; only then is the level-overtake post sent.
	/// </summary>
	private void OnLevelOvertake(IShareResult fbRes) {
        Debug.Log("--FBTEXT: " + fbRes.RawResult);
        if (fbRes.Error == null && fbRes.RawResult != "{\"cancelled\":true}") {
            PostOvertake("virality-level-overtake");
        } else {
            Debug.Log(fbRes.RawResult);
        }
    }

	private void OnScoreOvertake(IShareResult fbRes) {
        Debug.Log("--FBTEXT: " + fbRes.RawResult);
        // Same test as OnLevelOvertake, but the post uses the score-overtake title.
        if (fbRes.Error == null && fbRes.RawResult != "{\"cancelled\":true}") {
            PostOvertake("virality-score-overtake");
        } else {
            Debug.Log(fbRes.RawResult);
        }
    }

    /// <summary>
    /// Uses the outrun friend's first and last name; a friend missing from the local list gets an
    /// empty name.
    /// </summary>
    private void PostOvertake(string titleLocale) {
		Debug.Log("Posting overtake!");
        BaseFriendData friend = FriendsManager.GetBySocialId(outrunFriendId);
        string friendName = friend != null ? friend.FirstName + " " + friend.LastName : string.Empty;
        string friendMessage = LocaleManager.instance.GetItem(titleLocale).Replace("{name}", friendName);
        friendMessage = friendMessage.Replace("{level}", levelData.levelLib.dotID.ToString());
        // Uses the wallPicture stored earlier by MakeWallPost, and passes Close(false) as the
        // completion callback.
        PlatformCurrent.WallPost(new string[] { "friend", "me/thefairytale:overtaken", friendMessage, wallPicture, string.Empty, urlFB }, () => { Close(false); });
    }

    /// <summary>
    /// Also hides the three star objects, and Show turns them back on.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        starSmall.gameObject.SetActive(false);
        starMedium.gameObject.SetActive(false);
        starBig.gameObject.SetActive(false);
    }

    public override void Show()
    {
        base.Show();

        starSmall.gameObject.SetActive(true);
        starMedium.gameObject.SetActive(true);
        starBig.gameObject.SetActive(true);
    }
}

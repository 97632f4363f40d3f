/*
 * Represents one level entry in the integration window. SetLevelLib must be called before Start,
 * because Start reads the level record to show its map number and fill up to three stars from the
 * best star count. A level is playable when it is map number 1, when the level with the previous
 * id is on another global map, or when that previous level has statistics; otherwise the play
 * button is dimmed. Clicking a playable level starts it if the user has lives, or shows the
 * no-lives window with a sound if not. Clicking a locked level shows a localized lock alert.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class IntegrationLevelController : MonoBehaviour
{
    [SerializeField]
    private UISprite _starOne;
    [SerializeField]
    private UISprite _starTwo;
    [SerializeField]
    private UISprite _starThree;
    [SerializeField]
    private UIButton _playBtn;
    [SerializeField]
    private UISprite _playBtnBg;
    [SerializeField]
    private UILabel _levelNumber;

    private LevelLibItem _levelLib;
    private int _currentLevelId;
    private const string STAR_SPRITE_NAME = "pb_star_full";

    /// <summary>
    /// Half-transparent grey used for the dimmed play button.
    /// </summary>
    private Color32 offColor = new Color32(128, 128, 128, 128);

    void Start()
    {
        CheckStars();
        LoadLevelNumber();
    }

    private void LoadLevelNumber()
    {
        _levelNumber.text = _levelLib.dotID.ToString();
    }

    void Awake()
    {
        UIEventListener.Get(_playBtn.gameObject).onClick += OnPlayBtnClick;
    }

    void OnDestroy()
    {
        UIEventListener.Get(_playBtn.gameObject).onClick -= OnPlayBtnClick;
    }

	public void SetLevelLib(int levelId)
	{
	    _currentLevelId = levelId;
		_levelLib = LevelLibrary.instance.GetItem(levelId);

        // Called here so a locked level is dimmed as soon as it is bound, not only when clicked.
        CheckIfPreviousLevelIsFinished();
	}

	private void OnPlayBtnClick(GameObject btn)
	{
	    if (CheckIfPreviousLevelIsFinished())
	    {
	        if (UserData.instance.life.count > 0)
	        {
                Debug.Log("CLOSE ALL WINDOW from IntegrationLevelController");
                WindowsManager.instance.CloseAllOpened();
                SceneManager.instance.ShowLevel(_levelLib, new System.Collections.Generic.List<int>());
	        }
	        else
	        {
               WindowsManager.instance.ShowNoLives();
               AudioManager.instance.Play("end_energy", false, gameObject);
	        }
	    }
	    else
	    {
	        var text = LocaleManager.instance.GetItem("zone-lock-levels-alert");
	        // The placeholder is filled with the previous map number, so level 7 reads 6.
	        text = Regex.Replace(text, "{level.title}", (_levelLib.dotID - 1).ToString());
            WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("zone-lock-levels-title"), text, false, null);
        }
	}

    private void CheckStars()
    {
        // Star sprites are only ever set here, never cleared, so unearned stars keep the prefab's
        // sprites.
        var statistics = UserData.instance.levelStatistics.GetStatistics(_levelLib.id);
        if (statistics != null && statistics.bestStarCount >= 1)
        {
            _starOne.spriteName = STAR_SPRITE_NAME;
            if (statistics.bestStarCount >= 2)
            {
                _starTwo.spriteName = STAR_SPRITE_NAME;
                if (statistics.bestStarCount >= 3)
                {
                    _starThree.spriteName = STAR_SPRITE_NAME;
                }
            }
        }
    }

    /// <summary>
    /// The previous level is looked up by id minus one, not by map number. Dimming the play button
    /// is a side effect of a false result.
    /// </summary>
    private bool CheckIfPreviousLevelIsFinished()
    {
        if (_levelLib.dotID == 1)
        {
            return true;
        }

        var previousLevel = LevelLibrary.instance.GetItem(_currentLevelId - 1);

        if (_levelLib.globalMapID == previousLevel.globalMapID)
        {
            var statistics = UserData.instance.levelStatistics.GetStatistics(previousLevel.id);
            if (statistics == null)
            {
                _playBtnBg.color = offColor;
                _playBtn.hover = offColor;
                _playBtn.pressed = offColor;
                return false;
            }
        }

        return true;
    }
}

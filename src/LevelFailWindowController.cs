/*
 * Shows the lost-level window. Load spends one life, logs the loss with play stats, fills title,
 * description and goal rows (score first, then one per condition), may hide the replay button for
 * ad-type levels, opens the window and then may show an advertisement no more than once per 600
 * seconds, with the last showing stored in PlayerPrefs. Button handlers only set flags and close;
 * OnClosed reads the flags to replay the level, or reset the daily task and show the map, or open
 * the market. SetDailyQuestMode is meant to follow Load and overwrites the title.
 */
using System.Collections.Generic;
using ZalmeNex;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public class LevelFailWindowController : WindowController
{
    [SerializeField]
    GameObject closeBtn;
    [SerializeField]
    GameObject replayBtn;

    [SerializeField]
    GameObject goalsContent;
    [SerializeField]
    GameObject conditionItemPrefab;
    [SerializeField]
    UILabel recordLabel;
    [SerializeField]
    UILabel titleLabel;
    [SerializeField]
    UIGrid conditions;
    [SerializeField]
    UILabel description;

    /// <summary>
    /// Read in OnClosed in the order replay, close, market; the first set flag wins.
    /// </summary>
    bool isReplay;
    bool isClose;
    bool isMarket;

    /// <summary>
    /// Timestamp of the last advertisement, stored under "LastAdvShowed"; PlayerPrefs.GetInt
    /// returns 0 when the key is missing, which CheckCanShowAdv treats as never shown.
    /// </summary>
    private int _LastAdvShowed;
    private List<int> startBoost;
    
    private const int SECONDS_TO_SHOW_NEW_ADV = 600 ;

    protected override void Start()
    {
        AudioManager.instance.RemoveMusic("level");
        AudioManager.instance.PlayLooped("lose_theme_1_1", true, gameObject);
        base.Start();

        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(replayBtn).onPress += OnReplayClick;
    }

    public void Load(LevelData levelData)
    {
        _LastAdvShowed = PlayerPrefs.GetInt("LastAdvShowed");
        // A life is taken on every loss, before the loss is logged.
        UserData.instance.life.ChangeCount(-1);

        // Whole seconds since the level started, truncated toward zero.
        int timeInSeconds = (int)(Time.realtimeSinceStartup - PlayPanel.levelTimeStart);
        LogTable.AddTransactionLevel(levelData.levelLib.id,
                                        levelData.useBoost,
                                        levelData.useTurns,
                                        levelData.turnsCount,
                                        LogTable.TransactionType.LEVEL_LOSING,
                                        levelData.levelLib.GetCompleteStarsCount(levelData.score),
                                        levelData.score,
                                        timeInSeconds,
                                        PlayPanel.match3Self,
                                        PlayPanel.match3All,
                                        true);

        // The localized title's {level} placeholder is replaced by the level's dotID.
        titleLabel.text = LocaleManager.instance.GetItem("level-title").Replace("{level}", levelData.levelLib.dotID.ToString());
        description.text = LocaleManager.instance.GetItem("window-level-lost-desc");

        if (levelData.levelLib.conditions.allConditions.Count < 3)
        {
            conditions.gameObject.transform.localPosition += Vector3.down * 50.0f;
        }

        GameObject conditionItemObj = PrefabHelper.InstantiatePrefab("Windows/LevelConditionItem", conditions.gameObject, true);
        LevelConditionItemController conditionItem = conditionItemObj.GetComponent<LevelConditionItemController>();
        conditionItem.Load(null, levelData);
        // Unlike the win window, each row is also added to the grid through AddChild before
        // Reposition.
        conditions.AddChild(conditionItem.transform);

        foreach (BaseLevelCondition c in levelData.levelLib.conditions.allConditions)
        {
            conditionItemObj = PrefabHelper.InstantiatePrefab("Windows/LevelConditionItem", conditions.gameObject, true);
            conditionItem = conditionItemObj.GetComponent<LevelConditionItemController>();
            conditionItem.Load(c, levelData);
            conditions.AddChild(conditionItem.transform);
        }
        Reposition();
        if (levelData.levelLib.isAdvType) 
        {
            // For ad-type levels, replay is hidden and close is centered at x 0 when there is no
            // current integration, its remaining time is not positive, or a reward can be given.
            if (IntegrationsManager.Instance.currentIntegration == null ||
                !(IntegrationController.Instance.GetTimeToEndIntegration(IntegrationsManager.Instance.currentIntegration.integrationId) > 0) ||
                IntegrationsManager.Instance.CanGiveReward()) 
            {
                replayBtn.SetActive(false);
                closeBtn.transform.localPosition = new Vector3(0, closeBtn.transform.localPosition.y, closeBtn.transform.localPosition.z);
                
            }
        }

        Open(true);
        var isReady = AdvertisementManager.Instance.CheckReadyFlag();
        // An ad needs all three: a ready ad, the cooldown passed and a network; the timestamp is
        // saved before the ad is shown.
        if (isReady && CheckCanShowAdv() && DeviceInfo.IsNetworkAvailable())
        {
            _LastAdvShowed = PFExtension.GetTimestamp();
            PlayerPrefs.SetInt("LastAdvShowed", _LastAdvShowed);
            AdvertisementManager.Instance.ShowAdvertisement();
        }

    }

    /// <summary>
    /// Replaces the title set in Load, so call it after Load; taskNum 0 shows 1.
    /// </summary>
    public void SetDailyQuestMode(int taskNum)
    {
        titleLabel.text = LocaleManager.instance.GetItem("window_task_title") + " " + (1 + taskNum);
    }

    private bool CheckCanShowAdv()
    {
        if (_LastAdvShowed <= 0) return true;
        // Example: last shown at 1000, now 1300 gives 600 - 300 = 300 left, so false; now 1700
        // gives -100, clamped to 0, so true.
        var diferenceTime = SECONDS_TO_SHOW_NEW_ADV - (PFExtension.GetTimestamp() - _LastAdvShowed);
        var remainedTime = Mathf.Max(0, diferenceTime);
        if (remainedTime == 0) return true;
        return false;
    }

    void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (!isPressed)
        {
            return;
        }
        Close(false);
        isClose = true;
    }

    void OnReplayClick(GameObject btn, bool isPressed)
    {
        if (!isPressed)
        {
            return;
        }

        // Replay starts with an empty boost list.
        startBoost = new List<int>();

        // With no lives left the press falls back to closing, so OnClosed goes to the map instead.
        isReplay = UserData.instance.life.count > 0;
        isClose = !isReplay;
        Close(false);

    }

    protected override void OnClosed()
    {
        base.OnClosed();

        if (isReplay)
        {
            // Replay returns early, so the daily task number is kept for the new attempt.
            PlayPanel.instance.Replay(startBoost);
            return;
        }

        if (isClose)
        {
            // Leaving to the map drops the current daily task.
            DailyBonus.Instance.ResetCurrentTaskNumber();
            SceneManager.instance.ShowMap();
            return;
        }

        if (isMarket)
        {
            WindowsManager.instance.ShowMarket(0, null);
            return;
        }
    }





}

/*
 * Builds the window for one integration event. Init selects the integration by its text id through
 * IntegrationsManager, then fills the title, zone sprite, star counter, boost-drop grid and one
 * level entry per zone level, and hooks up the info button. The star total is summed before the
 * counter block is filled, so CountFinishedLevelsAndStars has to run before
 * FillStarsAndPillowsBlock. Start begins a once-per-second countdown that raises onTimeEnd when
 * time runs out. It also scrolls the level list toward the first level the player has no
 * statistics for. Start reads levelsList, so Init needs to have run before it.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;
using UnityEngine;

public class CurrentIntegrationWindowController : MonoBehaviour
{
    [SerializeField]
    private UILabel _rewardTitle;
    [SerializeField]
    private UILabel _starsCounter;
    [SerializeField]
    private UILabel _starsNeedCounter;
    [SerializeField]
    private UILabel _integrationLabel;
    [SerializeField]
    private UISprite _zoneSprite;
    [SerializeField]
    private GameObject _integrationLevelPrefab;
    [SerializeField]
    private UIGrid _levelsGrid;
    [SerializeField]
    private GameObject _integrationDropPrefab;
    [SerializeField]
    private UIGrid _dropGrid;
    [SerializeField]
    public GameObject _closeBtn;
    [SerializeField]
    private UILabel _timerLabel;
    [SerializeField]
    private GameObject _infoBtn;
    [SerializeField]
    private GameObject _infoPanel;
    [SerializeField]
    private GameObject itemPrototype;
    [SerializeField]
    private UIScrollView scrollView;
    [SerializeField]
    private UILabel _titleLabel;

    /// <summary>
    /// Raised by UpdateTimer once the remaining time is zero or below; at that point the countdown
    /// stops rescheduling itself.
    /// </summary>
    public Action onTimeEnd;

    /// <summary>
    /// Level ids of the integration's zone, in the order the library returns them. Init sets it;
    /// the counting, grid and scroll steps read it.
    /// </summary>
    private List<int> levelsList = new List<int>();
    private int startLevel;
    private int offsetLevel;
    private int finishedLevels;
    /// <summary>
    /// Sum of best star counts over the zone levels that have statistics.
    /// CountFinishedLevelsAndStars fills it and FillStarsAndPillowsBlock shows it.
    /// </summary>
    private int collectedStars;
    private int currentPage = 1;
    private double totalPages;
    private int maxLevelsOnPage;
    private List<GameObject> currentLevels = new List<GameObject>();
    private const string GREEN_COLOR = "[1af94b]{0}[-]/{1}";

    private WindowIntegrationInfoPanel infoPanel;

    /// <summary>
    /// Unsubscribing happens only when Init reached the info panel lookup, which is also the point
    /// at which Init adds the click handler.
    /// </summary>
    private void OnDestroy()
    {
        if (infoPanel != null)
        {
            infoPanel.RemoveListner();
            UIEventListener.Get(_infoBtn).onClick -= OnInfoBtnClick;
        }
    }

    IntegrationLibItem currentIntegration;
    string integrationTextId;

    public void Init(string integrationTextId, string orientation)
    {
        this.integrationTextId = integrationTextId;
        // The manager's current integration is set first, so the following lines can read it back
        // from IntegrationsManager.
        IntegrationsManager.Instance.SetCurrentIntegration(integrationTextId);
        currentIntegration = IntegrationsManager.Instance.currentIntegration;

        _titleLabel.text = currentIntegration.title;
        //get level list from zone
        _zoneSprite.spriteName = integrationTextId;
        Debug.Log(_zoneSprite.spriteName);
        levelsList = IntegrationLibrary.instance.GetZoneLevels(IntegrationsManager.Instance.currentIntegration.zoneId);
        _integrationLabel.text = LocaleManager.instance.GetItem(IntegrationsManager.Instance.currentIntegration.title);
        _rewardTitle.text = LocaleManager.instance.GetItem("window-integration-reward");
        CountFinishedLevelsAndStars();
        FillStarsAndPillowsBlock();
        FillDropGrid();
        FillLevelGrid(_integrationLevelPrefab);
        infoPanel = _infoPanel.GetComponent<WindowIntegrationInfoPanel>();
        infoPanel.load();
        UIEventListener.Get(_infoBtn).onClick += OnInfoBtnClick;
    }

    /// <summary>
    /// Reads the remaining seconds. While they are positive, it shows them and schedules itself
    /// again one second later through this.Invoke(1, UpdateTimer). At zero or below it stops and
    /// raises onTimeEnd if anything is subscribed.
    /// </summary>
    void UpdateTimer()
    {
        var secondsBeforeEnd = IntegrationController.Instance.GetTimeToEndIntegration(integrationTextId);
        if (secondsBeforeEnd > 0)
        {
            // Convert.ToInt32 rounds the fractional seconds to the nearest whole number, so for
            // example 59.6 is shown as 60.
            _timerLabel.text = PFExtension.SecondsToTimeWithConsideringDays(Convert.ToInt32(secondsBeforeEnd));
            this.Invoke(1, UpdateTimer);
        }
        else
        {
            if (onTimeEnd != null) { onTimeEnd.Invoke(); }
        }
    }

    private void OnInfoBtnClick(GameObject btn)
    {
        _infoPanel.SetActive(true);
    }

    /// <summary>
    /// Creates one entry per zone level under the levels grid and gives each its level id. The grid
    /// is laid out once, after all entries are added.
    /// </summary>
    private void FillLevelGrid(GameObject prefab)
    {
        for(int i = 0; i<levelsList.Count; i++)
        {
            GameObject newLevel = PrefabHelper.InstantiatePrefab(itemPrototype, _levelsGrid.gameObject, true);
            IntegrationLevelController level = newLevel.GetComponent<IntegrationLevelController>();
            level.SetLevelLib(levelsList[i]);
        }
        _levelsGrid.Reposition();
    }

    /// <summary>
    /// Levels without statistics add nothing, so a zone with no played levels gives a total of
    /// zero.
    /// </summary>
    private void CountFinishedLevelsAndStars()
    {
        foreach (var level in levelsList)
        {
            var statistics = UserData.instance.levelStatistics.GetStatistics(level);
            if (statistics != null)
            {
                collectedStars += statistics.bestStarCount;
            }
        }
    }

    private void FillDropGrid()
    {
        // Only boost drops get an icon and count entry; other drop types are passed over.
        foreach (BaseDropItem drop in IntegrationsManager.Instance.currentIntegration.drops.items)
        {
            if (drop is BoostDropItem)
            {
                var boostDrop = (drop as BoostDropItem);
                var boostLib = BoostLibrary.instance.GetItem(boostDrop.libItem);
                // Passing false places the entry relative to the grid rather than keeping its
                // world position, and its scale is then reset to one.
                var dropItem = (GameObject)Instantiate(_integrationDropPrefab, _dropGrid.transform, false);
                dropItem.transform.localScale = Vector3.one;
                dropItem.GetComponentInChildren<UISprite>().spriteName = boostLib.getSpriteName();
                dropItem.GetComponentInChildren<UILabel>().text = (drop as BoostDropItem).count.ToString();
            }
        }
    }

    /// <summary>
    /// Returns the map number (dotID) of the first zone level that has no statistics. When every
    /// level has statistics, it falls back to the last level's number. With an empty levelsList the
    /// fallback index is -1 and the list access throws.
    /// </summary>
    private int GetCurrentLevel()
    {
        foreach (var level in levelsList)
        {
            var statistics = UserData.instance.levelStatistics.GetStatistics(level);
            if (statistics == null)
            {
                return LevelLibrary.instance.GetItem(level).dotID;
            }
        }

        return LevelLibrary.instance.GetItem(levelsList[levelsList.Count - 1]).dotID;
    }

    private void FillStarsAndPillowsBlock()
    {
        _starsCounter.text = collectedStars.ToString();
        // The target shown is the integration's stars field, prefixed with a slash so the two
        // labels read as collected/needed.
        _starsNeedCounter.text = "/" + IntegrationsManager.Instance.currentIntegration.stars.ToString();
    }

    private void Start()
    {
        UpdateTimer();
        
        Vector3 scrollStartPos = scrollView.transform.position;
        int currentLevel = GetCurrentLevel();
        // Levels 1 and 2 need no scrolling. The y of the move adds 112 per level past the second,
        // so dotID 5 adds 112 * 3 = 336.
        if (currentLevel > 2)
        {
            scrollView.MoveRelative(new Vector3(scrollStartPos.x, scrollStartPos.y+112*(currentLevel-2), scrollStartPos.z));
        }
        UIEventListener.Get(_infoBtn).onClick += OnInfoBtnClick;
    }


}

/*
 * Shows the win window after a daily task level. Load first grants the task reward and resets the
 * current task number, then fills the title and description, builds a grid of goal rows (a score
 * row first, then one row per level condition) and starts a coroutine that waits some frames,
 * repositions and opens the window. Once the window is open, a second coroutine waits two frames
 * and plays star animations, one per earned star, with later stars delayed through Invoke.
 * Pressing next closes the window and shows the map, and Hide and Show also switch the star
 * objects off and on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

using System;

public class DailyTaskLevelWinWindowController : WindowController
{
    /// <summary>
    /// Set in Load; ShowStars reads its score after opening, so Load must run before the window
    /// opens.
    /// </summary>
    protected LevelData levelData;

    [SerializeField]
    protected GameObject nextBtn;

    [SerializeField]
    UILabel titleLabel;
    [SerializeField]
    UILabel description;
    [SerializeField]
    UIGrid conditions;
    [SerializeField]
    GameObject winPanel;
    [SerializeField]
    protected Animator starSmall;
    [SerializeField]
    protected Animator starMedium;
    [SerializeField]
    protected Animator starBig;

    protected override void Start()
    {
        base.Start();

        AudioManager.instance.RemoveMusic("level");
        AudioManager.instance.PlayLooped("win_theme_1_1", true, gameObject);

        // onPress fires on both press and release; the handler only acts on the press.
        UIEventListener.Get(nextBtn).onPress += OnNextButtonClick;
    }

    public void Load(LevelData lvlData, int taskNum)
    {
        // Runs on every Load call, before any UI setup, so each call gives the task reward.
        CompleteTask();

        levelData = lvlData;
        // taskNum counts from zero: taskNum 0 shows the localized title followed by 1.
        titleLabel.text = LocaleManager.instance.GetItem("window_task_title") + " " + (1 + taskNum);
        description.text = LocaleManager.instance.GetItem("window-level-win-desc-base");

        StartCoroutine(LoadCoroutine());

        // With fewer than three conditions the grid is moved 50 units down.
        if (levelData.levelLib.conditions.allConditions.Count < 3)
        {
            conditions.gameObject.transform.localPosition += Vector3.down * 50.0f;
        }

        // A null condition makes LevelConditionItemController render the score goal row.
        GameObject conditionItemObj = PrefabHelper.InstantiatePrefab("Windows/LevelConditionItem", conditions.gameObject, true);
        LevelConditionItemController conditionItem = conditionItemObj.GetComponent<LevelConditionItemController>();
        conditionItem.Load(null, levelData);

        foreach (BaseLevelCondition c in levelData.levelLib.conditions.allConditions)
        {
            conditionItemObj = PrefabHelper.InstantiatePrefab("Windows/LevelConditionItem", conditions.gameObject, true);
            conditionItem = conditionItemObj.GetComponent<LevelConditionItemController>();
            conditionItem.Load(c, levelData);
        }

        winPanel.SetActive(true);
    }

    void CompleteTask()
    {
        DailyBonus.Instance.GiveTaskReward();
        DailyBonus.Instance.ResetCurrentTaskNumber();
    }

    protected void OnNextButtonClick(GameObject btn, bool isPressed)
    {
        if (!isPressed)
        {
            return;
        }
        Close(false);
        SceneManager.instance.ShowMap();
    }

    IEnumerator LoadCoroutine()
    {
        // Load starts this coroutine before it creates the condition rows, so these waits let
        // Reposition run after every row exists.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Reposition();

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Open(true);
    }

    protected override void OnOpened()
    {
        base.OnOpened();

        StartCoroutine(OpenedCoroutine());
    }

    IEnumerator OpenedCoroutine()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ShowStars();
    }

    protected void ShowStars()
    {
        // Star count comes from the level's own thresholds applied to the final score.
        int starNum = levelData.levelLib.GetCompleteStarsCount(levelData.score);

        // The checks add up: with 3 stars, sounds play at 0.3, 0.5 and 0.7 s while the small,
        // medium and big animations start at 0, 1 and 2 s.
        if (starNum >= 1)
        {
            AudioManager.instance.PlayDelayed("star_end_level", false, 0.3f, gameObject);
            starSmall.SetBool("isStar", true);
        }

        if (starNum >= 2)
        {
            AudioManager.instance.PlayDelayed("star_end_level", false, 0.5f, gameObject);
            // Invoke looks the method up by name, so renaming ActivateMediumStar or
            // ActivateBigStar stops the star without any compile error.
            Invoke("ActivateMediumStar", 1.0f);
        }

        if (starNum >= 3)
        {
            AudioManager.instance.PlayDelayed("star_end_level", false, 0.7f, gameObject);
            Invoke("ActivateBigStar", 2.0f);
        }
    }

    void ActivateMediumStar()
    {
        starMedium.SetBool("isStar", true);
    }

    void ActivateBigStar()
    {
        starBig.SetBool("isStar", true);
    }

    public override void Hide()
    {
        base.Hide();

        // Star objects are switched off and on together with the window so they follow its
        // visibility.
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

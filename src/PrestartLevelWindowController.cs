/*
 * A brief pre-level goals window. Load pauses play, builds the goal items and schedules opening
 * after a 1f delay; the window then closes itself after 2f or when tapped. Closing removes all
 * windows, re-enables dragging and resumes play, and OnClosed then runs the callback once and asks
 * the Level object to show its tutorial. The goals are the first score threshold followed by each
 * level condition, laid out in rows of three.
 */
using Assets.Game.Scripts.SocialNetworking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PrestartLevelWindowController : WindowController
{
    [SerializeField]
    private GameObject goalsContent;
    [SerializeField]
    private GameObject conditionItemPrefab;
    [SerializeField]
    private LevelData level;
    private Action callback;
    private int conditionSize;
    private UILabel conditionLabel;

    protected override void Start()
    {
        // A click on the window's own object closes it early through the same path as the timer.
        UIEventListener.Get(gameObject).onClick += OnCloseCallback;
        showHider = true;
        base.Start();
    }

    private void OnCloseCallback(GameObject btn)
    {
        InvokeClose();
    }

    protected void OnDestroy()
	{
		SceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
	}

	public void Load(LevelData level, Action callback = null)
    {
        this.level = level;
        this.callback = callback;
		LoadConditions();
        PlayPanel.instance.Pause();
        this.Invoke(1f, OpenInvoke);
    }

	private void LoadConditions()
	{
        LoadScoreCondition();
        LoadMainCondition();
    }

    private void LoadScoreCondition()
    {
        // Only the first grading threshold is shown as the score goal, in the top-left slot at (0,
        // 85).
        string value = level.levelLib.gradingPoints[0].ToString();
        CreateCondition("ico_condition_01", value, new Vector3(0, 85), 60);
        conditionSize = 125;
    }

    private void LoadMainCondition()
    {
        string sprite = string.Empty;
        // Layout trace: the score sits at x 0 and conditions start at x 120; after the second
        // condition countInRoll reaches 3, so the third goes to (0, -35) and the rows continue in
        // threes.
        float posY = 85;
        float posX = 120;
        int countInRoll = 1;

        foreach (BaseLevelCondition condition in level.levelLib.conditions.allConditions)
        {
            string value = condition.GetTotalCount().ToString();
            sprite = condition.GetSpriteName(level.levelLib);
            // Some condition types take their displayed count from level data instead of
            // GetTotalCount; any other type keeps the total count.
            if (condition.type == 2)
            {
                value = level.cells.shellCount.ToString();
            }
            else if (condition.type == 8)
            {
                value = level.goodMechanicsConditionData.GoalCount.ToString();
            }
            else if (condition.type == 9)
            {
                value = level.badMechanicsConditionData.GoalCount.ToString();
            }
            else if (condition.type == 10)
            {
                value = level.mouseMechanicsConditionData.GoalCount.ToString();
            }
            else if (condition.type == 11)
            {
                value = level.ivyMechanicsConditionData.GoalCount.ToString();
            }
            else if (condition.type == 14)
            {
                value = condition.value.ToString();
            }
            else if (condition.type == 15)
            {
                value = level.GetPearlTotalCount().ToString();
            }
            CreateCondition(sprite, value, new Vector3(posX, posY, 0), 60);
            posX += 120;
            countInRoll++;

            if (countInRoll % 3 == 0)
            {
                posX = 0;
                posY -= 120;
            }
        }
    }

    private void CreateCondition(string spriteName, string labelText, Vector3 pos)
    {
        GameObject item = NGUITools.AddChild(goalsContent, conditionItemPrefab);
        item.transform.localPosition = pos;
        UISprite sprite = item.transform.Find("Sprite").GetComponent<UISprite>();
        sprite.spriteName = spriteName;
        UILabel label = item.transform.Find("Label").GetComponent<UILabel>();
        label.text = labelText;
    }

    private void CreateCondition(string spriteName, string labelText, Vector3 pos, int labelFontSize)
    {
        GameObject item = NGUITools.AddChild(goalsContent, conditionItemPrefab);
        item.transform.localPosition = pos;
        // The prefab's sprite and label sit under its first child; the last label created is kept
        // so UpdateOrientation can resize its font.
        UISprite sprite = item.transform.GetChild(0).Find("Sprite").GetComponent<UISprite>();
        sprite.spriteName = spriteName;
        UILabel label = item.transform.GetChild(0).Find("Label").GetComponent<UILabel>();
        label.text = labelText;
        label.fontSize = labelFontSize;
        conditionLabel = label;
    }

    private void OpenInvoke()
    {
        Open();
        // The window stays up for 2f before closing itself.
        this.Invoke(2f, InvokeClose);
    }

    private void InvokeClose()
    {
        // Clears every open window and restores dragging and play before closing this one.
        WindowsManager.instance.RemoveAllWindow();
        LevelUI.onDrag = true;
        PlayPanel.instance.Resume();
        Close();
    }


	private IEnumerator LoadCoroutine()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		Open();
	}
    
	private void UpdateOrientation(ScreenOrientation newOrientation)
	{   
        ResizeBackground();

        // Portrait uses font size 30 for the kept condition label, against 45 in landscape.
        if (newOrientation == ScreenOrientation.Portrait || newOrientation == ScreenOrientation.PortraitUpsideDown)
        {
            conditionLabel.fontSize = 30;
        }
        else
        {
            conditionLabel.fontSize = 45;
        }

    }

	private void ResizeBackground()
	{
        Vector3 rightSize = NGUIMath.CalculateRelativeWidgetBounds(GetBody().transform.Find("Right - Anchor")).size;
        int maxHeight = (int)rightSize.y;
        background.height = (int)((maxHeight + 50) / background.transform.localScale.y);
    }

    protected void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Close();
        }
    }

    protected override void OnClosed()
    {
        base.OnClosed();
        // The callback is cleared after one call so a later OnClosed cannot repeat it.
        if (callback != null)
        {
            callback();
            callback = null;
        }
        ShowTutorialAfterWindowClose();
    }

    private void ShowTutorialAfterWindowClose()
    {
        GameObject levelObj = GameObject.Find("Level");
        if (levelObj == null)
        {
            return;
        }
        // DontRequireReceiver lets the message go unanswered without an error when Level has no
        // ShowTutorial method.
        levelObj.SendMessage("ShowTutorial", SendMessageOptions.DontRequireReceiver);
    }
}

/*
 * Runs a scripted boost tutorial on top of TutorialLevel. After ShowDialog it highlights the first
 * boost and redirects the boost window's buy button so that one boost is granted. It then asks the
 * player to use that boost and finishes on the next cell hit. Each step is a click callback that
 * unsubscribes itself and subscribes the next one, while currentTutorialStep walks through
 * tutorialData.steps. Screen rotation and the static TutorialHint settings are pinned in Awake and
 * restored in OnDestroy and OnFinish.
 */
using System;


using UnityEngine;

public class BoostsTutorialLevel : TutorialLevel
{
    public BoostItemController boost;
    private readonly float TIME_BEFORE_CLOSING = 2f;
    private UIPanel boostPanel;
    private TutorialNGUIArrowController nguiArrow;

    /// <summary>
    /// Rotation is locked, and hints are made to ignore taps and fade almost at once, before
    /// base.Awake runs.
    /// </summary>
    protected override void Awake()
    {
        SetAutoRotation(false);
        SetupTutorialHint();

        base.Awake();
    }

    void Start()
    {
        LevelUI.instance.SetBoostsActive(true);

        // The first boost comes from the portrait panel when it has any; otherwise the landscape
        // list is indexed at 0 and must hold at least one.
        boost = (LevelUI.instance.PortraitBoostsPanel.BoostsObjects.Count > 0) 
                ? LevelUI.instance.PortraitBoostsPanel.BoostsObjects[0] 
                : LevelUI.instance.LandscapeBoostsPanel.BoostsObjects[0];
        boost.SetupForTutorial();

        LevelUI.instance.HideBoosts();
    }

    void OnDestroy()
    {
        ResetTutorialHint();
        SetAutoRotation(true);
    }

    public override void ShowDialog()
    {
        this.Invoke(3f, HightlightBoost);
    }

    /// <summary>
    /// Runs 3 s after ShowDialog. Step n is shown here and the index moves to n+1, which
    /// OnMarketClick shows without advancing; OnSecondBoostClick then advances to n+2. The UIPanel
    /// at depth 100 lets the boost draw above the blind.
    /// </summary>
    public void HightlightBoost()
    {
        LevelUI.instance.ShowBoosts();

        TutorialHint.Show(tutorialData.steps[currentTutorialStep], GameObject.Find("Panel"));
        currentTutorialStep++;

        boostPanel = boost.gameObject.AddComponent<UIPanel>();
        boostPanel.depth = 100;
        boost.afterPlusWidget.depth = 10;
        boost.plusWidget.depth = 9;
        RefreshNGUIHack(boostPanel.gameObject);

        boost.clickCallback += OnFirstBoostClick;

        nguiArrow = TutorialNGUIArrowController.Create(boost.gameObject.name);
    }

    private void OnFirstBoostClick(BoostItemController item)
    {
        LevelUI.instance.SetBoostsEnabled(false);

		GameObject button = UnityEngine.Object.FindObjectOfType<AskBoostWindowView>().BuyPanel.ButtonObject;
        
		// Plain assignment replaces every existing click handler of the buy button, so buying
		// becomes a grant of one boost. OnMarketClick is appended below with += and so runs after
		// it.
		UIEventListener.Get(button).onClick = (GameObject btn) => 
		{
			boost.playerCount = 1;
            AudioManager.instance.Play("buy");
			PlayPanel.instance.OnBoostClick(boost);
            UnityEngine.Object.FindObjectOfType<AskBoostWindowController>().Close(false);
        };

		// Raising every widget under the button by 100 keeps it above the blind, which is moved
		// beside it at depth 100.
		Array.ForEach(button.GetComponentsInChildren<UIWidget>(), (UIWidget f) =>
		{
			f.depth += 100;
		});
				
		TutorialHint.instance.Blind.GetComponent<UIWidget>().depth = 100;
		TutorialHint.instance.Blind.transform.SetParent(button.transform.parent);
        RefreshNGUIHack(TutorialHint.instance.Blind);

        boost.clickCallback -= OnFirstBoostClick;
		UIEventListener.Get(button).onClick += OnMarketClick;

		TutorialNGUIArrowController.Remove(nguiArrow);
	}

    private void OnMarketClick(GameObject btn)
    {
        LevelUI.instance.ShowBoosts();

        TutorialHint.Show(tutorialData.steps[currentTutorialStep],GameObject.Find("Panel"));
        UnityEngine.Object.FindObjectOfType<BoostsPanelController>().UnactiveAll();
        PlayPanel.instance.Resume();
        RefreshNGUIHack(boost.gameObject);
        boost.CountLabel.depth = 105;

        boost.clickCallback += OnSecondBoostClick;

        nguiArrow = TutorialNGUIArrowController.Create(boost.gameObject.name);
        // Clearing tweenTarget and hiding the plus parts leaves only the count visible;
        // RestoreBoostRenderSettings puts them back.
        boost.GetComponent<UIButton>().tweenTarget = null;
        boost.afterPlus.SetActive(false);
        boost.plus.SetActive(false);
    }

    private void OnSecondBoostClick(BoostItemController item)
    {
        LevelUI.instance.HideBoosts();
        LevelUI.instance.SetBoostsEnabled(false);
        Destroy(TutorialHint.instance.Blind);
        currentTutorialStep++;
        TutorialHint.Show(tutorialData.steps[currentTutorialStep]);

        // The tutorial ends on the first cell hit after the boost is used.
        PlayPanel.instance.onHitCell += OnFinish;

        boost.clickCallback -= OnSecondBoostClick;

        TutorialNGUIArrowController.Remove(nguiArrow);
    }

    public void OnFinish()
    {
        PlayPanel.instance.onHitCell -= OnFinish;
        ResetTutorialHint();

        // Waits TIME_BEFORE_CLOSING (2 s) so the last hint stays on screen before cleanup.
        this.Invoke(TIME_BEFORE_CLOSING, () =>
        {
            Destroy(TutorialHint.instance.Blind);
            instance.tutorialComplete = true;
            TutorialHint.instance.Hide();
            LevelUI.instance.ShowBoosts();
            instance = null;
            RestoreBoostRenderSettings();
            SetAutoRotation(true);
        });
    }

    private void SetupTutorialHint()
    {
        TutorialHint.ignoreTouch = true;
        TutorialHint.decrementAlphaCoeficient = 1000f;
        TutorialHint.hideTime = float.MaxValue;
    }

    private void ResetTutorialHint()
    {
        TutorialHint.ignoreTouch = false;
        TutorialHint.decrementAlphaCoeficient = 0.1f;
        TutorialHint.hideTime = 2.5f;
    }

    private void SetAutoRotation(bool value)
    {
		if (!value)
		{
            // Writing the current orientation back pins the screen to it, which turns
            // auto-rotation off until SetAutoRotation(true).
            Screen.orientation = Screen.orientation;
		}
		else
		{
			Screen.orientation = ScreenOrientation.AutoRotation;
		}
    }

    /// <summary>
    /// Deactivating and reactivating makes NGUI re-register the widgets, so new panels and depths
    /// take effect.
    /// </summary>
    private void RefreshNGUIHack(GameObject nguiGameObject)
    {
        nguiGameObject.SetActive(false);
        nguiGameObject.SetActive(true);
    }

    private void RestoreBoostRenderSettings()
    {
        // Removes the panel added in HightlightBoost and restores depths 6, 5 and 4. Destroy is
        // deferred to the end of the frame, so boostPanel.gameObject is still usable below.
        Destroy(boostPanel.GetComponent<UIPanel>());
        boost.afterPlusWidget.depth = 6;
        boost.plusWidget.depth = 5;
        boost.CountLabel.depth = 4;
        boost.afterPlus.SetActive(true);
        boost.GetComponent<UIButton>().tweenTarget = boost.transform.GetChild(0).gameObject;
        boost.UpdateCount();
        RefreshNGUIHack(boostPanel.gameObject);
    }
}

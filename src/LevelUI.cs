/*
 * Keeps paired portrait and landscape UI roots, condition panels and boost panels, applying each
 * boost change to both so they stay in step whichever is shown. Awake publishes the static
 * instance. Start plays a sound, then either shows the prestart window after a frame or, when the
 * current level is 1, clears windows and resumes play. Orientation changes refresh every condition
 * count, hide the previous root and activate the one matching the screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class LevelUI : BaseUI 
{
    [SerializeField]
    private GameObject landscapeUI;

    [SerializeField]
    private GameObject portraitUI;

    [SerializeField]
    private ConditionsPanelController landscapeConditionPanel;

    [SerializeField]
    private ConditionsPanelController portraitConditionPanel;

	[SerializeField]
	private BoostsPanelController landscapeBoostsPanel;
	
	[SerializeField]
	private BoostsPanelController portraitBoostsPanel;

    private GameObject currentUI;

    public BoostsPanelController LandscapeBoostsPanel
    {
        get { return landscapeBoostsPanel; }
    }

    public BoostsPanelController PortraitBoostsPanel
    {
        get { return portraitBoostsPanel; }
    }

    /// <summary>
    /// False while the prestart window is pending, true when level 1 resumes play directly.
    /// </summary>
    public static bool onDrag = false;
    public static LevelUI instance = null;
    protected override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public void SetBoostsActive(bool value)
    {
        PortraitBoostsPanel.gameObject.SetActive(value);
        LandscapeBoostsPanel.gameObject.SetActive(value);
    }

    public void HideBoosts()
    {
        SetBoostsColor(Color.grey);
        SetBoostsEnabled(false);
    }

    public void ShowBoosts()
    {
        SetBoostsColor(Color.white);
        SetBoostsEnabled(true);
    }

    public void SetBoostsColor(Color color)
    {
         PortraitBoostsPanel.SetColor(color);
        LandscapeBoostsPanel.SetColor(color);
    }

    public void SetBoostsEnabled(bool state)
    {
        PortraitBoostsPanel.SetEnabled(state);
        LandscapeBoostsPanel.SetEnabled(state);

        // Only enabling re-enables the panels' grids, 0.1 seconds later.
        if (state)
        {

            this.Invoke(0.1f, RefreshGrid);
        }
    }

    private void RefreshGrid()
    {
        UIGrid grid = PortraitBoostsPanel.GetComponent<UIGrid>();
        grid.enabled = true;
        UIGrid grid1 = LandscapeBoostsPanel.GetComponent<UIGrid>();
        grid1.enabled = true;
    }

	protected override void Start ()
    {
        base.Start();

        AudioManager.instance.Play("start_level", false, null);
        // Level 1 skips the prestart window.
        if (UserData.instance.levelStatistics.currentLevel != 1)
        {
            onDrag = false;
            StartCoroutine(Prestart());
        }
        else
        {
            WindowsManager.instance.RemoveAllWindow();
            onDrag = true;
            PlayPanel.instance.Resume();
        }
    }

    IEnumerator Prestart()
    {
        // Waits until end of frame before showing the prestart window.
        yield return new WaitForEndOfFrame();
        WindowsManager.instance.ShowPrestartLevel(LevelScene.levelData, null);
    }

    #region UpdateOriantation

    protected override void UpdateOrientation(ScreenOrientation newOrientation) {
        base.UpdateOrientation (newOrientation);
        
        //update conditions
        foreach (BaseConditionItem baseConditionItem in landscapeConditionPanel.items)
        {
            // Both panels are updated whichever is visible, so switching shows current counts.
            baseConditionItem.item.UpdateCount();
        }

        foreach (BaseConditionItem baseConditionItem in portraitConditionPanel.items)
        {
            baseConditionItem.item.UpdateCount();
        }

        //hide old UI
        if (currentUI != null)
		    currentUI.SetActive (false);

        //show new UI
        GameObject newUI;
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown) {
            newUI = portraitUI;
        } else {
            newUI = landscapeUI;
        }
        newUI.SetActive (true);

        currentUI = newUI;
	}
    #endregion
}

/*
 * Shows the level's score, a progress bar and up to one star per grading threshold. UpdateScore
 * runs on every OnAddScore event, on enable and after each orientation change. It sets the score
 * text, a target bar value from CalculateScoreRatio and the stars reached so far. Update then
 * eases the slider toward that target, and only ever upward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZalmeNex;
using TALTETRA;

public class ProgressPanelController : MonoBehaviour
{
    [SerializeField]
    protected UIWidget progressPanel;

    [SerializeField]
    protected List<GameObject> progressStars;

    [SerializeField]
    protected List<GameObject> scoreStars;

    [SerializeField]
    protected UILabel scoreTextField;

    [SerializeField]
    protected UILabel levelTextField;

    [SerializeField]
    private UISlider progress;

    [SerializeField]
    private UISprite progressBar;

    /// <summary>
    /// Copy of the level's gradingPoints, rebuilt on every enable; the index of each threshold is
    /// also the index of its star.
    /// </summary>
    protected List<int> scoreLimits;
    /// <summary>
    /// Index of the highest star already activated; -1 means none. It is not reset on enable, so
    /// each star animates only once.
    /// </summary>
    private int starStep = -1;

    private float smoothSpeed = 2;
    private float endProgress;

    private bool inLandscapeModeUpdate;
    private bool inPortrainModeUpdate;
    /// <summary>
    /// Stays false until the first star is reached; until then the bar target is held 0.01 below
    /// the real ratio.
    /// </summary>
    private bool firstStageDone;

    private void Awake()
    {              
    }

    private void Start() 
    {
        LevelScene.levelData.OnAddScore += UpdateScore;
        // Daily-task levels hide the level label; other levels show the level's dotID.
        if (DailyBonus.Instance.IsLoadedLevelForDailyTask)
            levelTextField.gameObject.SetActive(false);
        else
            levelTextField.text = LevelScene.levelLib.dotID.ToString();        
    }

    private void OnEnable()
    {
        Initialize();
        // The slider restarts from 0 and climbs back to the current score, because Update only
        // moves it upward.
        progress.value = 0f;
        UpdateScore(LevelScene.levelData.score);
    }

    private void OnDestroy()
    {
        LevelScene.levelData.OnAddScore -= UpdateScore;
    }

    private void Initialize()
    {
        scoreLimits = new List<int>(LevelScene.levelData.levelLib.gradingPoints);
        UpdateScoreTextField(0);
    }

    private void UpdateScore(int score)
    {
        // With no thresholds only the score text changes; the bar and stars stay as they are.
        if (scoreLimits.Count > 0)
        {
            CalculateScoreRatio(score);
            UpdateProgressBarMask(score);
            ActivateStars(score);            
        }
        UpdateScoreTextField(score);
    }

    private void UpdateProgressBarMask(int score)
    {
        // UpdateScore calls this before ActivateStars, so the update that reaches the first star
        // still uses the -0.01 target; later updates use the full ratio.
        if (!firstStageDone)
            endProgress = CalculateScoreRatio(score) - 0.01f;
        else
            endProgress = CalculateScoreRatio(score);
    }

    private void Update()
    {
        // Moves a fraction deltaTime * 2 of the remaining gap each frame; a lower target never
        // pulls the bar back.
        if (progress.value < endProgress)        
            progress.value = Mathf.Lerp(progress.value, endProgress, Time.deltaTime * smoothSpeed);

        // Each flag makes sure the score is recomputed once on the first frame in a new
        // orientation, and once on the very first frame.
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            if (!inPortrainModeUpdate)
                UpdateScore(LevelScene.levelData.score);

            inPortrainModeUpdate = true;
            inLandscapeModeUpdate = false;
        }
        else
        {
            if (!inLandscapeModeUpdate)
                UpdateScore(LevelScene.levelData.score);
            
            inLandscapeModeUpdate = true;
            inPortrainModeUpdate = false;
        }
    }

    private void UpdateScoreTextField(int score)
    {
        scoreTextField.text = score.ToString();
    }

    private void ActivateStars(int score)
    {
        int i = 0;
      
        foreach (int step in scoreLimits)
        {
            // Example: limits [100, 200, 400], score 250 and starStep -1 activate stars 0 and 1
            // and leave starStep at 1; a later score of 450 activates only star 2.
            if (step <= score && i > starStep)
            {
                // progressStars and scoreStars need at least as many entries as there are
                // thresholds.
                TweenScale star = progressStars[i].GetComponent<TweenScale>();
                star.enabled = true;
                scoreStars[i].SetActive(true);
                starStep = i;

                if (!firstStageDone)
                    firstStageDone = true;                
            }
            i++;
        }
    }

    private float CalculateScoreRatio(int score)
    {
        float finalResult = 0;

        // Thresholds 0, 1 and 2 are read, so the level needs at least three grading points. Each
        // band fills one third of the bar.
        if (score < LevelScene.levelData.levelLib.gradingPoints[0])
        {
            // Example: with points [100, 200, 400], a score of 50 gives 50 / 300 ≈ 0.167.
            finalResult = score / (LevelScene.levelData.levelLib.gradingPoints[0] * 3f);
        }
        else if (score < LevelScene.levelData.levelLib.gradingPoints[1])
        {
            float baseResult = 1.0f / 3.0f;
            float currentInterval = score - LevelScene.levelData.levelLib.gradingPoints[0];
            float fullInterval = LevelScene.levelData.levelLib.gradingPoints[1] - LevelScene.levelData.levelLib.gradingPoints[0];
            float mul = 1.0f / 3.0f;

            // Example: a score of 150 gives 1/3 + 50/100 * 1/3 = 0.5.
            finalResult = baseResult + currentInterval / fullInterval * mul;
        }
        else
        {
            float baseResult = 2.0f / 3.0f;
            float currentInterval = score - LevelScene.levelData.levelLib.gradingPoints[1];
            float fullInterval = LevelScene.levelData.levelLib.gradingPoints[2] - LevelScene.levelData.levelLib.gradingPoints[1];
            float mul = 1.0f / 3.0f;

            // Example: a score of 300 gives 2/3 + 100/200 * 1/3 ≈ 0.833; a score of 500 gives
            // about 1.167 before ToLimited(0, 1).
            finalResult = baseResult + currentInterval / fullInterval * mul;
        }

        return finalResult.ToLimited(0, 1);
    }

    public void OnProgressChange()
    {
    }
}

/*
 * Runs a level tutorial step by step. Each Step shows the current step's hint and optional arrow,
 * hooks ShowStepTutorialHint to the event that ends that step, and advances the index. When the
 * steps run out, the hint is hidden and the boosts bar is enabled and shown, once.
 */
using UnityEngine;

public class StandardTutorialLevel : TutorialLevel
{
    private TutorialNGUIArrowController _nguiArrow;
    private GameObject _boostsPanel;


    public override void ShowDialog()
    {
        TutorialHint.ignoreTouch = false;
        // The first step is shown half a second after the dialog starts.
        this.Invoke(0.5f, Step);
    }

    void ShowStepTutorialHint()
    {
        if (_nguiArrow != null)
            TutorialNGUIArrowController.Remove(_nguiArrow);

        // Example with 3 steps: after the third ends, the index is 3, so the completion branch
        // runs; tutorialComplete keeps it from running twice.
        if (currentTutorialStep < tutorialData.steps.Length)
            Step();
        else if (!tutorialComplete)
        {
            tutorialComplete = true;
            TutorialHint.instance.Hide();
            LevelUI.instance.SetBoostsActive(true);
            LevelUI.instance.ShowBoosts();
        }
    }

    public TutorialStep CurrentStep
    {
        get
        {
            if (currentTutorialStep >= tutorialData.steps.Length)
                return null;

            return tutorialData.steps[currentTutorialStep];
        }
    }

    void ShowNguiArrow()
    {
        if (CurrentStep == null)
            return;

        if (_nguiArrow != null)
            Destroy(_nguiArrow.gameObject);

        if (string.IsNullOrEmpty(CurrentStep.highlightGui))
            return;

        _nguiArrow = TutorialNGUIArrowController.Create(CurrentStep.highlightGui);
    }

    /// <summary>
    /// Old handlers are removed first so that only this step's event advances the tutorial. The
    /// index rises after subscribing, so CurrentStep still refers to the step being shown until
    /// then.
    /// </summary>
    void Step()
    {
        EraseCallbacks();
        TutorialHint.Show(CurrentStep);
        ShowNguiArrow();
        
        if (CurrentStep.waitUntilCellHit)
            PlayPanel.instance.onHitCell += ShowStepTutorialHint;
        else if (CurrentStep.waitUntilPlayProcessesDone)
            PlayPanel.instance.OnPlayProcessesDone += ShowStepTutorialHint;
        else
            TutorialHint.instance.onDestroy += ShowStepTutorialHint;
        currentTutorialStep++;
    }

    void EraseCallbacks()
    {
        if (PlayPanel.instance.onHitCell != null)
            PlayPanel.instance.onHitCell -= ShowStepTutorialHint;
        if (TutorialHint.instance != null && TutorialHint.instance.onDestroy != null)
            TutorialHint.instance.onDestroy -= ShowStepTutorialHint;
        PlayPanel.instance.OnPlayProcessesDone -= ShowStepTutorialHint;
    }
}

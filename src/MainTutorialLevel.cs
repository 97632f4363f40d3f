/*
 * Runs the first level's tutorial as a chain of dialog callbacks that ends in a sequence of step
 * hints, each of which triggers the next.
 */
using UnityEngine;

// Для первого уровня
public class MainTutorialLevel : TutorialLevel
{
    /// <summary>
    /// The static instance and the steps asset name are both set before base.Awake, so they are
    /// already in place when the base setup runs.
    /// </summary>
    protected override void Awake()
    {
        TutorialLevel.instance = this;
        tutorialStepsAssetName = "Tutorial/TutorialSteps1";
        base.Awake();
    }

    public override void ShowDialog()
    {
        TutorialHint.ignoreTouch = false;

        System.Action show = () =>
        {
            ShowStepTutorialHint();
        };

        System.Action pause = () =>
        {
            this.Invoke(0.5f, show);
        };

        System.Action showWizard2 = () =>
        {
            TutorialHint.ShowWizard(LocaleManager.instance.GetItem("tutorial-dialog-wizard-2"), pause, 3f);
        };

        System.Action showWitch = () =>
        {
            TutorialHint.ShowWitch(LocaleManager.instance.GetItem("tutorial-dialog-witch"), showWizard2);
        };

        System.Action showDialog = () =>
        {
            TutorialHint.ShowWizard(LocaleManager.instance.GetItem("tutorial-dialog-wizard-1"), showWitch, 3f);
        };

        showDialog();
    }

    /// <summary>
    /// Re-registers itself on each new hint's onDestroy, so closing a hint shows the next one. It
    /// walks all the main steps, then the additional steps, then one closing hint that registers
    /// nothing and ends the chain.
    /// </summary>
    private void ShowStepTutorialHint()
    {
        if (currentTutorialStep < tutorialSteps.Length)
        {
            TutorialHint.Show(LocaleManager.instance.GetItem(tutorialSteps[currentStep].textKey), tutorialSteps[currentStep].highlightCells, true, false);
            TutorialHint.instance.onDestroy += this.ShowStepTutorialHint;
            currentTutorialStep++;
        }
        else if (additionalTutorialSteps < additionalSteps.Length)
        {
            jsonTutorialComplete = true;
            TutorialHint.Show(LocaleManager.instance.GetItem(additionalSteps[additionalTutorialSteps].textKey), additionalSteps[additionalTutorialSteps].highlightCells, true, false);
            TutorialHint.instance.onDestroy += this.ShowStepTutorialHint;
            additionalTutorialSteps++;
        }
        else if (!tutorialComplete)
        {
            tutorialComplete = true;
            // The closing hint sets ignoreTouch, reversing the false value set at the start of
            // ShowDialog.
            TutorialHint.ignoreTouch = true;
            TutorialHint.Show(LocaleManager.instance.GetItem("tutorial-8"), false, false);
        }
    }
}

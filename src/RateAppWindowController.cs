/*
 * Runs the rate-the-app window. Start opens it, points the arrow at the stars and ties the arrow's
 * movements to the star controller's events. Load records when the window was shown and keeps a
 * completion callback. RateApp, reached from the Rate button, sends a five-star mark to the store
 * and runs that callback; any lower mark instead opens a confirm that leads to support.
 */
using System;
using UnityEngine;
using ZalmeNex;

public class RateAppWindowController : WindowController
{
    /// <summary>
    /// Stays null unless Load is called; RateApp checks for null before invoking it.
    /// </summary>
    private Action onRateDoneCallback = null; 

    [SerializeField]
    private RateSettings rateSetting;
    [SerializeField]
    private RateAppStarsController starsController;
    [SerializeField]
    private RateAppArrowController arrowController;

    [Serializable]
    private struct RateSettings
    {
        public string iOSAppLink;

        /// <summary>
        /// Appended after the store scheme in GoToAppStore, so it holds the package id rather than
        /// a full link.
        /// </summary>
        public string AndroidAppLink;
    }

    private void Start()
    {
        base.Start();

        Open(true);
        arrowController.StartNearToStarAnimation();

        // A five-star mark hides the arrow and halts its motion while the stars fill. Once all
        // five are lit, the arrow reappears and moves near the button.
        starsController.onStartFiveStarsAnimation += arrowController.Hide;
        starsController.onStartFiveStarsAnimation += arrowController.StopMovingAnimations;


        starsController.onFinishFiveStarsAnimation += arrowController.Show;
        starsController.onFinishFiveStarsAnimation += arrowController.StartNearToButtonAnimation;

        // A lower mark keeps the arrow visible and moving over the stars.
        starsController.onStartLessFiveStarsAnimation += arrowController.Show;
        starsController.onStartLessFiveStarsAnimation += arrowController.StartNearToStarAnimation;
    }

    public void Load(Action onRateDoneCallback)
    {
        // The showing time is stored and saved straight away, and the map flag is cleared.
        UserData.instance.lastShowRateApp = PFExtension.GetTimestamp();
        UserData.instance.Save(false);
        MapUI.NeedShowRateApp = false;

        this.onRateDoneCallback = onRateDoneCallback;
    }

    public void RateApp()
    {
        // A MarkValue of 0, when no star was pressed, also takes the confirm branch.
        if (starsController.MarkValue == 5)
        {
            // The done flags are saved before the store link opens.
            UserData.instance.appRateDone = true;
            UserData.instance.needShowRateApp = false;
            UserData.instance.Save(false);

            GoToAppStore();

            if (onRateDoneCallback != null)
            {
                onRateDoneCallback();
            }
        }
        else
        {
            WindowsManager.instance.ShowConfirm(
                                      LocaleManager.instance.GetItem("confirm-app-rate-title"),
                                      LocaleManager.instance.GetItem("confirm-app-rate-discription"),
                                      GoToGarmerelSupport,
                                      null,
                                      "ConfirmRateApp");
        }
    }

    /// <summary>
    /// OK handler of the confirm: opens the support view and closes this window.
    /// </summary>
    private void GoToGarmerelSupport()
    {
        Main.OpenSupportWebView();
        Close(false);
    }

    private void GoToAppStore()
    {
        // Opens the store link that matches the platform.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL(rateSetting.iOSAppLink);
        }
        else
        {
            Application.OpenURL("market://details?id=" + rateSetting.AndroidAppLink);
        }
        Close(false);
    }
}

/*
 * Runs a repeating special-offer cycle whose state and start time persist in UserData. The lazy
 * Instance calls Start, which restores the saved state without rewriting its timestamp and
 * launches a coroutine on Main that ticks once per UPDATE_INTERVAL second. On each tick,
 * SpecialOfferController checks whether the state's duration has elapsed since the stored
 * timestamp; if so, the manager swaps to the next state and stamps the new time. Listeners get
 * onOfferStateChange on every swap and onOfferTimeUpdate on every tick.
 */
using System.Collections;
using UnityEngine;

public class SaleManager
{
    public const int UPDATE_INTERVAL = 1;
    private static SaleManager _instance;

    public static SaleManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SaleManager();
                _instance.Start();
            }

            return _instance;
        }
    }

    public event EventTemplates.VoidDelegate onOfferStateChange;

    public event EventTemplates.VoidDelegate onOfferTimeUpdate;

    public SpecialOfferController OfferController { get; private set; }

    public void Start()
    {
        // Proceeds only while no controller exists and Main.instance is present; otherwise the
        // singleton stays without a controller or a ticking coroutine.
        if (!CanStart()) return;

        SetupLastOffer();
        Main.instance.StartCoroutine(UpdateOfferProgress());
    }

    private bool CanStart()
    {
        if (OfferController != null) return false;

        if (Main.instance == null)
        {
            Debug.LogError("Main object doesn't exist!");
            return false;
        }

        return true;
    }

    private void SetupLastOffer()
    {
        SpecialOfferState lastOfferState = UserData.instance.lastSpecialOfferState;

        // Passing restore as true keeps the stored timestamp, so time spent while the app was
        // closed counts toward the duration.
        ChangeOfferState(lastOfferState, true);
    }

    private IEnumerator UpdateOfferProgress()
    {
        while (true)
        {
            yield return new WaitForSeconds(UPDATE_INTERVAL);

            if (OfferController.HasStateEnded())
            {
                OnOfferStateTimeLeft();
            }

            if (onOfferTimeUpdate != null) onOfferTimeUpdate();
        }
    }

    public void ChangeOfferState(SpecialOfferState state, bool restore = false)
    {
        SpecialOfferInfo info = SpecialOfferInfo.Create(state);
        this.OfferController = new SpecialOfferController(info);

        // New states stamp the current time, which restarts the countdown.
        if (!restore) OfferController.WriteToUserData();
        if (onOfferStateChange != null) onOfferStateChange();
    }

    private void OnOfferStateTimeLeft()
    {
        // The hide state leads to show; every other state, including both hideAfter states, leads
        // to hide.
        ChangeOfferState(OfferController.Info.State == SpecialOfferState.hide
            ? SpecialOfferState.show
            : SpecialOfferState.hide);
    }

    public bool NeedShow()
    {
        bool show = OfferController.Info.State == SpecialOfferState.show;
        return show;
    }
}

public class SpecialOfferController
{
    public SpecialOfferInfo Info { get; private set; }

    public SpecialOfferController(SpecialOfferInfo info)
    {
        this.Info = info;
    }

    public int ProgressTime
    {
        get
        {
            // Elapsed time since the offer state was last written to UserData.
            int time = ZalmeNex.PFExtension.GetTimestamp() - UserData.instance.lastSpecialOfferTimestamp;
            return time;
        }
    }

    public bool HasStateEnded()
    {
        bool ended = CalculateTimeLeft() <= 0;
        return ended;
    }

    public int CalculateTimeLeft()
    {
        // Example: Duration 3600, stored stamp 1000 and now 4000 give progress 3000 and 600 left;
        // at 4600 or later the state has ended.
        int left = Info.Duration - ProgressTime;
        return left;
    }

    public void WriteToUserData()
    {
        UserData.instance.lastSpecialOfferTimestamp = ZalmeNex.PFExtension.GetTimestamp();
        UserData.instance.lastSpecialOfferState = Info.State;
    }
}

public class SpecialOfferInfo
{
    public SpecialOfferInfo(SpecialOfferState state, int duration)
    {
        this.State = state;
        this.Duration = duration;
    }

    public SpecialOfferState State { get; private set; }

    public int Duration { get; private set; }

    public static SpecialOfferInfo Create(SpecialOfferState state)
    {
        // Only the two hideAfter states get their own durations; show and hide both use
        // deltaShowSpecialOffer.
        switch (state)
        {
            case SpecialOfferState.hideAfterAccept:
                return new SpecialOfferInfo(state, Controls.instance.deltaHideSpecialOffer);
            case SpecialOfferState.hideAfterCancel:
                return new SpecialOfferInfo(state, Controls.instance.deltaHideAfterCancelSpecialOffer);
            default:
                return new SpecialOfferInfo(state, Controls.instance.deltaShowSpecialOffer);
        }
    }
}

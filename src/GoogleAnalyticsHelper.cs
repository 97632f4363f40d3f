/*
 * Lazily created singleton that reports UI events through GoogleAnalyticsV3. Each event has value
 * 1 and is dispatched at once. The category depends on whether SettingsManager reports itself
 * synchronized.
 */
using UnityEngine;

public class GoogleAnalyticsHelper
{
    private static GoogleAnalyticsHelper _instance;

    /// <summary>
    /// Only the first constructed object is stored, and later constructions leave _instance
    /// unchanged.
    /// </summary>
    public GoogleAnalyticsHelper()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    public static GoogleAnalyticsHelper instance
    {
        get
        {
            if (_instance == null)
            {
                // The constructor assigns _instance itself, which is why the new object is not
                // kept here.
                new GoogleAnalyticsHelper();
            }
            return _instance;
        }
    }

    public void SendScreenShownEvent(string screenName)
    {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory(EventCategory).SetEventAction(screenName).SetEventValue(1L));
        GoogleAnalyticsV3.instance.DispatchHits();
    }

    public void SendSocnetButtonPressedEvent()
    {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory(EventCategory).SetEventAction("Social net login button").SetEventValue(1L));
        GoogleAnalyticsV3.instance.DispatchHits();
    }

    /// <summary>
    /// Read at send time, so events fired before and after synchronization fall into different
    /// categories.
    /// </summary>
    private string EventCategory
    {
        get
        {
            if (SettingsManager.IsSynchronized)
            {
                return "UX_logged";
            }
            return "UX_unlogged";
        }
    }
}

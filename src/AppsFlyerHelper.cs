/*
 * Wraps the AppsFlyer SDK so that purchase, level and user-id events are sent only after
 * initialization has succeeded. TryInitialize asks SharedPrefs to generate the unique id, with
 * Initialize as the completion callback. Initialize sets the customer user id, the dev key and the
 * per-platform app id, then sets the shared _isInited flag that Enable reports. Each Send method
 * returns early while Enable is false, so events sent before initialization are dropped, not
 * queued. SendRevenue also needs a currency stored beforehand through SetCurrency.
 */
using System.Collections.Generic;

using Garmerel.Native.Crossplatform;

public class AppsFlyerHelper
{
    private const string APPSFLYER_DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";

    private const string ANDROID_APP_ID = "YOUR_ANDROID_APP_ID";
    private const string IOS_APP_ID = "YOUR_IOS_APP_ID";

    public static string currency;

    #region Instance

    /// <summary>
    /// Set once Initialize passes its checks and never reset, so the SDK setup runs at most once
    /// per process.
    /// </summary>
    private static bool _isInited;

    #endregion

    public static void TryInitialize()
    {
        if (!_isInited)
            SharedPrefs.GenerateUniqueId(string.Empty, Initialize);
    }

    private static void Initialize()
    {
        // Guards against the completion callback firing again after an earlier success.
        if (_isInited)
            return;

        // Without a unique id the flag stays false, so a later TryInitialize can try again.
        if (string.IsNullOrEmpty(SharedPrefs.UniqueId))
        {
            UnityEngine.Debug.Log("AppsFlyer SharedPrefs.UniqueId is empty!");
            return;
        }

        UnityEngine.Debug.Log("Start AppsFlyer initialization");

        _isInited = true;

        AppsFlyer.setIsDebug(UnityEngine.Debug.isDebugBuild);

        AppsFlyer.setCustomerUserID(SharedPrefs.UniqueId);
        UnityEngine.Debug.Log("AppsFlyer CustomerUserID = " + SharedPrefs.UniqueId);

        UnityEngine.Debug.Log("AppsFlyer unique install ID = " + AppsFlyer.getAppsFlyerId());
        
        AppsFlyer.init(APPSFLYER_DEV_KEY);
        // iOS players get the iOS app id; every other platform, the editor included, gets the
        // Android one.
        AppsFlyer.setAppID(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ? IOS_APP_ID : ANDROID_APP_ID);
    }

    public static void SendRevenue(string price, string id)
    {
        if (!Enable)
            return;

        // Only a three-character code, such as an ISO 4217 code like USD, is accepted; null or any
        // other length just logs, and the purchase is not sent.
        if (currency != null && currency.Length == 3)
        {
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("af_currency", currency);
            eventValues.Add("af_revenue", price);
            eventValues.Add("af_quantity", "1");
            eventValues.Add("af_content_id", id);

            AppsFlyer.trackRichEvent("af_purchase", eventValues);

            UnityEngine.Debug.Log("af_purchase: " + price + " " + currency + " " + id);
        }
        else
        {
            UnityEngine.Debug.Log("Currency is not in a legal format");
        }
    }

    public static void SendLevelAchieved(string level)
    {
        if (!Enable)
            return;

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("af_level", level);

        AppsFlyer.trackRichEvent("af_level_achieved", eventValues);
    }

    public static void SendLevelCompleted(string level)
    {
        if (!Enable)
            return;

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("af_level", level);

        // Unlike SendLevelAchieved, this puts the level in the event name: level "5" gives the
        // event "5_level_completed".
        AppsFlyer.trackRichEvent(level + "_level_completed", eventValues);
    }

    public static void SendUniqueIdGenerated()
    {
        if (!Enable)
            return;

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("platform", DeviceInfo.Platform);

        AppsFlyer.trackRichEvent("unique_id_generated", eventValues);

        UnityEngine.Debug.Log("==== UniqueIdGenerated has sent");
    }

    public static bool Enable
    {
        get
        {
            bool retVal = _isInited;
            return retVal;
        }
    }

    public static void SetCurrency(string cur)
    {
        // Replaces only a missing or malformed currency; once a three-character code is stored,
        // later calls are ignored. For example, the calls null, "USD", "EUR" leave "USD".
        if (string.IsNullOrEmpty(currency) || currency.Length != 3)
        {
            currency = cur;
            UnityEngine.Debug.Log("AppsFlyerHelper.currency = " + currency);
        }
    }
}

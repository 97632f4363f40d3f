/*
 * Sends purchase verification requests and batched client logs to a backend whose base URL depends
 * on the social platform and on a test mode that is only possible in debug builds. VerifyPurchase
 * waits for a unique device id, builds its form in the shared _query field and starts
 * WaitForPurchaseRequest, which re-sends failed or "ERROR" responses after a delay, up to
 * MAX_PURCHASE_REQUEST attempts. LogSend merges logs read from disk with those in LogTable.jarr
 * and posts them when the network is available. When it can't send, it keeps only the newest 100
 * entries and writes them back. Pausing and quitting the app both trigger LogSend.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Garmerel.Native.Crossplatform;
using Newtonsoft.Json.Linq;

using System.Linq;
using System.Text;

public class IxbeTro : MonoBehaviour {
  private const int MAX_PURCHASE_REQUEST = 5;
  /// <summary>
  /// Release builds always get false. In debug builds a stored "TryRequests" value decides, and
  /// when none is stored the result is true.
  /// </summary>
  public static bool MakeTryRequests {
    get {
      if (!Debug.isDebugBuild)
        return false;

      // Any non-empty stored value other than "True" selects the production URLs.
      string mode = PlayerPrefs.GetString("TryRequests");
      if (!string.IsNullOrEmpty(mode))
        return mode == "True";

      return Debug.isDebugBuild;
    }
    set {
      PlayerPrefs.SetString("TryRequests", value.ToString());
      Debug.Log("Request mode set to " + (value ? "<color=cyan>try</color>" : "<color=yellow>prod</color>"));
    }
  }

  private const string PF_API_URL_FB = "https://fairytale-fb.api.example";
  private const string PF_API_TRY_URL_FB = "https://try-fairytale-fb.api.example";

  private const string PF_API_URL_VK = "https://fairytale-vk.api.example";
  private const string PF_API_TRY_URL_VK = "https://try-fairytale-vk.api.example";

  private const string PF_API_URL_OK = "https://fairytale-ok.api.example";
  private const string PF_API_TRY_URL_OK = "https://try-fairytale-ok.api.example";

  private int PF_API_VERSION = 1;

  private System.DateTime UNIX_EPOCH = new System.DateTime (1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

  private const int MAX_EVENTS         = 30;

  private int _sessionID               = 1;
  private string PATH;
  private bool _tokenSent;
  private List<object> _events			 = new List<object> ();
  private int _sessionEventIndex;

  private TALTETRA.Query _query;

  public void Init () {
    PATH = Application.persistentDataPath + "/IxbeTro.bin";
  }

  public void VerifyPurchase (string productStoreSpecificId, string packageName, string purchaseToken) {
    // The form is built inside the GenerateUniqueId callback, so device_id reads
    // SharedPrefs.UniqueId only when that callback runs.
    SharedPrefs.GenerateUniqueId(string.Empty, () => {
        // Retries in WaitForPurchaseRequest re-send this field, so a later VerifyPurchase replaces
        // the form that any pending retry will post.
        _query = new TALTETRA.Query ();
        _query.Add ("version", PF_API_VERSION.ToString());
        _query.Add ("package_name", packageName);
        _query.Add ("purchase_token", purchaseToken);
        _query.Add ("platform_id", UserData.instance.socialID);
        _query.Add ("device_id", SharedPrefs.UniqueId);
        _query.Add ("platform", "and");
        _query.Add ("sku", productStoreSpecificId);
        _query.Add ("platform_mobile_log_id", UserData.instance.platformMobileLogId);
        _query.Add ("user_level", UserData.instance.CurrentUnlockedLevel.dotID.ToString());

        string url = (MakeTryRequests ? PF_API_TRY_URL() : PF_API_URL()) + "/billing_mobile.php";
        WWW www = new WWW (url, _query.GetForm());
        StartCoroutine (WaitForPurchaseRequest (www));
        Debug.Log ("Mobile billing request: " + www.url);
    });
  }

  /// <summary>
  /// Falls back to the FB test URL when settings are not synchronized or the platform is neither
  /// "vk" nor "ok".
  /// </summary>
  private static string PF_API_TRY_URL() {
    string url = PF_API_TRY_URL_FB;

    if (SettingsManager.IsSynchronized) {
      if (SettingsManager.IsPlatform("vk"))
        url = PF_API_TRY_URL_VK;
      else if (SettingsManager.IsPlatform("ok"))
        url = PF_API_TRY_URL_OK;
    }

    return url;
  }

  /// <summary>
  /// Applies the same platform choice as PF_API_TRY_URL, over the production URLs.
  /// </summary>
  private static string PF_API_URL() {
    string url = PF_API_URL_FB;

    if (SettingsManager.IsSynchronized) {
      if (SettingsManager.IsPlatform("vk"))
        url = PF_API_URL_VK;
      else if (SettingsManager.IsPlatform("ok"))
        url = PF_API_URL_OK;
    }

    return url;
  }

  // count accidental repeated queries
  private static int _countPurchaseRequest = 0;
  /// <summary>
  /// The attempt counter is static, so every instance and every retry chain shares it.
  /// </summary>
  private IEnumerator WaitForPurchaseRequest (WWW www) {

    // Each retry rebuilds the URL, so a change of mode or platform between attempts takes effect.
    Action requestAction = () => {
      string url = (MakeTryRequests ? PF_API_TRY_URL() : PF_API_URL()) + "/billing_mobile.php";
      WWW retryWww = new WWW (url, _query.GetForm());
      StartCoroutine (WaitForPurchaseRequest (retryWww));
    };

    Action sendRequest = () => {
      // Trace: the first failure raises the count to 1, and since 1 < 5 another request is
      // scheduled through Invoke with 5. The fifth failure makes the count 5, so no retry is
      // scheduled and the counter goes back to 0.
      if (_countPurchaseRequest < MAX_PURCHASE_REQUEST) {
        this.Invoke (5, requestAction);
      } else {
        _countPurchaseRequest = 0;
      }
    };

    Debug.Log ("#@_countPurchaseRequest: " + _countPurchaseRequest);

    yield return www;

    _countPurchaseRequest++;

    if (www.error == null) {
      Debug.Log ("TALTETRA Purchase response Text: " + www.text);

      // Any body other than the literal "ERROR" counts as success and resets the counter.
      if (www.text != "ERROR") {
        _countPurchaseRequest = 0;
      } else {
        Debug.LogError ("TALTETRA Purchase response WWW: " + www.text);
        sendRequest();
      }
    } else {
      Debug.LogError ("TALTETRA Purchase response Error: " + www.error);
      sendRequest();
    }
  }

  /// <summary>
  /// Logs are sent only when the app pauses, not when it resumes, and never while a scene is
  /// loading.
  /// </summary>
  void OnApplicationPause(bool pauseState) {
    if (pauseState){
      if (!SceneManager.instance.IsLoadScene()) {
        LogTable.AddUser ();
        LogSend ();
      }
    }
  }

  void OnApplicationQuit() {
    LogTable.AddUser ();
    LogSend ();
  }

  public void LogSend () {
    if (Controls.instance == null || !Controls.instance.logAvailable)
      return;

    // Entries from the file come first and in-memory entries follow, so the oldest stored logs
    // lead the batch.
    JArray newJarr = LogTable.ReadFromFile();

    if (LogTable.jarr != null && LogTable.jarr.Count > 0) {
      newJarr = new JArray(newJarr.Concat(LogTable.jarr));
    }

    if (newJarr.Count == 0)
      return;

    LogTable.jarr = newJarr;

    if (!DeviceInfo.IsNetworkAvailable()) {
      // Keeps the newest 100 entries. For example, 130 entries gives Skip(30).Take(100), which
      // drops the first 30.
      if (LogTable.jarr.Count > 100) {
        LogTable.jarr = new JArray(LogTable.jarr.Skip(LogTable.jarr.Count - 100).Take(100));
      }

      LogTable.WriteToFile();
      return;
    }

    TALTETRA.Query query = new TALTETRA.Query ();
    query.Add ("method", "mobile_log");
    query.Add ("action", "send");
    query.Add ("platform", DeviceInfo.Platform);
    query.Add ("data", newJarr.ToString());
    string apiUrl = MakeTryRequests ? PF_API_TRY_URL() : PF_API_URL();
    WWW www = new WWW (apiUrl + "/game.php", query.GetForm());
    Debug.Log ("Log send request: " + www.url + query.GetString());
    StartCoroutine (WaitForLogSendRequest (www));
  }

  private IEnumerator WaitForLogSendRequest (WWW www) {
    yield return www;

    if (www.error == null) {
      Debug.Log ("TALTETRA LogSend response text: " + www.text);
      JToken token = JToken.Parse (www.text) ["response"];

      // A server-side error is only logged. The batch below is still cleared, so it is not sent
      // again.
      if (token != null && token ["error"] != null) {
        Debug.LogError ("TALTETRA LogSend response Error: " + token["error"]);
      }

      LogTable.jarr = new JArray();
    } else {
      Debug.LogError ("TALTETRA LogSend response Error: " + www.error);

      // On a transport error the batch is trimmed to the newest 100 and persisted, so the next
      // LogSend can read it back from the file.
      if (LogTable.jarr.Count > 100) {
        LogTable.jarr = new JArray(LogTable.jarr.Skip(LogTable.jarr.Count - 100).Take(100));
      }

      LogTable.WriteToFile();
    }
  }

}

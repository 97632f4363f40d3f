using UnityEngine;
using Garmerel.Native.Crossplatform;
using TALTETRA;

/// <summary>
/// App root of the load scene. It holds the game server client and IxbeTro, hosts coroutines and
/// invokes for plain classes, and boots the game: device id, version check, platform sync (library
/// and user data), then the start scene.
/// </summary>
public class Main : MonoBehaviour
{
	public static Main instance;

	/// <summary>
	/// Times the mail scene was shown this session; ShowMap and MapUI show it only while zero.
	/// </summary>
	public static int messageShowCount = 0;
	public static bool dailyBonusShown = false;
	/// <summary>
	/// When set, the ad library uses its default entry instead of the server's ad list.
	/// </summary>
	public static bool showDefaultAds = false;
	public static string leaderbordID = "YOUR_LEADERBOARD_ID";

	public IServer server;
	public IxbeTro ixbetro { get; private set; }

	/// <summary>
	/// Set while a social sign-in runs; the user data is then not saved when the app pauses.
	/// </summary>
	public bool saveBlock;
	public bool shownQuitConfirm;

	/// <summary>
	/// Balance and transaction id of the last offer purchase, posted by RequestTPLog.
	/// </summary>
	public string TPbalance;
	public string TPtransactionID;

	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);

		server = new Server();
		ixbetro = gameObject.AddComponent<IxbeTro>();
	}

	private void Start()
	{
		ixbetro.Init();
		// Starts the device id, which the requests below send.
		AppsFlyerHelper.TryInitialize();
		Notification.Init();
		// The home-screen shortcut, once per device (SETTINGS.shortcutCreated).
		HomeIcon.Create(Application.identifier);
		// Goes on only when no update is needed; otherwise the update alert stays up.
		AppVersionChecker.Check(Sync);
	}

	private void Sync()
	{
		Debug.Log("Main: sync " + SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform));
		// The sync sends the referral flag from memory: the device's copy is loaded first. A signed-in account signs in again
		// (PlatformBase: login on the session the SDK keeps, profile, friends, then the sync); a guest syncs.
		if (UserData.HasLocalCopy())
			UserData.instance.LoadFromSave();
		// Offline no sync request is sent: the game goes on on the local data.
		if (!DeviceInfo.IsNetworkAvailable())
			OnSyncFail(false);
		else if (SettingsManager.GetSettingValue(SettingsManager.SETTINGS.isSynchronized) == "true")
			PlatformCurrent.SignIn(OnSyncSuccess, OnSyncFail);
		else
			PlatformCurrent.Sync(OnSyncSuccess, OnSyncFail);
	}

	private void OnSyncSuccess(bool profileChange, string platform)
	{
		Debug.Log("Main: synced on " + platform + ", library and user data loaded");
		// Sends the usage log kept on disk from an offline session.
		ixbetro.LogSend();
		ShowStart();
	}

	private void OnSyncFail(bool isSyncError)
	{
		Debug.Log("Main: sync failed, offline: playing on the local user data");
		if (!LibraryManager.instance.LoadSaved())
		{
			Debug.LogError("Main: no library on this device yet: the game needs one sync with the server first");
			return;
		}
		ShowStart();
	}

	private void ShowStart()
	{
		// The sign-in's profile step (VKSDK/OKSDK.GetMe) blocked saving on pause.
		saveBlock = false;
		ContentHelper.instance.Init();
		// The store's products come from the bank library, loaded by now; the store answers later, so the bank
		// finds it ready when the player opens it.
		IAPManager.Instance.InitializePurchasing();
		SceneManager.instance.ShowStart();
	}

	private void OnApplicationPause(bool pause)
	{
		if (pause && !saveBlock)
		{
			UserData.instance.Save();
		}
	}

	/// <summary>
	/// "ru" for a Russian system, "en" for any other.
	/// </summary>
	public static string GetApplicationSystemLanguage()
	{
		return Application.systemLanguage == SystemLanguage.Russian ? "ru" : "en";
	}

	public static void OpenSupportWebView()
	{
		Omnidesk omnidesk = new OmnideskBuilder()
			.SetLocale(GetApplicationSystemLanguage())
			.SetPlatformID(SettingsManager.GetId())
			.SetPlatform(SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform))
			.SetProjectName("fairytale")
			.SetDevice(System.Uri.EscapeDataString(SystemInfo.deviceModel))
			.SetBuild(DeviceInfo.BundleVersion);

		WebView.Instance.OpenUrl(omnidesk.GetRequestURL());
	}
}

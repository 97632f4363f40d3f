using Garmerel.Log;
using Garmerel.Log.Node;
using Garmerel.Log.Widget;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tests;

/// <summary>The debug HUD (LoadScene's "HUD": HUDDelegate with its nodes and widget prefabs, as the example places it), the
/// console, the crash reports (DebugLogger) and the usage log (LogTable, IxbeTro).</summary>
public class DebugHudTests : LevelTest
{
	public DebugHudTests()
	{
		// A new process: LogTable's statics (its buffer, and its file path, fixed at first use) start afresh on this device.
		LogTable.jarr = new JArray();
		typeof(LogTable).GetField("PATH", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
			.SetValue(null, Application.persistentDataPath + "/LogTable.bin");
	}

	/// <summary>A tap on the HUD's open button, and a frame for the nodes.</summary>
	static void OpenHud()
	{
		HUDDelegate.Instance.openButton.onClick.Invoke();
		Engine.Run(1);
	}

	/// <summary>The system ends the app (no quit message), and with the process go its statics: the usage log's buffer, the
	/// log callback and the map's downloaded bundles.</summary>
	static void Kill()
	{
		Engine.Reset();
		LogTable.jarr = new JArray();
		DebugCallback.DebugCallback.logCallback = null;
		((System.Collections.IDictionary)typeof(DLCManager).GetField("assetBundleRefs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		pumpkin.swf.MovieClipPlayer.rootResourceLoader = new pumpkin.swf.BuiltinResourceLoader();
	}

	static T Node<T>() where T : HUDNode => HUDDelegate.Instance.GetComponentInChildren<T>(true);

	static void Tap(HUDNode node) => node.nodeButton.onClick.Invoke();

	[Fact]
	public void OpeningTheHudFiresOnShowEventAndLocksTheMapUntilItCloses()
	{
		BootToMap();
		int shown = 0;
		HUDDelegate.Instance.OnShowEvent += () => shown++;
		OpenHud();
		Assert.Equal(1, shown);
		Assert.True(HUDDelegate.Instance.nodesPanel.activeSelf);
		Assert.False(TouchZoom.touchAvailable || TouchMove.touchAvailable || SceneManager.instance.GetTouchControlStatus());
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingWindowController>());

		HUDDelegate.Instance.CloseHUD();
		Assert.False(HUDDelegate.Instance.nodesPanel.activeSelf);
		Assert.True(TouchZoom.touchAvailable && TouchMove.touchAvailable && SceneManager.instance.GetTouchControlStatus());
		Engine.Run(3);
		Assert.Null(UnityEngine.Object.FindObjectOfType<LoadingWindowController>());
	}

	[Fact]
	public void EachOpeningShowsOnlyTheNodesTheSceneAllows()
	{
		BootToMap();
		OpenHud();
		Assert.True(Node<AddMoneyNode>().gameObject.activeSelf && Node<LevelUpNode>().gameObject.activeSelf);
		HUDDelegate.Instance.CloseHUD();

		// The start scene: no cheats on the player's data; the console everywhere.
		SceneManager.instance.ShowStart();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "StartScene", 20));
		OpenHud();
		Assert.False(Node<AddMoneyNode>().gameObject.activeSelf || Node<LevelUpNode>().gameObject.activeSelf);
		Assert.True(Node<ConsoleNode>().gameObject.activeSelf);
	}

	[Fact]
	public void TheAddMoneyNodeAdds50000CoinsAndSavesThem()
	{
		BootToMap();
		string coins = CurrencyLibrary.instance.GetItem(2).name;
		int before = UserData.instance.money.GetCount(coins);
		int changes = 0;
		UserData.instance.money.onMoneyChange += () => changes++;
		OpenHud();
		Tap(Node<AddMoneyNode>());
		Tap(Node<AddMoneyNode>());

		Assert.Equal(before + 100000, UserData.instance.money.GetCount(coins));
		Assert.Equal(2, changes);
		JObject saved = JObject.Parse(PlayerPrefs.GetString(UserDataManager.GetCurrentUserDataPlatform()));
		Assert.Equal(before + 100000, (int)saved["money"][coins]);
	}

	[Fact]
	public void TheLevelUpWidgetCompletesTheLevelsUpToTheOneTypedWithItsStarsAndReturnsToTheMap()
	{
		BootToMap();
		OpenHud();
		Tap(Node<LevelUpNode>());
		LevelUpWidget widget = HUDDelegate.Instance.GetComponentInChildren<LevelUpWidget>();

		// Level 1 only as typed: rejected (a level above 1 is needed), the widget stays open.
		widget.levelText.text = "1";
		widget.starsText.text = "3";
		widget.GoClick();
		Assert.Equal(2, UserData.instance.CurrentUnlockedLevel.dotID);

		widget.levelText.text = "4";
		widget.GoClick();
		LevelStatisticsData stat = UserData.instance.levelStatistics;
		foreach (int dot in new[] { 2, 3 })
		{
			LevelLibItem level = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, dot);
			Assert.Equal(3, stat.GetStatistics(level.id).bestStarCount);
			Assert.Equal(level.gradingPoints[2], stat.GetStatistics(level.id).bestScore);
		}
		Assert.Equal(4, UserData.instance.CurrentUnlockedLevel.dotID);
		JToken saved = JObject.Parse(PlayerPrefs.GetString(UserDataManager.GetCurrentUserDataPlatform()))["statistics"]["level"];
		Assert.NotNull(saved[LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, 3).id.ToString()]);
		Engine.Run(2);
		Assert.True(widget == null, "the widget stays open");
		Assert.False(HUDDelegate.Instance.nodesPanel.activeSelf);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MapScene" && !SceneManager.instance.SplashVisible(), 20));
	}

	[Fact]
	public void TheLevelWinWidgetScoresTheThreeStarThresholdRecordsTheWinAndOpensTheWinWindow()
	{
		PlayLevel(2);
		OpenHud();
		Assert.True(Node<LevelWinNode>().gameObject.activeSelf);
		Tap(Node<LevelWinNode>());
		HUDDelegate.Instance.GetComponentInChildren<LevelWinWidget>().WinClick();

		Assert.Equal(LevelScene.levelLib.gradingPoints[2], LevelScene.levelData.score);
		Assert.Equal(3, UserData.instance.levelStatistics.GetStatistics(LevelScene.levelLib.id).bestStarCount);
		Assert.False(HUDDelegate.Instance.nodesPanel.activeSelf);
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<LevelWinWindowController>() != null, 30), "no win window");
	}

	[Fact]
	public void TheLevelFailWidgetTakesTheTurnsLeftAndOffersExtraMoves()
	{
		PlayLevel(2);
		OpenHud();
		Tap(Node<LevelFailNode>());
		HUDDelegate.Instance.GetComponentInChildren<LevelFailWidget>().LoseClick();

		Assert.Equal(0, LevelScene.levelData.turnLeftCount);
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<AdditionalMovesWindowController>()?.IsOpened() == true, 30), "no extra moves offer");
	}

	[Fact]
	public void ALoggedErrorIsListedInTheConsoleAndReportedToTheServerOnTheNextStart()
	{
		UseServer(true);
		BootToStart();
		OpenHud();
		Tap(Node<ConsoleNode>());
		ConsoleWidget console = HUDDelegate.Instance.GetComponentInChildren<ConsoleWidget>();
		Debug.LogWarning("hud test: a warning");
		Debug.LogError("hud test: an error");
		ConsoleItemView[] rows = console.content.GetComponentsInChildren<ConsoleItemView>();
		Assert.Equal(new[] { "hud test: a warning", "hud test: an error" }, rows.Select(r => r.label.text).ToArray());
		Assert.Equal(new[] { console.outputColor.Warning, console.outputColor.Error }, rows.Select(r => r.label.color).ToArray());
		rows[1].button.onClick.Invoke();
		Assert.StartsWith("hud test: an error", console.detailText.text);

		BootToStart();
		Assert.True(Engine.RunUntil(() => server.ReceivedRequests.Any(r => r.Path.EndsWith("/elastic.php") && r.Fields["data"].Contains("hud test: an error")), 10),
			"no crash report");
		JObject report = JObject.Parse(server.ReceivedRequests.Last(r => r.Path.EndsWith("/elastic.php") && r.Fields["data"].Contains("hud test: an error")).Fields["data"]);
		Assert.Equal("error", (string)report["index_type"]);
		Assert.Equal("debug", (string)report["data"]["mobile"]["build_type"]);
		// The report carries the messages logged before the error.
		Assert.Contains("hud test: a warning", (string)report["data"]["mobile"]["error"]["log"]);
	}

	[Fact]
	public void OnANewAppVersionTheStoredErrorsAreDroppedUnsent()
	{
		UseServer(true);
		BootToStart();
		Debug.LogError("hud test: an old version's error");
		string version = Application.version;
		try
		{
			Application.version = "9.9.9";
			BootToStart();
			Engine.Run(30);
			Assert.DoesNotContain(server.ReceivedRequests, r => r.Path.EndsWith("/elastic.php"));
			Assert.Equal("", PlayerPrefs.GetString("error.log"));
		}
		finally { Application.version = version; }
	}

	[Fact]
	public void WithNoNetworkTheUsageLogGoesToItsFileAndIsSentOnTheNextStart()
	{
		UseServer(true);
		BootToStart();
		string file = Application.persistentDataPath + "/LogTable.bin";

		// The network drops; the player leaves the app: IxbeTro logs the user and, offline, keeps it in its file unsent.
		UseServer(false);
		log.Clear();
		Engine.SendApplicationPause(true);
		Assert.True(Engine.RunUntil(() => File.Exists(file) && File.ReadAllText(file).Contains("log_user"), 10), "no usage log file");
		Assert.DoesNotContain(log, l => l.StartsWith("Log send request"));

		// The system ends the paused app; the next start is online again.
		Kill();
		UseServer(true);
		BootToStart();
		Assert.True(Engine.RunUntil(() => server.ReceivedRequests.Any(r => r.Fields.GetValueOrDefault("method") == "mobile_log"), 10), "no usage log sent");
		GameServer.ReceivedRequest sent = server.ReceivedRequests.Single(r => r.Fields.GetValueOrDefault("method") == "mobile_log");
		Assert.Equal("send", sent.Fields["action"]);
		Assert.Contains(JArray.Parse(sent.Fields["data"]), e => (string)e["table"] == "log_user");
		Assert.Empty(JArray.Parse(File.ReadAllText(file)));
	}

	[Fact]
	public void ABankLeftOpenWhenTheAppIsKilledIsReportedAndOnceSuspectItsReportCarriesTheStepsOfTheNextOpening()
	{
		// Each run opens the bank from the map and the system ends the app with it open (no quit); the next start reports
		// the open tracking. The first report has no steps: they are recorded only once "Bank" is suspect.
		for (int run = 0; run < 2; run++)
		{
			BootToMap();
			Click(Find("UI Root", "moneyBtn"));
			Assert.True(Engine.RunUntil(() => Window<BankItemController>() != null, 5), "the bank shows no packs");
			Kill();
		}
		BootToStart();
		Assert.True(Engine.RunUntil(() => server.ReceivedRequests.Count(r => r.Path.EndsWith("/elastic.php") && r.Fields["data"].Contains("\"tracking\":\"Bank\"")) == 2, 10),
			"no second bank report");
		string[] logs = server.ReceivedRequests.Where(r => r.Path.EndsWith("/elastic.php"))
			.Select(r => JObject.Parse(r.Fields["data"])["data"]["mobile"]["error"])
			.Where(e => (string)e["tracking"] == "Bank").Select(e => (string)e["log"]).ToArray();
		Assert.Equal(new[] { "", "CreateWindowItems, " }, logs);
	}

	[Fact]
	public void TheTransformGemsWidgetTurnsATappedGemIntoItsModesSpecialUntilItCloses()
	{
		PlayLevel(9);
		OpenHud();
		Tap(Node<TransformGemsNode>());
		TransformGemsWidget widget = HUDDelegate.Instance.GetComponentInChildren<TransformGemsWidget>();
		Assert.False(HUDDelegate.Instance.nodesPanel.activeSelf);
		widget.dropdown.onValueChanged.Invoke(2);   // the tester picks the bomb mode
		CellData cell = Cell(0, 0);
		Touch(cell);
		Assert.Same(GemLibrary.instance.bombItem, cell.gem.libItem);

		widget.Close();
		Assert.False(PlayPanel.instance.isALTPressed || PlayPanel.instance.isSHIFTPressed || PlayPanel.instance.isCTRLPressed);
	}
}

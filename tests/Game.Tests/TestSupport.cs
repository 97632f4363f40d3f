using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

/// <summary>Each test starts the engine stand-in afresh with its own data folder (a new "device").</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Engine.Reset();
		Engine.DataPath = dataPath;
		// The player's cloud (the Play Games saved games stand-in's folder) starts empty too, shared by the test's devices.
		Environment.SetEnvironmentVariable("GPG_SAVES_DIR", Path.Combine(dataPath, "cloud"));
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}

/// <summary>The game server stand-in on a free loopback port (GAME_SERVER points at it) and the load scene's Main,
/// disabled so that its Start does not boot the game: it holds the server client and hosts the requests' coroutines.</summary>
public abstract class ServerTest : GameTest
{
	protected readonly GameServer.GameServerHost server = GameServer.GameServerHost.Start();

	protected ServerTest()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER", server.Url);
		NewDevice(dataPath);
	}

	/// <summary>A start on the device with this data folder; the static device id and user data begin afresh.</summary>
	protected static void NewDevice(string folder)
	{
		Engine.Reset();
		Engine.DataPath = folder;
		Garmerel.Native.Crossplatform.SharedPrefs.UniqueId = null;
		UserData.instance.Init();
		LevelLibrary.instance = null;   // the libraries come with the sync
		Engine.Place("Main", typeof(Main)).GetComponent<Main>().enabled = false;
	}

	/// <summary>Signs in as this account (settings) and syncs as Main does; true when the sync succeeded.</summary>
	protected static bool Sync(string platform, string id)
	{
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.platform, platform);
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.id, id);
		bool? ok = null;
		PlatformCurrent.Sync((changed, name) => ok = true, syncError => ok = false);
		Assert.True(Engine.RunUntil(() => ok != null, 10));
		return ok.Value;
	}

	/// <summary>Sends a request through its TALTETRA class; the reply's "response" once its callback ran.</summary>
	protected static Newtonsoft.Json.Linq.JToken Send(Action<Action<TALTETRA.Request.ResponseStatus, string>> request)
	{
		string reply = null;
		var status = TALTETRA.Request.ResponseStatus.ERROR;
		request((s, text) => { status = s; reply = text ?? ""; });
		Assert.True(Engine.RunUntil(() => reply != null, 10));
		Assert.Equal(TALTETRA.Request.ResponseStatus.READY, status);
		return Newtonsoft.Json.Linq.JToken.Parse(reply)["response"];
	}

	public override void Dispose()
	{
		base.Dispose();
		server.Dispose();
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
	}
}

/// <summary>The start as the example makes it: GameSetup's scenes and prefabs, and LoadScene's Main booting the game
/// against the game server stand-in (GAME_SERVER; restored afterwards).</summary>
public abstract class BootTest : GameTest
{
	readonly string gameServer = Environment.GetEnvironmentVariable("GAME_SERVER");
	protected GameServer.GameServerHost server;
	/// <summary>The log of the last boot.</summary>
	protected readonly List<string> log = new List<string>();

	/// <summary>The server stand-in on a free port, or (online false) a closed port: no server.</summary>
	protected void UseServer(bool online)
	{
		server?.Dispose();
		server = online ? GameServer.GameServerHost.Start() : null;
		Environment.SetEnvironmentVariable("GAME_SERVER", online ? server.Url : "http://127.0.0.1:9");
	}

	/// <summary>The app started afresh on this device (data folder kept, the last run's statics gone), frames run until
	/// the start scene is up.</summary>
	protected void BootToStart(string folder = null)
	{
		StartApp(folder);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "StartScene", 20), "no start scene");
		Engine.Run(2);
	}

	/// <summary>The app started afresh as BootToStart starts it, with no frame run yet; on another device when given
	/// that device's data folder.</summary>
	protected void StartApp(string folder = null)
	{
		Quit();
		Engine.Reset();
		Engine.DataPath = folder ?? dataPath;
		Garmerel.Native.Crossplatform.SharedPrefs.UniqueId = null;
		UserData.instance.Init();
		UserData.instance.lastTale = Main.messageShowCount = 0;   // kept in memory for one run only
		UserData.instance.firstName = UserData.instance.lastName = null;   // so are the names a sign-in gave
		UserData.instance.isCloudAuthSynced = false;   // a new process's values, until a save on the device sets them
		UserData.instance.dailyBonusLastTaken = default;
		Garmerel.Native.Crossplatform.Cloud.CloudDelegate.RemoveAllListiners();
		// HomeIcon's Java class goes with the process, and with it the receiver object it made.
		typeof(HomeIcon).GetField("javaClass", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		// So does AppsFlyerHelper's start, which reads the device id kept on the device (else the sync sends none).
		typeof(AppsFlyerHelper).GetField("_isInited", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		VKSDK.isInit = false;   // and the VK SDK's start (the session it keeps stays on the device)
		log.Clear();
		Application.logMessageReceived += (text, stack, type) => log.Add(text);
		GameSetup.Install();
		GameSetup.LoadFirstScene();
	}

	/// <summary>The app quits as Unity quits it: OnApplicationQuit, then OnDestroy for every object (a scene lets go of
	/// what it holds in statics, e.g. the map's downloaded bundles).</summary>
	protected static void Quit()
	{
		Engine.Quit();
		foreach (GameObject g in UnityEngine.Object.FindObjectsOfType<GameObject>())
			if (g != null && g.transform.parent == null)
				UnityEngine.Object.DestroyImmediate(g);
	}

	/// <summary>A click on a button the way NGUI sends it: the UIEventListener's onClick.</summary>
	protected static void Click(GameObject button) => UIEventListener.Get(button).onClick(button);

	/// <summary>The child at this path of the scene object of this name.</summary>
	protected static GameObject Find(string objectName, string childPath) => GameObject.Find(objectName).transform.Find(childPath).gameObject;

	/// <summary>A press on a button the way NGUI sends it: the UIEventListener's onPress, down.</summary>
	protected static void Press(GameObject button) => UIEventListener.Get(button).onPress(button, true);

	/// <summary>The open object of this type (a window, a scene's interface).</summary>
	protected static T Window<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>();

	protected static GameObject Child(Component owner, string path) => owner.transform.Find(path).gameObject;

	/// <summary>The map's pillows, also those out of view (MapScene hides them).</summary>
	protected static Pillow[] Pillows => GameObject.Find("MapScene")?.transform.Find("PillowsAndDots/Pillows").GetComponentsInChildren<Pillow>(true) ?? new Pillow[0];

	protected static Pillow PillowOf(int level) => Pillows.Single(p => p.level.id == level);

	/// <summary>A tap on the map as NGUI sends it when no widget is hit (UICamera.fallThrough gets OnClick): the camera is
	/// scrolled over the target first, and the tap lands on its centre.</summary>
	protected static void Tap(Transform target)
	{
		Transform cam = tk2dCamera.Instance.transform;
		cam.position = new Vector3(target.position.x, target.position.y, cam.position.z);
		Engine.Step();
		Input.mousePosition = cam.GetComponent<Camera>().WorldToScreenPoint(target.position);
		UICamera.fallThrough.SendMessage("OnClick");
		Engine.Run(2);
	}

	/// <summary>Boots (on the server stand-in unless one runs already) with levels 1..won won (as LevelScene records a win);
	/// beforeMap runs on the start scene; then the start's Play opens the map, and frames run until it is up.</summary>
	protected void BootToMap(int won = 1, Action beforeMap = null)
	{
		if (server == null)
			UseServer(true);
		BootToStart();
		for (int id = 1; id <= won; id++)
			UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 1200);
		beforeMap?.Invoke();
		Click(Find("StartPanel", "playBtn"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MapScene" && Window<MapUI>() != null && !SceneManager.instance.SplashVisible(), 20), "no map");
		Engine.Run(2);
	}

	public override void Dispose()
	{
		Quit();
		base.Dispose();
		server?.Dispose();
		Environment.SetEnvironmentVariable("GAME_SERVER", gameServer);
	}
}

/// <summary>A level played as the game opens it: a player who has won the levels before it (as LevelScene records a win).</summary>
public abstract class LevelTest : BootTest
{
	protected static LevelData Level => LevelScene.levelData;
	protected static CellData Cell(int row, int col) => Level.cells.matrix[row][col];

	/// <summary>The pointer on a cell's centre as the field's camera sees it.</summary>
	static void PointAt(CellData cell)
	{
		Vector3 panel = PlayPanel.instance.transform.localPosition;
		Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(panel.x + cell.col * PlayPanel.CELL_WIDTH, panel.y - cell.row * PlayPanel.CELL_HEIGHT));
	}

	/// <summary>A finger on a cell, pressed, moved onto another cell when given (a drag), released: NGUI hands touches that
	/// hit no widget to UICamera.fallThrough, the field.</summary>
	protected static void Touch(CellData cell, CellData dragTo = null)
	{
		GameObject field = UICamera.fallThrough;
		PointAt(cell);
		field.SendMessage("OnPress", true);
		if (dragTo != null)
		{
			PointAt(dragTo);
			field.SendMessage("OnDrag", Vector2.zero);
		}
		field.SendMessage("OnPress", false);
	}

	/// <summary>No line anywhere on the field but the one of colour 1 to make at the bottom left: (5,2) onto (6,2).</summary>
	protected static void LeaveOneLineAtTheBottomLeft()
	{
		foreach (CellData c in Level.cells.list)
			c.gem.ChangeColor(ColorLibrary.instance.GetItem(2 + (2 * c.row + c.col) % 4));
		foreach (var (r, c) in new[] { (6, 0), (6, 1), (5, 2) })
			Cell(r, c).gem.ChangeColor(ColorLibrary.instance.GetItem(1));
	}

	/// <summary>Boots (on the server stand-in unless UseServer(false) ran before), opens the usual level of this dot as the map
	/// does (SceneManager.ShowLevel) and runs frames until the field is loaded and the prestart window has resumed play.</summary>
	protected void PlayLevel(int dotId)
	{
		if (server == null && Environment.GetEnvironmentVariable("GAME_SERVER") != "http://127.0.0.1:9")
			UseServer(true);
		BootToStart();
		LevelLibItem level = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, dotId);
		WinTheLevelsBefore(dotId);
		SceneManager.instance.ShowLevel(level, null);
		WaitForPlay(level);
	}

	/// <summary>The usual levels before this dot won, as LevelScene records a win, so that it opens.</summary>
	protected static void WinTheLevelsBefore(int dotId)
	{
		for (int dot = 1; dot < dotId; dot++)
			UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, dot), 1200);
	}

	/// <summary>Frames run until this level's field is loaded and the prestart window has resumed play.</summary>
	protected static void WaitForPlay(LevelLibItem level)
	{
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "LevelScene" && LevelScene.levelData?.levelLib == level
			&& PlayPanel.IsAvailable() && LevelUI.onDrag && UnityEngine.Object.FindObjectOfType<PrestartLevelWindowController>() == null, 20),
			"the level did not start");
	}
}

using UnityEngine;

namespace Game.Tests;

public class MapTests : BootTest
{
	/// <summary>Boots, records these wins (level id, score) as LevelScene does, and opens the map from the start panel's Play.
	/// The map hint (tutorial scenario 12) counts as seen.</summary>
	void OpenMap(params (int level, int score)[] wins) => OpenMap(false, wins);

	/// <summary>The same, signed in first (signIn) with the OK account the social stand-in has current, as the sign-in window's
	/// OK button signs in.</summary>
	void OpenMap(bool signIn, params (int level, int score)[] wins)
	{
		UseServer(true);
		BootToStart();
		if (signIn)
		{
			SocialStandIn.Reset();
			bool? ok = null;
			Assets.Game.Scripts.SocialNetworking.OK.PlatformOK.Instance.SignIn((changed, platform) => ok = true, syncError => ok = false);
			// The callbacks set ok to true or false; ok.Value is read only after RunUntil returns
			// true, so by then it is never null.
			Assert.True(Engine.RunUntil(() => ok != null, 20) && ok.Value, "no sign-in");
			Main.messageShowCount = 1;   // the gifts inbox, which a ready chest opens once a run, was seen
		}
		foreach (var (level, score) in wins)
			UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(level), score);
		UserData.instance.tutorial.PassScenario(12);
		UserData.instance.Save();
		Click(Find("StartPanel", "playBtn"));
		WaitForMap();
	}

	/// <summary>
	/// All three conditions must hold together within 20: the scene is MapScene, at least one
	/// pillow exists, and the splash is hidden.
	/// </summary>
	static void WaitForMap() => Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MapScene" && Pillows.Length > 0
		&& !SceneManager.instance.SplashVisible(), 20), "no map");

	/// <summary>
	/// Finds the named child, which may be a slash-separated path, under owner and returns its
	/// UILabel text.
	/// </summary>
	static string Label(Component owner, string field) => owner.transform.Find(field).GetComponent<UILabel>().text;

	static int Coins => UserData.instance.money.GetCount(CurrencyLibrary.instance.GetItem(2));

	[Fact]
	public void TheMapOfZoneOneShowsItsLevelsWithTheStarsTheUserHas()
	{
		OpenMap((1, 1500), (2, 900));

		Assert.Equal(1, MapScene.currentZoneID);
		// Sorting the ids makes the check independent of the order of the pillows.
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Pillows.Select(p => p.level.id).OrderBy(i => i));
		// Collects which of the pillow's three star sprites are enabled. With the wins recorded
		// above, 1500 on level 1 lights stars 1 to 3, 900 on level 2 lights star 1 only, and the
		// unplayed level 3 lights none.
		int[] lit(int level) => new[] { 1, 2, 3 }.Where(i => PillowOf(level).transform.Find("starSpriteRenderer" + i).GetComponent<SpriteRenderer>().enabled).ToArray();
		Assert.Equal(new[] { 1, 2, 3 }, lit(1));
		Assert.Equal(new[] { 1 }, lit(2));
		Assert.Empty(lit(3));
		// The wins give 3 + 1 = 4 stars, out of 5 levels × 3 = 15.
		Assert.Equal("4/15", Label(Window<MapUI>(), "starsCountLabel"));
	}

	[Fact]
	public void AMapLevelTheLibraryLacksLeavesOutOnlyItsOwnPillow()
	{
		UseServer(true);
		BootToStart();
		// Level 4 is removed before the map opens. The test expects pillows 1, 2, 3 and 5 and the
		// chest still in place.
		LevelLibrary.instance.items.RemoveAll(l => l.id == 4);   // the zone's map is newer than the library
		UserData.instance.tutorial.PassScenario(12);
		SceneManager.instance.ShowMap(1);
		WaitForMap();
		Assert.Equal(new[] { 1, 2, 3, 5 }, Pillows.Select(p => p.level.id).OrderBy(i => i));
		Assert.NotNull(GameObject.Find("MapScene").transform.Find("PillowsAndDots/Pillows/chest_1"));
	}

	[Fact]
	public void TappingAnOpenPillowStartsItsLevelWhileLivesLastAndOpensTheNoLivesWindowWithout()
	{
		OpenMap((1, 1500), (2, 900));
		// Subtracting the current count brings the lives to exactly zero, whatever they were.
		UserData.instance.life.ChangeCount(-UserData.instance.life.count);
		Tap(PillowOf(3).transform);
		Assert.NotNull(Window<NoLivesWindowController>());

		UserData.instance.life.ChangeCount(1);
		Tap(PillowOf(3).transform);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "LevelScene", 10), "no level");
		Assert.Equal(3, LevelScene.levelLib.id);
	}

	[Fact]
	public void AChestWantsTheZonesStarsAndThenASignIn()
	{
		OpenMap((1, 1500), (2, 900));
		Transform chest = GameObject.Find("MapScene").transform.Find("PillowsAndDots/Pillows/chest_1");
		Assert.Equal("4/6", chest.Find("Chest/StarCount/Count").GetComponent<UILabel>().text);
		Tap(chest);
		// The chest wants 6 stars and the player has 4, so the alert asks for 6 − 4 = 2 more.
		Assert.Equal("Collect 2 more stars to open the chest.", Label(Window<AlertWindowController>(), "textLabel"));

		UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(3), 1600);
		Tap(chest);
		// With the stars now enough, a player who is not signed in is sent to the sign-in window
		// instead of the chest opening.
		Assert.NotNull(Window<AuthWindowController>());
	}

	[Fact]
	public void AChestOfASignedInPlayerWithTheStarsOpensAndPaysItsDropsOnce()
	{
		OpenMap(true, (1, 1500), (2, 2400));
		Transform chest = GameObject.Find("MapScene").transform.Find("PillowsAndDots/Pillows/chest_1");
		int coins = Coins;
		Tap(chest);
		Assert.Contains(1, UserData.instance.chests);
		Assert.True(chest.GetComponent<Animator>().GetBool("isClick"));
		Engine.RunFor(2);
		// The chest's drops add 30 coins; the second tap after it opened adds nothing more.
		Assert.Equal(coins + 30, Coins);
		Tap(chest);
		Engine.RunFor(2);
		Assert.Equal(coins + 30, Coins);
	}

	[Fact]
	public void ALockedPillowIgnoresTapsAndOneInTheCloudsShowsTheCloudsAlert()
	{
		OpenMap((1, 1500), (2, 900));
		// Level 3 is not won, so level 4 is still locked and the tap must change nothing.
		Tap(PillowOf(4).transform);
		Engine.RunFor(1);
		// No window of any kind opens, and the scene stays the map.
		Assert.Null(Window<WindowController>());
		Assert.Equal("MapScene", Application.loadedLevelName);

		// The zone of the under-construction trigger level, as the tales book or the next-zone button opens it.
		SceneManager.instance.ShowMap(4);
		Assert.True(Engine.RunUntil(() => Pillows.Any(p => p.level.id == 21), 20), "no map of zone 4");
		Tap(PillowOf(21).transform);
		Assert.Equal("New levels are coming soon!", Label(Window<AlertWindowController>(), "textLabel"));
	}

	[Fact]
	public void TheTalesBookTakesThePlayerToTheMapOfAnotherZone()
	{
		OpenMap((1, 1500), (2, 900), (3, 900), (4, 900), (5, 900));
		// Winning all five levels of zone 1 makes the map open on zone 2.
		Assert.Equal(2, MapScene.currentZoneID);
		Click(Find("UI Root", "bookBtn"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "TalesScene" && !SceneManager.instance.SplashVisible(), 10), "no tales book");
		Transform cards = Find("UI Root", "scrollView/Grid").transform;
		Assert.Equal(new[] { "1", "2", "3", "4" }, cards.Cast<Transform>().Select(c => c.name));
		Assert.Equal("5/5", Label(cards.Find("1/landscapeUi"), "levelsLabel"));
		Assert.Equal("???", Label(cards.Find("3/landscapeUi"), "levelsLabel"));
		Click(cards.Find("1/landscapeUi/playBtn").gameObject);
		WaitForMap();
		Assert.Equal(1, MapScene.currentZoneID);
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Pillows.Select(p => p.level.id).OrderBy(i => i));
		Assert.Equal(1, UserData.instance.lastTale);
	}

	[Fact]
	public void AZoneMapIsDownloadedOnceAndThenTakenFromTheCache()
	{
		OpenMap((1, 1500));
		// Requests are matched by URL path only, and Assert.Single demands exactly one download.
		string bundle = new Uri(BundleLibrary.instance.GetItemByZone(1).url).AbsolutePath;
		Assert.Single(server.ReceivedRequests, r => r.Path == bundle);

		// The next run of the app on this device.
		BootToStart();
		Click(Find("StartPanel", "playBtn"));
		WaitForMap();
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Pillows.Select(p => p.level.id).OrderBy(i => i));
		Assert.Single(server.ReceivedRequests, r => r.Path == bundle);
	}

	[Fact]
	public void TheZoneUnderConstructionLiesUnderFogFromItsFirstLevelToItsLast()
	{
		UseServer(true);
		BootToStart();
		Controls.instance.underConstructionTriggerLevel = 6;   // zone 2 (levels 6..9) is the one under construction
		for (int id = 1; id <= 5; id++)
			UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 1200);
		UserData.instance.tutorial.PassScenario(12);
		SceneManager.instance.ShowMap(2);
		WaitForMap();
		// Pieces 415 wide from level 6's pillow (x 300) to level 9's (x 1500).
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Count(r => r.name.StartsWith("Fog object")));
	}
}

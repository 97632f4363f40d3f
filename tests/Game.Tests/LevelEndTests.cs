/*
 * Plays levels to their ends and drives the windows that follow, reading results from UserData,
 * the PlayerPrefs save, the test server and UI labels. Level 9 is won by counting seven of its ten
 * colour-1 goal before a swap completes a line of three. It is lost by cutting its turns to one
 * before the same swap, which opens the extra moves offer. Buying, declining and lacking money are
 * checked on that offer and on the no-lives window, as are lives restored by the timer, boosts,
 * quitting, and the friends' top in both orientations.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using ZalmeNex;

namespace Game.Tests;

/// <summary>A level's end (prestart goals, win, lose and extra moves), boosts on the field, and lives.</summary>
public class LevelEndTests : LevelTest
{
	/// <summary>
	/// Reads the text of the UILabel on the child at childPath under the named object.
	/// </summary>
	static string Label(string objectName, string childPath) => Find(objectName, childPath).GetComponent<UILabel>().text;

	/// <summary>
	/// Sets the currency to an exact amount by adding the difference, which is negative when
	/// lowering it: from 150, SetMoney(100) adds -50.
	/// </summary>
	static void SetMoney(int coins) => UserData.instance.money.AddCount("currency", coins - UserData.instance.money.GetCount("currency"));

	/// <summary>Level 9's last turn played without meeting its goal (its start holds a line of three): the extra moves offer.</summary>
	static AdditionalMovesWindowController LoseOnTheLastTurn()
	{
		// Leaves exactly one turn: with 30 left it subtracts 29.
		Level.DecrementTurnCount(Level.turnLeftCount - 1);
		// The swap makes the line of three but not the goal and spends the last turn, so the level
		// ends unmet.
		Touch(Cell(6, 2), Cell(7, 2));
		// The window must be open, not merely present; the ?. keeps a missing window from throwing
		// while the wait runs.
		Assert.True(Engine.RunUntil(() => Window<AdditionalMovesWindowController>()?.IsOpened() == true, 30), "no extra moves offer");
		return Window<AdditionalMovesWindowController>();
	}

	/// <summary>Level 9 played to a win: its colour goal (10 of colour 1) short of the line of three its start holds.</summary>
	void WinLevel9(int earlierBest = 0)
	{
		PlayLevel(9);
		// An earlierBest of 0 records nothing, so the win below is the level's first result.
		if (earlierBest > 0)
			UserData.instance.levelStatistics.AddCompletionResult(LevelScene.levelLib, earlierBest);   // as an earlier win recorded it
		// Seven of the ten are counted beforehand, so the three in the line made below bring
		// colour 1 to ten and meet the goal.
		for (int i = 0; i < 7; i++)
			Level.IncrementColorCollection(ColorLibrary.instance.GetItem(1));
		Touch(Cell(6, 2), Cell(7, 2));
		Assert.True(Engine.RunUntil(() => Window<LevelWinWindowController>() != null, 30), "no win window");
	}

	[Fact]
	public void ALostLifeComesBackAfterItsIntervalThroughTheScheduledCheckAndTheMapShowsIt()
	{
		BootToMap();
		PlayerLifeData life = UserData.instance.life;
		life.ChangeCount(-1);   // as the fail window takes one
		Assert.Equal("4/5", Label("UI Root", "lifeCountLabel"));
		// The stored time of the last refill: the interval runs out a second from now.
		JObject saved = life.ToJson();
		// Due time is the last refill plus the period, so this makes the next life due one second
		// from now: with a period of 1800 the stored value is now minus 1799.
		saved["lastAutoIncrementTime"] = PFExtension.GetTimestamp() - life.autoIncrementPeriod + 1;
		// Loading the altered save is what moves the clock; the count stays at 4 until the
		// scheduled check runs.
		life.LoadFromSave(saved);
		Assert.Equal(4, life.count);
		// Nothing here raises the count: the life can only come back through the game's own
		// scheduled check within the limit of 5.
		Assert.True(Engine.RunUntil(() => life.count == 5, 5), "no life came back");
		Assert.Equal("5/5", Label("UI Root", "lifeCountLabel"));
		Assert.Equal("Full", Label("UI Root", "lives/lifeTimeLabel"));
	}

	[Fact]
	public void TheNoLivesWindowSellsTheMissingLivesAsOnePackForItsPrice()
	{
		BootToMap();
		// From five lives, three lost leaves 2, which the pack below must fill back to 5.
		UserData.instance.life.ChangeCount(-3);
		SetMoney(100);
		Click(Find("UI Root", "livesBtn"));
		Engine.Run(2);
		var window = Window<NoLivesWindowController>();
		// The buy label names the whole missing count, 3, as one pack.
		Assert.Equal("+3 lives", Label(window.name, "buyLabel"));
		Press(Find(window.name, "buyBtn"));
		Engine.RunFor(0.5f);
		Assert.Equal(5, UserData.instance.life.count);
		Assert.Equal(70, UserData.instance.money.GetCount("currency"));   // the 3-lives pack costs 30
		Assert.Null(Window<NoLivesWindowController>());
	}

	[Fact]
	public void WithoutTheMoneyForTheLivesPackNothingIsBoughtAndTheBankOpens()
	{
		BootToMap();
		UserData.instance.life.ChangeCount(-3);
		// 29 is one short of the 30 the 3-lives pack costs.
		SetMoney(29);
		Click(Find("UI Root", "livesBtn"));
		Engine.Run(2);
		Press(Find(Window<NoLivesWindowController>().name, "buyBtn"));
		Assert.True(Engine.RunUntil(() => Window<WindowBankController>() != null, 5), "no bank");
		// After the bank opens, a little more time shows nothing changed: still 2 lives and 29
		// coins, and the no-lives window gone.
		Engine.RunFor(0.5f);
		Assert.Equal(2, UserData.instance.life.count);
		Assert.Equal(29, UserData.instance.money.GetCount("currency"));
		Assert.Null(Window<NoLivesWindowController>());
	}

	[Fact]
	public void ThePrestartWindowListsTheLevelsGoalsWhilePlayWaitsThenPlayResumes()
	{
		UseServer(true);
		BootToStart();
		WinTheLevelsBefore(6);
		LevelLibItem level = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, 6);   // 900 points, 3 nuts
		SceneManager.instance.ShowLevel(level, null);
		Assert.True(Engine.RunUntil(() => Window<PrestartLevelWindowController>()?.IsOpened() == true, 20), "no prestart window");
		var window = Window<PrestartLevelWindowController>();
		// Every non-empty label in the window, in child order, must be exactly the point goal and
		// the nut count, so any other text fails.
		Assert.Equal(new[] { "900", "3" }, window.GetComponentsInChildren<UILabel>().Select(l => l.text).Where(t => t != ""));
		// Dragging on the field stays off while the window is up and comes back once the window
		// closes by itself, with no input sent.
		Assert.False(LevelUI.onDrag);
		Assert.True(Engine.RunUntil(() => Window<PrestartLevelWindowController>() == null, 5), "the window stayed");
		Assert.True(LevelUI.onDrag);
	}

	[Fact]
	public void AWonLevelSavesItsScoreAndStarsSendsTheSyncAndTheWinWindowShowsTheStars()
	{
		WinLevel9();
		// The star count comes from the level's grading of the final score; GetStatistics must
		// hold both as the best.
		int score = Level.score, stars = LevelScene.levelLib.GetCompleteStarsCount(score), id = LevelScene.levelLib.id;
		Assert.InRange(stars, 1, 3);
		var result = UserData.instance.levelStatistics.GetStatistics(id);
		Assert.Equal((score, stars), (result.bestScore, result.bestStarCount));
		// Saved on the device (the user's save in PlayerPrefs) and sent to the server, which stored it.
		Assert.Equal(score, SavedBestScore(id));
		// The sync is matched by its method field and a level_statistics field holding the id and
		// score: for id 9 and score 1500 the text "[9,1500,".
		Assert.True(Engine.RunUntil(() => server.ReceivedRequests.Any(r => r.Fields.GetValueOrDefault("method") == "mobile_sync"
			&& r.Fields.GetValueOrDefault("level_statistics", "").Contains("[" + id + "," + score + ",")), 10), "no sync");
		// The server stores the score as the first entry under the level's id in the user's
		// Levels.
		Assert.Equal(score, (int)server.GetUser("local", Garmerel.Native.Crossplatform.SharedPrefs.UniqueId)["Levels"][id.ToString()][0]);
		// Counts the win window's star animators with isStar set until they match the stars
		// earned.
		Assert.True(Engine.RunUntil(() => Window<LevelWinWindowController>().GetComponentsInChildren<Animator>().Count(a => a.GetBool("isStar")) == stars, 5));
	}

	/// <summary>The best score of this level in the user's save on the device (PlayerPrefs, under the account).</summary>
	static int SavedBestScore(int levelId)
	{
		// The save key joins platform and id with an underscore, such as "vk_1001".
		string account = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform) + "_" + SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
		return (int)JObject.Parse(PlayerPrefs.GetString(account))["statistics"]["level"][levelId.ToString()]["bestScore"];
	}

	[Fact]
	public void AReplayThatScoresLowerKeepsTheBestScoreAndItsStars()
	{
		// The earlier best of 100000 is above what the replay scores (checked below), so the
		// stored best and its 3 stars must stay.
		WinLevel9(earlierBest: 100000);
		int id = LevelScene.levelLib.id;
		Assert.True(Level.score < 100000);
		var result = UserData.instance.levelStatistics.GetStatistics(id);
		Assert.Equal((100000, 3), (result.bestScore, result.bestStarCount));
		Assert.Equal(100000, SavedBestScore(id));
	}

	[Fact]
	public void ALostLevelOffersExtraMovesAndBuyingThemTakesTheMoneyAddsTheTurnsAndPlayGoesOn()
	{
		PlayLevel(9);
		SetMoney(100);
		var window = LoseOnTheLastTurn();
		// buyLabel shows the price, 9, and buyCountLabel the 5 turns it adds.
		Assert.Equal(("9", "+5"), (Label(window.name, "buyLabel"), Label(window.name, "buyCountLabel")));   // extra moves: 5 for 9
		Press(Find(window.name, "buyBtn"));
		Engine.RunFor(0.5f);
		// 100 - 9 = 91, and the turns go from 0 to exactly 5.
		Assert.Equal(91, UserData.instance.money.GetCount("currency"));
		Assert.Equal(5, Level.turnLeftCount);
		Assert.Equal("5", Label("UI Root", "portraitUI/RestrictionPanel/labelCount"));
		Assert.Null(Window<AdditionalMovesWindowController>());
		// The level is not marked done and input is allowed again, so play continues.
		Assert.False(LevelScene.playDone);
		Assert.True(PlayPanel.instance.interactionAllowed);
	}

	[Fact]
	public void OnATimeLevelOutOfTimeTheOfferSellsExtraSecondsAndPlayGoesOn()
	{
		PlayLevel(8);
		SetMoney(100);
		// With the clock at zero, the swap below ends the level and brings the offer.
		Level.SetCounterToZero();   // the clock has run down
		Touch(Cell(6, 0), Cell(6, 1));
		Assert.True(Engine.RunUntil(() => Window<AdditionalMovesWindowController>()?.IsOpened() == true, 30), "no offer");
		var window = Window<AdditionalMovesWindowController>();
		Assert.Equal(("9", "+15"), (Label(window.name, "buyLabel"), Label(window.name, "buyCountLabel")));   // the timer skip
		Press(Find(window.name, "buyBtn"));
		Engine.RunFor(0.5f);
		Assert.Equal(91, UserData.instance.money.GetCount("currency"));
		// The 15 bought seconds are read at the current timestamp and may already have ticked down
		// to 14.
		Assert.InRange(Level.GetLeftTime(PFExtension.GetTimestamp()), 14, 15);
		Assert.Null(Window<AdditionalMovesWindowController>());
		Assert.False(LevelScene.playDone);
		// A second swap starting proves input is back: the helper's check finds interactionAllowed
		// false once a swap is under way.
		Touch(Cell(6, 0), Cell(6, 1));
		Assert.False(PlayPanel.instance.interactionAllowed, "no swap started");
	}

	[Fact]
	public void WithoutTheMoneyForExtraMovesNothingIsBoughtAndTheBankOpens()
	{
		PlayLevel(9);
		// 8 is one short of the price of 9.
		SetMoney(8);
		var window = LoseOnTheLastTurn();
		Press(Find(window.name, "buyBtn"));
		Assert.True(Engine.RunUntil(() => Window<WindowBankController>() != null, 5), "no bank");
		Assert.Equal(8, UserData.instance.money.GetCount("currency"));
		// Nothing is added: turns stay at 0 and the level stays done.
		Assert.Equal(0, Level.turnLeftCount);
		Assert.True(LevelScene.playDone);
	}

	[Fact]
	public void AMagicCrossUsedOnTheFieldSpendsOneAndClearsItsRowAndColumn()
	{
		PlayLevel(9);
		int owned = UserData.instance.boosts[BoostLibrary.ID_MAGIC_CROSS];
		Assert.True(owned > 0);
		BoostItemController button = UnityEngine.Object.FindObjectsOfType<BoostItemController>()
			.Single(b => b.boostData.id == BoostLibrary.ID_MAGIC_CROSS && b.gameObject.activeInHierarchy);
		button.gameObject.SendMessage("OnClick");   // NGUI's click on the boosts panel's button
		CellData target = Cell(4, 4);
		// The gems in the target's row and column are taken before the touch, as those cells hold
		// new gems afterwards.
		List<GemData> crossed = Level.cells.list.Where(c => c.row == target.row || c.col == target.col).Select(c => c.gem).ToList();
		Touch(target);
		// Done when input is allowed again and no boost is held active.
		Assert.True(Engine.RunUntil(() => PlayPanel.instance.interactionAllowed && PlayPanel.instance.ActiveBoost == null, 10), "the boost did not act");
		Assert.Equal(owned - 1, UserData.instance.boosts[BoostLibrary.ID_MAGIC_CROSS]);
		Assert.Equal((owned - 1).ToString(), button.CountLabel.text);
		Assert.All(crossed, g => Assert.DoesNotContain(g, Level.gems.list));
	}

	[Fact]
	public void TheVortexHoldsTheFieldWhileItShufflesThenPlayGoesOn()
	{
		PlayLevel(9);
		UserData.instance.AddBoost(BoostLibrary.ID_MYSTICAL_VORTEX, 1);   // one bought before
		Engine.Run(2);
		int owned = UserData.instance.boosts[BoostLibrary.ID_MYSTICAL_VORTEX];
		UnityEngine.Object.FindObjectsOfType<BoostItemController>()
			.Single(b => b.boostData.id == BoostLibrary.ID_MYSTICAL_VORTEX && b.gameObject.activeInHierarchy).gameObject.SendMessage("OnClick");
		Engine.Run(2);
		// Two frames after the click the shuffle is under way and the field blocks input.
		Assert.False(PlayPanel.instance.interactionAllowed, "the field is open while the gems whirl");
		Assert.True(Engine.RunUntil(() => PlayPanel.instance.interactionAllowed, 10), "the shuffle did not end");
		Assert.Equal(owned - 1, UserData.instance.boosts[BoostLibrary.ID_MYSTICAL_VORTEX]);
	}

	[Fact]
	public void DecliningTheExtraMovesEndsInTheFailWindowWhichTakesALife()
	{
		PlayLevel(9);
		var window = LoseOnTheLastTurn();
		Press(Find(window.name, "closeBtn"));
		Assert.True(Engine.RunUntil(() => Window<LevelFailWindowController>()?.IsOpened() == true, 5), "no fail window");
		// One more frame lets the fail window take its life, from 5 to 4; a loss records no
		// statistics.
		Engine.Run(1);
		Assert.Equal(4, UserData.instance.life.count);
		Assert.Null(UserData.instance.levelStatistics.GetStatistics(LevelScene.levelLib.id));
		// Replay while lives remain: the level starts again.
		Press(Find(Window<LevelFailWindowController>().name, "replayBtn"));
		// The replay counts as done once LevelScene is loaded again with its full 30 turns and the
		// fail window gone.
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "LevelScene" && Level.turnLeftCount == 30 && Window<LevelFailWindowController>() == null, 10), "no replay");
	}

	[Fact]
	public void QuittingALevelFromItsSettingsCostsALifeSavedAndGoesToTheMap()
	{
		PlayLevel(9);
		Click(Find("UI Root", "settingsBtn"));
		Engine.Run(2);
		Press(Find(Window<SettingsWindowController>().name, "_exitBtn"));
		Assert.True(Engine.RunUntil(() => Window<AbortLevelWindowController>() != null, 5), "no abort window");
		Engine.Run(2);
		Click(Find(Window<AbortLevelWindowController>().name, "confirmButton"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MapScene" && Window<MapUI>() != null, 20), "no map");
		Assert.Equal(4, UserData.instance.life.count);
		string account = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform) + "_" + SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
		// The lost life is already in the device save under the platform and id key, not only in
		// memory.
		Assert.Equal(4, (int)JObject.Parse(PlayerPrefs.GetString(account))["life"]["count"]);
	}

	[Fact]
	public void LeavingTheAppInTheMiddleOfALevelCostsALifeOnTheNextStart()
	{
		PlayLevel(9);
		// Booting again without ending the level counts as leaving it, and the next start takes
		// the life.
		BootToStart();
		Assert.Equal(4, UserData.instance.life.count);
	}

	[Fact]
	public void ASyncedPlayersWinShowsTheFriendsTopWithTheirScoreLaidOutForTheScreen()
	{
		// The player signed in with VK before (as the sign-in leaves the settings); the device is held in landscape.
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.platform, "vk");
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.id, "1001");
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.isSynchronized, "true");
		PlayerPrefs.Save();
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		// The finally block sets portrait back whatever fails, so later tests do not start in
		// landscape.
		try
		{
			WinLevel9();
			// The friends' top (only the player here): the player's score on the first board, the boards in a column.
			Transform top = Window<LevelWinWindowController>().transform.Find("topPanel");
			// With only the player in the top, the gold board's count must equal the level score.
			Assert.True(Engine.RunUntil(() => top.Find("gold/Stars/Count").GetComponent<UILabel>().text == Level.score.ToString(), 5), "no top");
			// In landscape the boards stack in a column, so gold sits at x 0.
			Assert.Equal(0, top.Find("gold").localPosition.x);
			// Turned to portrait: the boards in a row.
			Screen.orientation = ScreenOrientation.Portrait;
			Engine.Run(1);
			// After the turn to portrait and one frame, the row layout puts gold at y -630.
			Assert.Equal(-630, top.Find("gold").localPosition.y);
		}
		finally { Screen.orientation = ScreenOrientation.Portrait; }
	}
}

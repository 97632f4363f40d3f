using Garmerel.Native.Crossplatform;
using UnityEngine;

namespace Game.Tests;

public class TutorialSettingsTests : LevelTest
{
	[Fact]
	public void SoundTurnedOffInSettingsIsSavedAndAudioManagerPlaysNoSoundsEvenAfterARestart()
	{
		BootToMap();
		Click(Find("UI Root", "settingsBtn"));
		Engine.Run(2);
		Press(Window<SettingsWindowController>().transform.Find("_soundTriger").gameObject);
		Assert.Equal("0", SettingsManager.GetSettingValue(SettingsManager.SETTINGS.soundEnabled));
		Assert.Null(AudioManager.instance.Play("click", false, AudioManager.instance.gameObject));

		BootToStart();
		Assert.False(AudioManager.instance.GetSoundEnabled());
		Assert.Null(AudioManager.instance.Play("click", false, AudioManager.instance.gameObject));
		// Music is switched on its own.
		Assert.NotNull(AudioManager.instance.Play("map", true, AudioManager.instance.gameObject));
	}

	[Fact]
	public void PausingWithLivesMissingSchedulesTheLivesFullNotificationAtTheTimeTheyAreFull()
	{
		UseServer(true);
		BootToStart();
		NotificationJavaStandIn.Pending.Clear();
		PlayerLifeData life = UserData.instance.life;
		life.ChangeCount(-2);
		int full = life.lastAutoIncrementTime + 2 * life.autoIncrementPeriod;
		int now = ZalmeNex.PFExtension.GetTimestamp();
		Engine.SendApplicationPause(true);

		var lives = Assert.Single(NotificationJavaStandIn.Pending, n => n.Id == Notification.NotificationID.RESTORE_LIFE);
		Assert.InRange(now + lives.Seconds, full - 1, full);
		Assert.Contains(lives.Text, LocaleManager.instance.GetItem("notification-restore-life").Split('|'));
		// The come-back reminders after 1, 3 and 7 days.
		Assert.Equal(new[] { 1, 3, 7 }.Select(d => d * 24 * 60 * 60), NotificationJavaStandIn.Pending.Where(n => n != lives).Select(n => n.Seconds));

		// Back in the game all are cancelled; with full lives the next pause schedules the reminders alone.
		Engine.SendApplicationPause(false);
		Assert.Empty(NotificationJavaStandIn.Pending);
		life.RestoreFully();
		Engine.SendApplicationPause(true);
		Assert.DoesNotContain(NotificationJavaStandIn.Pending, n => n.Id == Notification.NotificationID.RESTORE_LIFE);
		Assert.Equal(3, NotificationJavaStandIn.Pending.Count);
	}

	[Fact]
	public void ARequiredVersionAboveTheAppsStopsTheBootAtTheUpdateAlertWhichOpensTheStorePage()
	{
		UseServer(true);
		server.RequiredVersion = "1.0.1";
		StartApp();
		Assert.True(Engine.RunUntil(() => Window<AlertWindowController>() != null, 10), "no update alert");
		Engine.Run(5);
		Assert.True(AppVersionChecker.IsAppNeedUpdate);
		Assert.DoesNotContain(server.ReceivedRequests, r => r.Fields.GetValueOrDefault("method") == "mobile_sync");
		Assert.NotEqual("StartScene", Application.loadedLevelName);

		var alert = Window<AlertWindowController>();
		Click(alert.transform.Find("confirmButton").gameObject);
		Engine.RunFor(1);
		Assert.Equal("market://details?id=com.garmerel.fairytale", Engine.LastOpenedUrl);
		// The alert comes back: the game goes no further.
		Assert.NotSame(alert, Assert.Single(UnityEngine.Object.FindObjectsOfType<AlertWindowController>()));

		// Offline the version the server last required still holds.
		UseServer(false);
		StartApp();
		Assert.True(Engine.RunUntil(() => Window<AlertWindowController>() != null, 10), "no update alert offline");
		Assert.True(AppVersionChecker.IsAppNeedUpdate);
	}

	[Fact]
	public void HelpInSettingsOpensTheSupportPageAtTheUrlOmnideskBuilds()
	{
		BootToMap();
		Click(Find("UI Root", "settingsBtn"));
		Engine.Run(2);
		Click(Window<SettingsWindowController>().transform.Find("_helpBtn").gameObject);
		Assert.Equal("https://site.garmerel.com/site/support.index/?locale=en&platformId=" + SettingsManager.GetId()
			+ "&platform=local&project=fairytale&device=Stand-in%20Phone&build=1.0.0&mobile=1", Engine.LastOpenedUrl);
	}

	[Fact]
	public void TheFirstStartPutsTheShortcutOnTheHomeScreenOnce()
	{
		HomeIconJavaStandIn.Shortcuts.Clear();
		UseServer(true);
		BootToStart();
		Assert.Equal(new[] { Application.identifier }, HomeIconJavaStandIn.Shortcuts);
		Assert.Equal("true", SettingsManager.GetSettingValue(SettingsManager.SETTINGS.shortcutCreated));
		BootToStart();
		Assert.Single(HomeIconJavaStandIn.Shortcuts);
	}

	[Fact]
	public void AGuestsCloudSaveIsTakenIntoUserDataOnAnotherDevice()
	{
		string cloud = Environment.GetEnvironmentVariable("GPG_SAVES_DIR");
		// First device: a win (as LevelScene records it), Play (the cloud slot is empty), the save to the cloud.
		UseServer(true);
		BootToStart();
		UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 1200);
		Click(Find("StartPanel", "playBtn"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MapScene", 20), "no map");
		UserData.instance.Save(true);
		Assert.True(Engine.RunUntil(() => Directory.Exists(cloud) && Directory.GetFiles(cloud).Length > 0, 5), "nothing saved in the cloud");
		Engine.Run(2);

		// Second device: Play loads the cloud save; the compare window offers it and the player takes it.
		BootToStart(Path.Combine(dataPath, "second"));
		Assert.Equal(1, UserData.instance.levelStatistics.currentLevel);
		Click(Find("StartPanel", "playBtn"));
		Assert.True(Engine.RunUntil(() => Window<CloudWindowController>() != null, 10), "no cloud window");
		Engine.Run(2);
		Click(Window<CloudWindowController>().transform.Find("landscapeView/_cloudSaveButton").gameObject);
		Assert.Equal(1200, UserData.instance.levelStatistics.GetStatistics(1).bestScore);
		Assert.Equal(2, UserData.instance.levelStatistics.currentLevel);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MapScene" && Window<CloudWindowController>() == null, 20), "no map");
	}

	[Fact]
	public void EachChoiceInTheRateAppWindowDoesWhatItsControllerDoesWithIt()
	{
		UseServer(true);
		BootToStart();
		for (int id = 1; id <= 5; id++)
			UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 1200);
		// As the win window's close decides after the trigger level; the map then opens the rating window.
		MapUI.CheckNeedShowRateApp(Controls.instance.rateTriggerLevel);
		Click(Find("StartPanel", "playBtn"));
		Assert.True(Engine.RunUntil(() => Window<RateAppWindowController>() != null, 20), "no rating window");
		Engine.Run(2);
		Assert.False(MapUI.NeedShowRateApp);

		// Later: the window closes, nothing rated.
		Press(Rating("buttonsView/laterButton"));
		Engine.RunFor(1);
		Assert.Null(Window<RateAppWindowController>());
		Assert.False(UserData.instance.appRateDone);

		// Fewer than five stars: Rate asks, and the answer yes opens the support page.
		WindowsManager.instance.ShowRateApp();
		Engine.Run(2);
		Press(Rating("starsController/3"));
		Engine.RunFor(1);
		Assert.Equal(3, Window<RateAppStarsController>().MarkValue);
		Press(Rating("buttonsView/rateButton"));
		Engine.Run(2);
		Click(Window<ConfirmWindowController>().transform.Find("confirmButton").gameObject);
		Engine.RunFor(1);
		Assert.StartsWith("https://site.garmerel.com/site/support.index/", Engine.LastOpenedUrl);
		Assert.Null(Window<RateAppWindowController>());
		Assert.False(UserData.instance.appRateDone);

		// Five stars: Rate marks the app rated, for good, and opens its store page.
		WindowsManager.instance.ShowRateApp();
		Engine.Run(2);
		Press(Rating("starsController/5"));
		Engine.RunFor(2);
		Press(Rating("buttonsView/rateButton"));
		Engine.RunFor(1);
		Assert.Equal("market://details?id=com.garmerel.fairytale", Engine.LastOpenedUrl);
		Assert.Null(Window<RateAppWindowController>());
		Assert.True(UserData.instance.appRateDone);
		BootToStart();
		Assert.True(UserData.instance.appRateDone);
		Assert.False(UserData.instance.needShowRateApp);
	}

	static GameObject Rating(string path) => Window<RateAppWindowController>().transform.Find(path).gameObject;

	[Fact]
	public void LevelTenWonFromItsPillowLeadsOnToLevelElevenWhoseBoostsTutorialEndsInABoostUsedOnTheField()
	{
		// Levels 1..9 won (the map's hint and the rating window seen on the way): the map of level 10's zone, its pillow tapped;
		// its tutorial hint closes on a tap.
		BootToMap(9, () =>
		{
			UserData.instance.tutorial.PassScenario(12);
			UserData.instance.lastShowRateApp = ZalmeNex.PFExtension.GetTimestamp();
		});
		Assert.True(Engine.RunUntil(() => Pillows.Any(p => p.level.id == 10), 20), "no pillow of level 10");
		Tap(PillowOf(10).transform);
		WaitForPlay(LevelLibrary.instance.GetItem(10));
		Engine.RunFor(1);
		Assert.IsType<StandardTutorialLevel>(TutorialLevel.instance);
		Assert.Equal("A new tale begins!", TutorialHint.instance.bubbleLabel.text);
		Input.ReleaseMouseButton(0);
		Assert.True(Engine.RunUntil(() => TutorialLevel.instance.tutorialComplete, 5), "the hint stayed");

		// Won on its last move with a star's score (no line on the field but the one of colour 1 at the bottom left); the win
		// window's next opens level 11.
		LeaveOneLineAtTheBottomLeft();
		Level.DecrementTurnCount(Level.turnLeftCount - 1);
		Level.AddScore(LevelScene.levelLib.gradingPoints[0]);
		Touch(Cell(5, 2), Cell(6, 2));
		Assert.True(Engine.RunUntil(() => Window<LevelWinWindowController>() != null, 30), "no win window");
		Engine.RunFor(1);
		Press(Child(Window<LevelWinWindowController>(), "nextLevelBtn"));
		WaitForPlay(LevelLibrary.instance.GetItem(11));

		// The boosts tutorial: the boost pointed at opens its window, whose buy hands it over; taken in hand, it is used on
		// the one cell the last step leaves open.
		var tutorial = Assert.IsType<BoostsTutorialLevel>(TutorialLevel.instance);
		Engine.RunFor(4);
		Assert.Equal("Boosts help you on the field. Tap this one!", TutorialHint.instance.bubbleLabel.text);
		tutorial.boost.gameObject.SendMessage("OnClick");   // NGUI's click on the boosts panel's button
		Engine.RunFor(1);
		Click(Window<AskBoostWindowView>().BuyPanel.ButtonObject);
		Engine.RunFor(1);
		Assert.Equal("Tap the boost to take it in hand.", TutorialHint.instance.bubbleLabel.text);
		tutorial.boost.gameObject.SendMessage("OnClick");
		Assert.Equal("Now tap a gem on the field to use the boost on it!", TutorialHint.instance.bubbleLabel.text);
		Assert.Same(tutorial.boost, PlayPanel.instance.ActiveBoost);
		GemData hit = Cell(3, 3).gem;
		Touch(Cell(3, 4));
		Assert.Same(tutorial.boost, PlayPanel.instance.ActiveBoost);
		Touch(Cell(3, 3));
		Assert.True(Engine.RunUntil(() => tutorial.tutorialComplete, 10), "the tutorial did not end");
		Assert.DoesNotContain(hit, Level.gems.list);
		Assert.True(Level.useBoost);
		Assert.Null(PlayPanel.instance.ActiveBoost);
	}

	[Fact]
	public void AFirstWinReportsTheLevelToTheLeaderboardOfTheSignedInPlayer()
	{
		// The player signs in to Play Games from the settings' leaderboard button.
		BootToMap();
		Click(Find("UI Root", "settingsBtn"));
		Engine.Run(2);
		Click(Window<SettingsWindowController>().transform.Find("_topBtn").gameObject);
		Engine.Run(2);
		Assert.True(Social.localUser.authenticated);
		GooglePlayGames.PlayGamesPlatform.ReportedScores.Clear();

		WinLevel9();
		var score = Assert.Single(GooglePlayGames.PlayGamesPlatform.ReportedScores);
		Assert.Equal(Main.leaderbordID, score.Key);
		Assert.Equal(9, score.Value);

		// Winning it again reports nothing.
		WinLevel9();
		Assert.Single(GooglePlayGames.PlayGamesPlatform.ReportedScores);
	}

	/// <summary>Level 9 won as LevelPlayTests wins it: seven of the ten of colour 1 collected, then its line of three.</summary>
	void WinLevel9()
	{
		PlayLevel(9);
		for (int i = 0; i < 7; i++)
			LevelScene.levelData.IncrementColorCollection(ColorLibrary.instance.GetItem(1));
		Touch(Cell(6, 2), Cell(7, 2));
		Assert.True(Engine.RunUntil(() => LevelScene.playDone, 30), "the level did not end");
		Engine.Run(2);
		Assert.NotNull(Window<LevelWinWindowController>());
	}
}

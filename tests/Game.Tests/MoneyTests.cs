using System.Reflection;
using AppodealAds.Unity.Api;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Game.Tests;

/// <summary>Market, bank, special offer, supersale, ads, daily bonus and events, each through its window on the map.</summary>
public class MoneyTests : BootTest
{
	readonly string gpgSaves = Environment.GetEnvironmentVariable("GPG_SAVES_DIR");

	/// <summary>A fresh app start (the game's singletons gone too) against the server stand-in, as a player who has won levels
	/// 1..won (as LevelScene records a win); beforeMap runs on the start scene; then the start's Play opens the map.</summary>
	new void BootToMap(int won = 1, Action beforeMap = null)
	{
		foreach (Type t in new[] { typeof(IAPManager), typeof(SaleManager), typeof(SupersaleManager), typeof(DailyBonus),
			typeof(AdvertisementManager), typeof(IntegrationController), typeof(IntegrationsManager) })
			t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		// The cloud saves of this device's player only (the stand-in keeps them in a folder).
		Environment.SetEnvironmentVariable("GPG_SAVES_DIR", Path.Combine(dataPath, "gpg"));
		base.BootToMap(won, beforeMap);
	}

	/// <summary>The player signed in with VK on this device before (as the sign-in leaves the settings).</summary>
	static void SignedInWithVk()
	{
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.platform, "vk");
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.id, "1001");
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.isSynchronized, "true");
		PlayerPrefs.Save();
	}

	static int Money
	{
		get => UserData.instance.money.GetCount("currency");
		set => UserData.instance.money.AddCount("currency", value - Money);
	}

	static int Boosts(int id) => UserData.instance.boosts.TryGetValue(id, out int n) ? n : 0;

	/// <summary>The user data as saved on the device.</summary>
	static JObject Saved => JObject.Parse(PlayerPrefs.GetString(SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform) + "_"
		+ SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id)));

	/// <summary>The fields of the game.php requests of this method that the server received.</summary>
	List<Dictionary<string, string>> Requests(string method) => server.ReceivedRequests
		.Where(r => r.Path == "/game.php" && r.Fields.GetValueOrDefault("method") == method).Select(r => r.Fields).ToList();

	public override void Dispose()
	{
		AndroidJavaObject.RegisterStandIn("com.garmerel.deviceinfo.DeviceInfo", null);
		Appodeal.SetTestAd(0, false);
		Environment.SetEnvironmentVariable("GPG_SAVES_DIR", gpgSaves);
		base.Dispose();
	}

	// ---------------- Market

	/// <summary>Opens the market from the map's button: the magic cross's offer in it.</summary>
	static WindowMarketController OpenMarketAtTheMagicCross()
	{
		Click(Find("UI Root", "marketBtn"));
		Engine.Run(2);
		return Window<MarketController>().PortaitWindowMarketControllers.Single(w => w.iconX1.spriteName == "item_market_9");
	}

	[Fact]
	public void TheMarketSellsABoostForCurrencyOnTheDeviceAlone()
	{
		BootToMap();
		Money = 200;
		int owned = Boosts(9);
		// The magic cross: 20 for one, 18 each by five.
		WindowMarketController offer = OpenMarketAtTheMagicCross();
		MarketController market = Window<MarketController>();

		Click(offer.buyBtnX1);
		Assert.Equal(180, Money);
		Assert.Equal(owned + 1, Boosts(9));
		Click(offer.buyBtnX5);
		Assert.Equal(90, Money);
		Assert.Equal(owned + 6, Boosts(9));
		Assert.Equal((owned + 6).ToString(), offer.yourItems.text);
		Assert.Equal("90", Child(market, "userMoney").GetComponent<UILabel>().text);
		// The purchase is the device's own: no market request goes to the server (the sync takes the saved data later).
		Engine.Run(10);
		Assert.DoesNotContain(server.ReceivedRequests, r => r.Fields.GetValueOrDefault("method") == "mobile_market");
	}

	[Fact]
	public void APurchaseWithTooLittleMoneyTakesNothingAndOpensTheBank()
	{
		BootToMap();
		Money = 19;
		int owned = Boosts(9);
		Click(OpenMarketAtTheMagicCross().buyBtnX1);
		Engine.Run(2);
		Assert.Equal(19, Money);
		Assert.Equal(owned, Boosts(9));
		Assert.NotNull(Window<WindowBankController>());
	}

	// ---------------- Bank

	/// <summary>Opens the bank from the map's money button and waits until it lists its packs.</summary>
	static WindowBankController OpenBank()
	{
		Click(Find("UI Root", "moneyBtn"));
		Assert.True(Engine.RunUntil(() => Window<BankItemController>() != null, 5), "the bank shows no packs");
		Engine.Run(2);
		return Window<WindowBankController>();
	}

	/// <summary>The packs the bank window lists in its layout for the screen (portrait).</summary>
	static BankItemController[] Packs(WindowBankController bank) => Child(bank, "uiPortrait/itemsGrid").GetComponentsInChildren<BankItemController>();

	[Fact]
	public void TheBankListsTheStorePacksAndAnUnpaidPurchaseFailsWithNothingCredited()
	{
		BootToMap();
		int money = Money;
		WindowBankController bank = OpenBank();
		// The packs of the bank library that belong to no special offer, in the window's layout for the screen.
		BankItemController[] packs = Packs(bank);
		Assert.Equal(new[] { 10, 40, 100, 250, 600, 1500 }, packs.Select(p => p.amount).OrderBy(a => a));
		Assert.Equal(money.ToString(), Child(bank, "uiPortrait/moneyCount").GetComponent<UILabel>().text);

		log.Clear();
		Click(packs.Single(p => p.amount == 40).gameObject);
		Engine.Run(3);
		Assert.Contains("purchase failed. message: com.example.fairytale.gems_40", log);
		Assert.Equal(money, Money);
		Assert.NotNull(Window<WindowBankController>());
		Assert.DoesNotContain(server.ReceivedRequests, r => r.Path == "/billing_mobile.php");
	}

	[Fact]
	public void APackTheStoreDoesNotReturnIsLeftOutAndTheBankStillOpens()
	{
		BootToMap();
		// A pack of the library that the store's catalogue lacks.
		BankLibrary.instance.items.Add(new BankLibItem(new JObject { ["id"] = 99, ["identifier"] = "com.example.fairytale.gone", ["amount"] = 5, ["price"] = 1 }));
		WindowBankController bank = OpenBank();
		Assert.Equal(new[] { 10, 40, 100, 250, 600, 1500 }, Packs(bank).Select(p => p.amount).OrderBy(a => a));
		Assert.True(Engine.RunUntil(() => Window<LoadingWindowController>() == null, 5), "the loading cover stayed");
	}

	[Fact]
	public void WithTheServerGoneTheBankClosesToTheNoInternetAlert()
	{
		BootToMap();
		UseServer(false);
		Click(Find("UI Root", "moneyBtn"));
		Engine.Run(2);
		Assert.Null(Window<WindowBankController>());
		Assert.Equal("Please check your internet connection and try again.", Child(Window<AlertWindowController>(), "textLabel").GetComponent<UILabel>().text);
	}

	[Fact]
	public void AStorePaymentStillNeedsAValidReceiptSoWithoutTheKeyNothingIsCredited()
	{
		BootToMap();
		int money = Money;
		WindowBankController bank = OpenBank();
		log.Clear();
		StandInStore.ApproveNextPurchase();
		Click(Packs(bank).Single(p => p.amount == 40).gameObject);
		Engine.Run(3);
		Assert.Contains(log, l => l.StartsWith("IAPManager: ProcessPurchase: PASS. Product: 'com.example.fairytale.gems_40'"));
		Assert.Contains(log, l => l.StartsWith("IAPSecurityException"));
		Assert.Equal(money, Money);
		Assert.DoesNotContain(server.ReceivedRequests, r => r.Path == "/billing_mobile.php");
	}

	// ---------------- Special offer

	[Fact]
	public void TheSpecialOfferButtonOpensTheOfferAndAnUnpaidPurchaseBringsTheButtonBack()
	{
		// Level 5 is open: the non-payers' offer (target 1, the bank's pack 7) is for them.
		BootToMap(4);
		GameObject button = Find("UI Root", "specialOfferBtn");
		Assert.True(button.activeSelf);
		Assert.Equal(SpecialOfferState.show, SaleManager.Instance.OfferController.Info.State);
		Click(button);
		Engine.Run(3);
		WindowSpecialOfferController window = Window<WindowSpecialOfferController>();
		Assert.False(button.activeSelf);
		Assert.Equal("120", Child(window, "_price").GetComponent<UILabel>().text);
		Assert.Equal("40", Child(window, "_fakePrice").GetComponent<UILabel>().text);

		int money = Money;
		Click(Child(window, "_buyBtn"));
		Engine.RunFor(0.5f);
		Assert.Null(Window<WindowSpecialOfferController>());
		Assert.True(button.activeSelf);
		Assert.Equal(money, Money);
		Assert.Equal(SpecialOfferState.show, UserData.instance.lastSpecialOfferState);
	}

	[Fact]
	public void TheSpecialOfferHidesWhenItsTimeRunsOutAndIsNotOfferedBelowItsLevel()
	{
		BootToMap(4);
		GameObject button = Find("UI Root", "specialOfferBtn");
		Click(button);
		Engine.Run(3);
		Assert.NotNull(Window<WindowSpecialOfferController>());
		// The show time ran out a second ago: the offer's once-a-second check finds it.
		UserData.instance.lastSpecialOfferTimestamp = ZalmeNex.PFExtension.GetTimestamp() - Controls.instance.deltaShowSpecialOffer - 1;
		Engine.RunFor(1.5f);
		Assert.Null(Window<WindowSpecialOfferController>());
		Assert.False(button.activeSelf);
		Assert.Equal(SpecialOfferState.hide, UserData.instance.lastSpecialOfferState);

		// The next start: a player on level 2 belongs to no target.
		BootToMap(1);
		Assert.False(Find("UI Root", "specialOfferBtn").activeSelf);
	}

	// ---------------- Supersale

	/// <summary>The device plug-in's answer whether an app is installed (DeviceInfo.IsAppInstalled asks it by package name).</summary>
	sealed class DevicePlugin : IJavaClassStandIn
	{
		public readonly HashSet<string> Installed = new HashSet<string>();
		public object CallStatic(string method, object[] args) => method == "IsAppInstalled" && Installed.Contains((string)args[0]);
		public object Call(string method, object[] args) => null;
		public object GetStatic(string field) => null;
	}

	[Fact]
	public void ThePartnerAppOfferSendsToTheStoreAndOnceTheAppIsInstalledPaysItsRewardOnce()
	{
		var device = new DevicePlugin();
		AndroidJavaObject.RegisterStandIn("com.garmerel.deviceinfo.DeviceInfo", device);
		BootToMap(1, () =>
		{
			Controls.instance.supersaleIsOn = true;
			UserData.instance.country = "ru";
		});
		GameObject button = Find("UI Root", "_supersaleButton");
		Assert.True(button.activeSelf);
		int money = Money;

		Click(Child(button.GetComponent<SupersaleButtonController>(), "_button"));
		Engine.Run(2);
		WindowSupersaleOfferController window = Window<WindowSupersaleOfferController>();
		Assert.False(Child(window, "_rewardButton").activeSelf);
		Click(Child(window, "_playStoreButton"));
		Assert.Equal("market://details?id=com.example.partnerapp", Engine.LastOpenedUrl);
		Engine.RunFor(0.5f);
		Assert.Equal(money, Money);
		Assert.True(button.activeSelf);

		device.Installed.Add("com.example.partnerapp");
		Click(Child(button.GetComponent<SupersaleButtonController>(), "_button"));
		Engine.Run(2);
		window = Window<WindowSupersaleOfferController>();
		Assert.False(Child(window, "_playStoreButton").activeSelf);
		Click(Child(window, "_rewardButton"));
		Engine.Run(2);
		Assert.Equal(money + 50, Money);
		Assert.True((bool)Saved["supersaleRewardGiven"]);
		Assert.False(button.activeSelf);
		SupersaleManager.Instance.GiveReward();
		Assert.Equal(money + 50, Money);
	}

	// ---------------- Ads

	/// <summary>The server's ad config: the Appodeal mediator (id 3).</summary>
	void AppodealConfigured() => server.Ads = JArray.Parse("[{\"mediator\": {\"id\": 3, \"weight\": 1}}]");

	[Fact]
	public void ARewardedVideoWatchedToTheEndGivesALifeInTheNoLivesWindow()
	{
		UseServer(true);
		AppodealConfigured();
		BootToMap(1, () => UserData.instance.life.ChangeCount(-5));
		Assert.Equal(3, AdvertisementManager.Instance.CurrentAdvertisementInfo.MediatorId);
		Appodeal.SetTestAd(128, true);
		Click(Find("UI Root", "livesBtn"));
		Engine.Run(2);
		NoLivesWindowController window = Window<NoLivesWindowController>();
		Assert.True(Child(window, "Ask").activeSelf);

		Press(Child(window, "askBtn"));
		Engine.RunFor(0.5f);
		Assert.Equal(1, UserData.instance.life.count);
		Assert.Null(Window<NoLivesWindowController>());
	}

	[Fact]
	public void NoAdOrAVideoClosedEarlyGivesNothing()
	{
		UseServer(true);
		AppodealConfigured();
		BootToMap(1, () => UserData.instance.life.ChangeCount(-5));
		// No ad loaded: the window hides the video offer, and a press finds no ad.
		Click(Find("UI Root", "livesBtn"));
		Engine.Run(2);
		NoLivesWindowController window = Window<NoLivesWindowController>();
		Assert.False(Child(window, "Ask").activeSelf);
		Press(Child(window, "askBtn"));
		Engine.Run(3);
		Assert.Equal(0, UserData.instance.life.count);

		// A video the player closes before its end.
		Appodeal.SetTestAd(128, false);
		Press(Child(window, "askBtn"));
		Engine.RunFor(11);
		Assert.Equal(0, UserData.instance.life.count);
	}

	// ---------------- Daily bonus and daily tasks

	[Fact]
	public void TheDailyBonusIsTakenOnceAllTodaysTasksArePlayedAndOnlyOnceADay()
	{
		SignedInWithVk();
		BootToMap(4);
		// The map asked the server for the week's tasks (its button's dot).
		Assert.True(Engine.RunUntil(() => DailyBonus.Instance.CurrentDayNumber != 0, 10));
		// Today's tasks won, as LevelScene reports a daily task level won.
		List<DailyTaskInfo> tasks = DailyBonus.Instance.GetTasksForToday();
		Assert.Equal(3, tasks.Count);
		foreach (DailyTaskInfo task in tasks)
			TALTETRA.RequestDailyBonus.SendTaskData(UserData.instance.socialID, "[[" + task.levelId + ",1200]]", null);
		Assert.True(Engine.RunUntil(() => Requests("mobile_daily_bonus").Count(r => r.ContainsKey("data")) == 3, 10));

		Click(Find("UI Root", "dailyBonusBtn"));
		WindowDailyBonusController window = null;
		Assert.True(Engine.RunUntil(() => (window = Window<WindowDailyBonusController>()) != null && window.taskWindows.Length > 0, 10));
		Assert.True(window.dailyBonusBtnP.isEnabled);
		Assert.All(window.taskWindows, card => Assert.True(Child(card, "taskCompleteP").activeSelf));
		int day = DailyBonus.Instance.CurrentDayNumber;
		Drops pack = DailyBonusLibrary.instance.GetItem(day == 7 ? 1 : day).drops;
		BoostDropItem boost = pack.GetBoostItems()[0];
		int owned = Boosts(boost.libItem);

		Click(window.dailyBonusBtnP.gameObject);
		Click(window.dailyBonusBtnP.gameObject);
		Assert.True(Engine.RunUntil(() => Requests("mobile_daily_bonus").Any(r => r.ContainsKey("drop")), 10));
		Engine.Run(5);
		Assert.Equal(owned + boost.count, Boosts(boost.libItem));
		Assert.Equal("[[" + day + ",1]]", Assert.Single(Requests("mobile_daily_bonus"), r => r.ContainsKey("drop"))["drop"]);
		Assert.False(Child(window, "dailyBonusRewardButtonP").activeSelf);

		// The window opened again the same day: the server has it taken.
		Click(window.cancelBtn);
		Engine.RunFor(0.5f);
		Click(Find("UI Root", "dailyBonusBtn"));
		Assert.True(Engine.RunUntil(() => (window = Window<WindowDailyBonusController>()) != null && window.taskWindows.Length > 0, 10));
		Assert.False(window.dailyBonusBtnP.isEnabled);
		Assert.True(Child(window, "dailyBonusRewardTakenP").activeSelf);
		Click(window.dailyBonusBtnP.gameObject);
		Engine.Run(5);
		Assert.Equal(owned + boost.count, Boosts(boost.libItem));
		Assert.Single(Requests("mobile_daily_bonus"), r => r.ContainsKey("drop"));
	}

	[Fact]
	public void ATaskLevelOfAnotherDayWonOfflineIsSentAndPaidOnTheNextStart()
	{
		SignedInWithVk();
		BootToMap(4);
		Assert.True(Engine.RunUntil(() => DailyBonus.Instance.CurrentDayNumber != 0, 10));
		// Won with no network on another day (LevelScene keeps it for a later send); the level is not one of today's tasks.
		List<int> today = DailyBonus.Instance.GetTasksForToday().Select(t => t.levelId).ToList();
		int level = Enumerable.Range(1, 7).SelectMany(DailyBonus.Instance.GetTasksForSpecificDay).First(t => !today.Contains(t.levelId)).levelId;
		UserData.instance.dataToDailyBonus[0] = level;
		UserData.instance.dataToDailyBonus[1] = 900;
		UserData.instance.Save(true);
		int money = Money;

		BootToMap(4);
		Assert.True(Engine.RunUntil(() => UserData.instance.dataToDailyBonus[0] == 0, 10), "not synced");
		Assert.Equal(money + Controls.instance.dailyQuestDrop.GetCurrency2Count(), Money);
		Assert.Contains(Requests("mobile_daily_bonus"), r => r.GetValueOrDefault("data") == "[[" + level + ",900]]");
	}

	// ---------------- Events

	[Fact]
	public void AnEventWonWithItsStarsPaysItsRewardOnceAndTheMapShowsIt()
	{
		BootToMap(4);
		int money = Money, crosses = Boosts(9);
		Click(Window<IntegratioButtonController>().gameObject);
		Engine.RunFor(0.5f);
		Assert.NotNull(Window<WindowIntegrationController>());
		IntegrationLevelController row = Assert.Single(UnityEngine.Object.FindObjectsOfType<IntegrationLevelController>());
		Assert.Equal("1", Child(row, "_levelNumber").GetComponent<UILabel>().text);
		Click(Child(row, "_playBtn"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "LevelScene" && LevelScene.levelData?.levelLib.id == 101, 20), "no event level");

		// Won with two stars, as LevelScene records a win and opens the win window; then the player closes it.
		LevelLibItem level = LevelScene.levelData.levelLib;
		UserData.instance.levelStatistics.AddCompletionResult(level, level.gradingPoints[1]);
		WindowsManager.instance.ShowLevelWin(LevelScene.levelData, null, true);
		Engine.RunFor(0.5f);
		Press(Child(Window<LevelWinWindowController>(), "closeBtn"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MapScene" && Window<MapUI>() != null, 20), "no map");
		Engine.RunFor(0.5f);
		Assert.Equal((money + 50, crosses + 1), (Money, Boosts(9)));
		Assert.Contains("autumn_fair", ((string)Saved["integrations"]).Split(','));
		// Its window lists the boost it paid, with its count.
		Transform listed = Assert.Single(Child(Window<IntegrationRewardController>(), "_grid").transform.Cast<Transform>());
		Assert.Equal((BoostLibrary.instance.GetItem(9).getSpriteName(), "1"), (listed.GetComponentInChildren<UISprite>().spriteName, listed.GetComponentInChildren<UILabel>().text));
		// Its reward given, the event has no button on the map any more, and gives nothing again.
		Assert.Null(Window<IntegratioButtonController>());
		IntegrationsManager.Instance.SetCurrentIntegration("autumn_fair");
		IntegrationsManager.Instance.TryGiveRewardForCurrentIntegration();
		Assert.Equal((money + 50, crosses + 1), (Money, Boosts(9)));
	}
}

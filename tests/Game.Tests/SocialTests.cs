using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tests;

/// <summary>Signing in with VK, OK and Facebook (the SDK stand-ins), friends, gifts and wall posts.</summary>
public class SocialTests : BootTest
{
	/// <summary>The start scene of a new app run: the SDKs' statics of an earlier run gone, the networks' stand-ins afresh.</summary>
	void Boot()
	{
		if (server == null)
			UseServer(true);
		// This device's cloud saves (Google Play saved games) in its own folder.
		Environment.SetEnvironmentVariable("GPG_SAVES_DIR", Path.Combine(dataPath, "cloud"));
		SocialStandIn.Reset();
		FriendsManager.Clear();
		FriendsManager.appFriendsList.Clear();
		FriendsManager.appFriendsForSync.Clear();
		// Nothing listens to the user's events yet (a map of an earlier run would open the inbox on its count).
		UserData.instance.onMessageCountChange = null;
		UserData.instance.onLifesAcceptChange = null;
		BootToStart();
	}

	public override void Dispose()
	{
		base.Dispose();
		Environment.SetEnvironmentVariable("GPG_SAVES_DIR", null);
	}

	/// <summary>Signs in as this user through the sign-in window (as the start panel, the map and the others open it); with
	/// keepLocal, the account has a cloud save and the player keeps this device's progress.</summary>
	void SignIn(string network, string id, bool keepLocal = false)
	{
		SocialStandIn.SetCurrentUser(network, id);
		bool? synced = null;
		WindowsManager.instance.ShowAuth3((changed, platform) => synced = true, syncError => synced = false);
		Engine.Run(1);
		Click(Child(Window<AuthWindowController>(), network + "Button"));
		if (keepLocal)
		{
			Assert.True(Engine.RunUntil(() => Window<CloudWindowController>() != null, 10), "no cloud choice");
			Click(Child(Window<CloudWindowController>(), "landscapeView/_localSaveButton"));
		}
		Assert.True(Engine.RunUntil(() => synced != null, 10), "the sign-in did not end");
		Assert.True(synced, "the sign-in failed");
		Assert.True(Engine.RunUntil(() => Window<AuthWindowController>() == null, 5), "the sign-in window stayed");
	}

	static string Setting(SettingsManager.SETTINGS key) => SettingsManager.GetSettingValue(key);

	[Theory]
	[InlineData("ok", "570000000001", "Irina", "570000000002")]
	[InlineData("vk", "210001", "Maria", "210002")]
	[InlineData("fb", "100000000000001", "Anna", "100000000000002,100000000000003")]
	public void SigningInFromTheStartPanelKeepsTheNetworksUserAndSyncsItsProfileAndFriends(string network, string id, string firstName, string appFriends)
	{
		Boot();
		Click(Find("StartPanel", "socialBtn"));
		Engine.Run(1);
		Click(Child(Window<AuthWindowController>(), network + "Button"));
		// The start panel goes on to the map once signed in.
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName != "StartScene", 10), "the start panel did not go on");
		Assert.Equal(network, Setting(SettingsManager.SETTINGS.platform));
		Assert.Equal(id, Setting(SettingsManager.SETTINGS.id));
		JObject user = server.GetUser(network, id);
		Assert.Equal(firstName, (string)user["FirstName"]);
		Assert.Equal(appFriends.Split(','), user["AppFriends"].ToObject<string[]>());
	}

	[Fact]
	public void JoinGroupInTheSettingsOpensTheNetworksGroupPageAndTheMembershipCheckNamesThatGroup()
	{
		Boot();
		// OK: the group's page opens; the player joins there, and the check on return to the game finds them in it.
		SignIn("ok", "570000000001");
		WindowsManager.instance.ShowSettings();   // as the map's settings button opens it
		Engine.Run(2);
		var settings = Window<SettingsWindowController>();
		Click(Child(settings, "_joinGroupBtn"));
		Assert.Equal("https://ok.ru/group/YOUR_OK_GROUP_ID", Engine.LastOpenedUrl);
		SocialStandIn.JoinGroup(SocialStandIn.User("ok", "570000000001"), "YOUR_OK_GROUP_ID");
		Engine.SendApplicationPause(false);
		Assert.True(Engine.RunUntil(() => Child(settings, "_joinGroupAuth/Label").GetComponent<UILabel>().text == "Open the group", 10), "not found in the group");

		// VK: the groups window, whose check finds the player in the fairy-tale group only; Join joins the game's group
		// on the network, and the second tap opens its page.
		SignIn("vk", "210001");
		SocialStandIn.JoinGroup(SocialStandIn.User("vk", "210001"), "YOUR_VK_FAIRYTALE_GROUP_ID");
		WindowsManager.instance.ShowSettings();
		Engine.Run(2);
		Click(Child(Window<SettingsWindowController>(), "_joinGroupBtn"));
		Engine.Run(2);
		var groups = Window<JoinGroupsController>();
		Assert.True(Engine.RunUntil(() => Child(groups, "_joinVkGroupBtn/Label").GetComponent<UILabel>().text == "Join the group", 10), "not checked");
		Assert.True(Child(groups, "_joinFairytaleGroupBtn/Tick").activeSelf);
		Click(Child(groups, "_joinVkGroupBtn"));
		Assert.True(Engine.RunUntil(() => Child(groups, "_joinVkGroupBtn/Tick").activeSelf, 10), "not joined");
		Assert.Equal(new[] { "YOUR_VK_FAIRYTALE_GROUP_ID", "YOUR_VK_GROUP_ID" }, SocialStandIn.User("vk", "210001")["groups"].ToObject<string[]>());
		Click(Child(groups, "_joinVkGroupBtn"));
		Assert.Equal("https://vk.com/YOUR_VK_GROUP_ID", Engine.LastOpenedUrl);
	}

	[Fact]
	public void ASecondSignInWithAnotherAccountSwitchesTheUserDataAndAFailedOneKeepsTheAccount()
	{
		Boot();
		SignIn("vk", "210002");
		// A win, recorded and saved as LevelScene records it.
		UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 1200);
		UserData.instance.Save(true);
		SignIn("vk", "210001");
		Assert.Equal("210001", UserData.instance.socialID);
		Assert.Null(UserData.instance.levelStatistics.GetStatistics(1));
		SignIn("vk", "210002", keepLocal: true);
		Assert.Equal("210002", UserData.instance.socialID);
		Assert.Equal(1200, UserData.instance.levelStatistics.GetStatistics(1).bestScore);

		// Nobody signs in on the network's page: the sign-in fails and the account stays.
		SocialStandIn.SetCurrentUser("ok", "none");
		bool? syncError = null;
		WindowsManager.instance.ShowAuth3(null, error => syncError = error);
		Engine.Run(1);
		Click(Child(Window<AuthWindowController>(), "okButton"));
		Assert.True(Engine.RunUntil(() => syncError != null, 10), "the failed sign-in did not end");
		Assert.False(syncError);
		Assert.Equal("vk", Setting(SettingsManager.SETTINGS.platform));
		Assert.Equal("210002", Setting(SettingsManager.SETTINGS.id));
	}

	[Fact]
	public void ASignedInPlayersCloudSaveTakenOnAnotherDeviceBringsTheDayTheDailyBonusWasLastTaken()
	{
		Boot();
		SignIn("vk", "210002");
		DateTime taken = new DateTime(2026, 12, 1, 10, 30, 0);
		UserData.instance.dailyBonusLastTaken = taken;
		UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 1200);
		UserData.instance.Save(true);
		string cloud = Path.Combine(dataPath, "cloud");
		Assert.True(Engine.RunUntil(() => Directory.Exists(cloud) && Directory.GetFiles(cloud).Length > 0, 5), "nothing saved in the cloud");

		BootToStart(Path.Combine(dataPath, "second"));
		SocialStandIn.SetCurrentUser("vk", "210002");
		WindowsManager.instance.ShowAuth3(null, null);
		Engine.Run(1);
		Click(Child(Window<AuthWindowController>(), "vkButton"));
		Assert.True(Engine.RunUntil(() => Window<CloudWindowController>() != null, 10), "no cloud choice");
		Click(Child(Window<CloudWindowController>(), "landscapeView/_cloudSaveButton"));
		Assert.Equal(taken, UserData.instance.dailyBonusLastTaken);
	}

	/// <summary>Maria (vk 210001) signed in after her friend Sergei (210002, who plays) has an account on the game server.</summary>
	void SignInMariaAfterSergei()
	{
		Boot();
		SignIn("vk", "210002");
		SignIn("vk", "210001");
	}

	/// <summary>The friends window as the map's friends button opens it, once its lists are filled.</summary>
	static TabFriendsWindowController OpenFriends()
	{
		SceneManager.instance.ShowFriends();
		Assert.True(Engine.RunUntil(() => Window<FriendPanel>() != null, 10), "no friends shown");
		Engine.Run(2);
		return Window<TabFriendsWindowController>();
	}

	static string[] Names(Component window, string list) =>
		Child(window, list).GetComponentsInChildren<FriendPanel>().Where(p => p.data != null).Select(p => p.firstName.text + " " + p.lastName.text).ToArray();

	[Fact]
	public void TheFriendsWindowListsTheNetworksFriendsToInviteAndThoseWhoPlay()
	{
		SignInMariaAfterSergei();
		TabFriendsWindowController window = OpenFriends();
		Assert.Equal(new[] { "Olga Morozova", "Artem Lebedev" }, Names(window, "infiniteListOutApp"));
		window.InitFriendsExternal(FriendDataType.IN);   // the tab of friends who play
		Assert.Equal(new[] { "Sergei Volkov" }, Names(window, "infiniteListInApp"));
	}

	[Fact]
	public void AnOkPlayerWhoseSessionIsGoneAndWhoCannotSignInAgainStillGetsTheFriendsLoaded()
	{
		Boot();
		SignIn("ok", "570000000001");
		// The session ends on the network, and nobody signs in on its page again.
		OKSDK.Logout();
		SocialStandIn.SetCurrentUser("ok", "none");
		bool loaded = false;
		FriendsManager.Get(true, () => loaded = true);   // as the friends window loads its lists
		Assert.True(Engine.RunUntil(() => loaded, 10), "the friends never loaded");
	}

	/// <summary>The gifts inbox as the map's mail button opens it, once this many gifts are listed.</summary>
	static MessageController[] OpenInbox(int count)
	{
		SceneManager.instance.ShowMessage();
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<MessageController>().Length == count, 10), "the gifts are not listed");
		Engine.Run(2);
		return UnityEngine.Object.FindObjectsOfType<MessageController>();
	}

	bool Received(string action) => server.ReceivedRequests.Any(r => r.Fields.GetValueOrDefault("action") == action);

	[Fact]
	public void ALifeAskedOfAFriendReachesTheirInboxAndAcceptingItGivesThemALifeAndOneBack()
	{
		SignInMariaAfterSergei();
		OpenFriends();
		Click(Child(Window<TabFriendsWindowController>(), "askBtn"));
		Assert.True(Engine.RunUntil(() => VkJavaStandIn.Notifications.Count > 0, 10), "no request on the network");
		Assert.Equal(new[] { "210002" }, VkJavaStandIn.Notifications[0].To);

		// Sergei signs in, has lost a life, and opens his gifts.
		SignIn("vk", "210002");
		UserData.instance.life.ChangeCount(-1);
		MessageController gift = Assert.Single(OpenInbox(1));
		Assert.Equal("210001", gift.friend_id);
		Click(Child(gift, "acceptBtn"));
		Assert.Equal(5, UserData.instance.life.count);
		Assert.Equal(1, UserData.instance.lifeAcceptCount);
		Assert.True(Engine.RunUntil(() => Received("accept"), 10), "the server was not told");
		Assert.True(Engine.RunUntil(() => Window<MessageController>() == null, 5), "the gift stayed in the inbox");

		// He sends her one back, as the accept offers; his screen is his again once the network answers.
		Click(Child(Window<ConfirmWindowController>(), "confirmButton"));
		Assert.True(Engine.RunUntil(() => VkJavaStandIn.Notifications.Count > 1, 10), "no gift on the network");
		Assert.Equal("Sergei sent you a life", VkJavaStandIn.Notifications[1].Text);
		Assert.True(Engine.RunUntil(() => Window<LoadingWindowController>() == null, 5), "the loading cover stayed");
		Assert.Equal(LayerMaskExtensions.Create("UI").value, Window<UICamera>().eventReceiverMask.value);

		// Maria, a life down, finds it in her gifts.
		SignIn("vk", "210001");
		UserData.instance.life.ChangeCount(-1);
		MessageController back = Assert.Single(OpenInbox(1));
		Assert.Equal("Sergei Volkov", Child(back, "userName").GetComponent<UILabel>().text);
		Assert.Equal("Sent by:", Child(back, "actionLabel").GetComponent<UILabel>().text);
		Click(Child(back, "acceptBtn"));
		Assert.Equal(5, UserData.instance.life.count);
	}

	[Fact]
	public void PastTheDailyCapALifeWaitsWithFullLivesTheGameAsksFirstAndADeclinedGiftIsGone()
	{
		SignInMariaAfterSergei();
		// Three asks, as the friends window sends them.
		int answered = 0;
		for (int i = 0; i < 3; i++)
			TALTETRA.RequestVirality.AskLife("210002", (status, response) => answered++);
		Assert.True(Engine.RunUntil(() => answered == 3, 10), "the asks were not answered");
		SignIn("vk", "210002");
		PlayerLifeData life = UserData.instance.life;
		life.ChangeCount(-1);
		UserData.instance.lifeAcceptCount = 10;   // ten lives accepted today, the count the sync brings
		MessageController[] gifts = OpenInbox(3);

		Click(Child(gifts[0], "acceptBtn"));
		Engine.Run(1);
		Assert.NotNull(Window<AlertWindowController>());
		Assert.Equal(4, life.count);

		// Another day, lives full again: the game asks first, as the extra life would be lost.
		UserData.instance.lifeAcceptCount = 0;
		life.ChangeCount(1);
		Click(Child(gifts[1], "acceptBtn"));
		Engine.Run(2);
		Assert.Equal(0, UserData.instance.lifeAcceptCount);
		Click(Child(Window<ConfirmWindowController>(), "confirmButton"));
		Assert.True(Engine.RunUntil(() => Received("accept"), 10), "the accept was not sent");
		Assert.Equal(1, UserData.instance.lifeAcceptCount);

		Click(Child(gifts[2], "cancelBtn"));
		Assert.True(Engine.RunUntil(() => Received("cancel"), 10), "the decline was not sent");
		Assert.Equal(1, UserData.instance.lifeAcceptCount);
		Engine.RunFor(0.5f);
		Assert.Same(gifts[0], Assert.Single(UnityEngine.Object.FindObjectsOfType<MessageController>()));
	}

	[Fact]
	public void AWinThatBeatsTheFriendsScoreIsPostedOnTheWallWithTheLevel()
	{
		Boot();
		SignIn("vk", "210002");
		LevelLibItem level = LevelLibrary.instance.GetItem(1);
		// Sergei's win on level 1, recorded and synced as LevelScene does.
		UserData.instance.levelStatistics.AddCompletionResult(level, 500);
		bool synced = false;
		TALTETRA.RequestSync.Default("vk", "210002", (status, response) => synced = true, true);
		Assert.True(Engine.RunUntil(() => synced, 10), "no sync");
		SignIn("vk", "210001");

		// Maria wins it with more: the win window as LevelScene.ShowPlayResults opens it.
		var levelData = new LevelData();
		levelData.Load(level, new List<int>(), false);
		levelData.AddScore(1200, true);
		UserData.instance.levelStatistics.AddCompletionResult(level, levelData.score);
		WindowsManager.instance.ShowLevelWin(levelData, LevelLibrary.instance.GetNextAvailableLevel(level), true);
		var window = Window<LevelWinWindowController>();
		Assert.True(Engine.RunUntil(() => Child(window, "bestPanel").activeSelf, 10), "not the best on the level");
		Engine.Run(1);
		UIEventListener.Get(Child(window, "nextLevelBtn")).onPress(null, true);
		Assert.True(Engine.RunUntil(() => VkJavaStandIn.WallPosts.Count > 0, 10), "nothing posted");
		Assert.Equal("I am the best on level 1!", Assert.Single(VkJavaStandIn.WallPosts).Text);
	}

	[Fact]
	public void TheReferralBonusPaysItsCoinsOnceSignedInRatedAndAFriendInvited()
	{
		Boot();
		SignIn("vk", "210001");
		UserData.instance.appRateDone = true;   // the app was rated before
		SceneManager.instance.ShowBonus();   // as the map's bonus button opens it
		Assert.True(Engine.RunUntil(() => Window<BonusPanel>() != null, 10), "no bonus scene");
		Engine.Run(2);
		var panel = Window<BonusPanel>();
		Assert.False(Child(panel, "_rewardBtn").GetComponent<Collider>().enabled);

		UIEventListener.Get(Child(panel, "_shareFriends")).onPress(null, true);
		Assert.True(Engine.RunUntil(() => Child(panel, "_rewardBtn").GetComponent<Collider>().enabled, 10), "the reward stayed locked");
		// A friend who doesn't play yet was invited.
		Assert.Contains(Assert.Single(Assert.Single(VkJavaStandIn.Invitations).To), new[] { "210003", "210004" });

		int coins = UserData.instance.money.GetCount("currency");
		UIEventListener.Get(Child(panel, "_rewardBtn")).onPress(null, true);
		Assert.Equal(coins + 50, UserData.instance.money.GetCount("currency"));
		// The sync tells the server the bonus is taken.
		Assert.True(Engine.RunUntil(() => (string)server.GetUser("vk", "210001")["PromptReferalLevel"] == "1", 10), "not synced");
	}

	[Fact]
	public void AGuestWhoSharesANewTaleSignsInFirstThenThePostIsMadeAndTheTalesMapOpens()
	{
		Boot();
		UserData.instance.postIdTales.Clear();   // no tale shared yet
		WindowsManager.instance.ShowOpenTale(2);   // as the next-zone button or a tales book card opens it
		Engine.Run(2);
		var tale = Window<OpenTaleController>();
		Child(tale, "_toggle").GetComponent<UIToggle>().value = true;
		Click(Child(tale, "_okBtn"));
		Engine.Run(1);
		SocialStandIn.SetCurrentUser("vk", "210001");
		Click(Child(Window<AuthWindowController>(), "vkButton"));
		Assert.True(Engine.RunUntil(() => VkJavaStandIn.WallPosts.Count > 0, 10), "not shared");
		Assert.Equal("I have opened a new tale!", Assert.Single(VkJavaStandIn.WallPosts).Text);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MapScene" && MapScene.currentZoneID == 2, 20), "no map of the tale");
	}

	[Fact]
	public void ASignedInPlayerWhoRestartsKeepsNameAndFriendsOnTheServerAndIsNotPaidTheReferralBonusAgain()
	{
		// Sergei (vk 210002, not the network's first user) has won level 1 and takes the referral bonus on the bonus scene.
		Boot();
		SignIn("vk", "210002");
		UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 1200);
		UserData.instance.appRateDone = UserData.instance.shareFriendsDone = true;
		SceneManager.instance.ShowBonus();
		Assert.True(Engine.RunUntil(() => Window<BonusPanel>() != null, 10), "no bonus scene");
		Engine.Run(2);
		UIEventListener.Get(Child(Window<BonusPanel>(), "_rewardBtn")).onPress(null, true);
		Assert.True(Engine.RunUntil(() => (string)server.GetUser("vk", "210002")["PromptReferalLevel"] == "1", 10), "not synced");

		// Restarted, on the session VK keeps: his name and his friend who plays stay on the server, the bonus stays taken.
		Boot();
		JObject user = server.GetUser("vk", "210002");
		Assert.Equal(new[] { "Sergei", "210001", "1" }, new[] { (string)user["FirstName"], string.Join(",", user["AppFriends"]), (string)user["PromptReferalLevel"] });
		Assert.False(UserData.instance.bulbulyatorActive);

		// Oleg (ok 570000000002) signs in on this device and restarts, on the session OK keeps.
		SignIn("ok", "570000000002");
		Boot();
		user = server.GetUser("ok", "570000000002");
		Assert.Equal(new[] { "Oleg", "570000000001" }, new[] { (string)user["FirstName"], string.Join(",", user["AppFriends"]) });
	}
}

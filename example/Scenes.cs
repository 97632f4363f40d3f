// The scene and prefab data that Unity would load, as a table: for each scene its objects and the game's scripts on
// them, for each prefab path (Resources.Load) the scripts on its root; and the named children the game's code finds on
// them (transform.Find / GameObject.Find) with the components it reads there. No layout, no art: the engine stand-in
// fills the other serialized references with blank objects. One row per object or prefab; add rows as jobs need them.
using System;
using System.Collections.Generic;
using Garmerel.Log;
using Garmerel.Native.Crossplatform.Cloud;
using UnityEngine;

public sealed class Obj
{
	public readonly string Name;
	public readonly Type[] Types;
	public string TagName;
	public readonly List<(string path, Type[] types)> Children = new List<(string, Type[])>();
	public readonly List<(string field, string prefab)> Refs = new List<(string, string)>();

	public Obj(string name, Type[] types) { Name = name; Types = types; }

	public Obj Tag(string tag) { TagName = tag; return this; }
	/// <summary>A child at "a/b" with these components; a serialized reference of the same name gets it.</summary>
	public Obj Child(string path, params Type[] types) { Children.Add((path, types)); return this; }
	/// <summary>A serialized reference to a prefab asset: the object registered under that prefab path.</summary>
	public Obj Ref(string field, string prefab) { Refs.Add((field, prefab)); return this; }
}

public static class Scenes
{
	static Obj O(string name, params Type[] types) => new Obj(name, types);

	// NGUI root of a scene's interface: WindowsManager opens windows under the "MainUI"-tagged object's "Panel",
	// and finds the NGUI camera as "Camera".
	static Obj UI(Type ui) => O("UI Root", ui, typeof(UIRoot)).Tag("MainUI").Child("Panel", typeof(UIPanel)).Child("Camera", typeof(Camera), typeof(UICamera));

	/// <summary>The first scene, LoadScene, and the scenes SceneManager loads by its enum names.</summary>
	public static readonly Dictionary<string, Obj[]> All = new Dictionary<string, Obj[]>
	{
		["LoadScene"] = new[]
		{
			O("Main", typeof(Main)),
			// The map camera, SceneManager.mainCamera; TouchMove finds it by this name.
			O("tk2dCamera", typeof(Camera), typeof(tk2dCamera), typeof(TouchZoom), typeof(TouchMove), typeof(DontDestroyOnLoad)),
			O("Managers", typeof(SceneManager), typeof(WindowsManager), typeof(AudioManager), typeof(NetworkChecker),
				typeof(NotificationDelegate), typeof(CloudDelegate), typeof(DontDestroyOnLoad)),
			O("ContentHelper", typeof(ContentHelper)),
			O("DebugLogger", typeof(DebugLogger), typeof(DebugCallback.DebugCallback)),
			O("HUD", typeof(HUDDelegate)),
		},
		["StartScene"] = new[]
		{
			O("StartScene", typeof(StartScene)),
			UI(typeof(StartUI)),
			O("StartPanel", typeof(StartPanel)).Child("firstInput/Content/Count", typeof(UILabel)),
		},
		["MapScene"] = new[]
		{
			O("MapScene", typeof(MapScene)).Child("MapContent").Child("PillowsAndDots/Pillows").Child("Friends").Child("Characters")
				.Ref("pillowPrefab", "Map/Pillow").Ref("friendPrefab", "Map/MapFriend"),
			UI(typeof(MapUI)).Child("lives/lifeTimeLabel", typeof(UILabel)).Child("lives", typeof(TweenPosition))
				.Child("_integrationButtonGridController", typeof(IntegrationButtonsGridController), typeof(UIGrid)),
		},
		["LevelScene"] = new[]
		{
			O("LevelScene", typeof(LevelScene)),
			UI(typeof(LevelUI)),
			O("PlayPanel", typeof(PlayPanel)),
		},
		["MessageScene"] = new[] { UI(typeof(MessageUI)), O("MessageController", typeof(MessageController)) },
		["TalesScene"] = new[] { UI(typeof(TalesUI)) },
		["BonusScene"] = new[] { UI(typeof(BonusUI)), O("BonusPanel", typeof(BonusPanel)) },
		["FriendsScene"] = new[] { UI(typeof(FriendsUI)), O("TabFriendsWindow", typeof(TabFriendsWindowController)) },
	};

	/// <summary>Prefabs by resource path: the game's scripts on the root, and the children the code looks up.</summary>
	public static readonly Obj[] Prefabs =
	{
		O("Splash", typeof(SplashController), typeof(UIRoot), typeof(TweenAlpha)).Child("texture/Back", typeof(UITexture)),
		O("Sprites/Audio", typeof(AudioSource)),
		O("mcbPref", typeof(pumpkin.display.MovieClipBehaviour), typeof(MeshRenderer)),
		// ContentHelper.Init's pools (the game's own movie clip libraries) and the portals a level places.
		O("Gems/gems", typeof(MovieClipController)),
		O("SpecialTiles/specialTiles", typeof(MovieClipController)),
		O("SpecialEffects/effects", typeof(MovieClipController)),
		O("SpecialTiles/portal_blue"),
		O("SpecialTiles/portal_red"),
		O("SpecialTiles/portal_grey"),
		O("Map/Pillow", typeof(Pillow), typeof(Animator)),
		O("Map/MapFriend", typeof(MapFriend)),
		O("Maps/Chests/chest_1", typeof(Chest), typeof(Animator)),
		O("Maps/Chest").Child("StarCount/Count", typeof(UILabel)).Child("StarCount/Stars", typeof(UISprite)),
		O("Tutorial/TutorialNguiHider", typeof(TutorialNguiHider), typeof(UIPanel)).Child("texture", typeof(UITexture)),
		O("Tutorial/TutorialHint_lower_right", typeof(TutorialHint), typeof(UIPanel)).Child("Content"),
		O("Tutorial/TutorialHint_lower_left", typeof(TutorialHint), typeof(UIPanel)).Child("Content"),
		// WindowsManager's windows (ShowWindow paths, ShowWindowNew names under "Windows/Window").
		O("Windows/WindowLoading", typeof(LoadingWindowController)),
		O("Loading/loading", typeof(MovieClipController)),
		O("Windows/WindowAlert", typeof(AlertWindowController)),
		O("Windows/WindowConfirm", typeof(ConfirmWindowController)),
		O("Windows/NotificationWindow", typeof(ConfirmWindowController)),
		O("Windows/WindowAuth", typeof(AuthWindowController)),
		O("Windows/WindowAuth2", typeof(Auth2WindowController)),
		O("Windows/WindowAuth3", typeof(AuthWindowController)),
		O("Windows/WindowSettings", typeof(SettingsWindowController)),
		O("Windows/WindowLevelWin", typeof(LevelWinWindowController)),
		O("Windows/WindowDailyTaskLevelWin", typeof(DailyTaskLevelWinWindowController)),
		O("Windows/WindowLevelLost", typeof(LevelFailWindowController)),
		O("Windows/WindowLevelAbort", typeof(AbortLevelWindowController)),
		O("Windows/WindowLevelConditions", typeof(PrestartLevelWindowController)),
		O("Windows/WindowLevelBuyBoost", typeof(LevelBuyBoostController)),
		O("Windows/WindowAdditionalMoves", typeof(AdditionalMovesWindowController)),
		O("Windows/WindowFreeMoves", typeof(FreeMovesWindowController)),
		O("Windows/WindowTutorialHelp", typeof(TutorialHelpWindowController)),
		O("Windows/WindowNoLives", typeof(NoLivesWindowController)),
		O("Windows/WindowAskBoost", typeof(AskBoostWindowController)),
		O("Windows/WindowSpell", typeof(SpellWindowController)),
		O("Windows/WindowOpenTale", typeof(OpenTaleController)),
		O("Windows/WindowRateApp", typeof(RateAppWindowController)),
		O("Windows/WindowWeeklyInvite", typeof(WeeklyInviteWindowController)),
		O("Windows/WindowInvite", typeof(InviteWindowController)),
		O("Windows/WindowBonusReceived", typeof(BonusReceivedWindowController)),
		O("Windows/WindowDailyBonus", typeof(WindowDailyBonusController)),
		O("Windows/WindowNews", typeof(NewsWindowController)),
		O("Windows/ErrorWindow", typeof(ErrorWindowController)),
		O("Windows/WindowSpecialOffer", typeof(WindowSpecialOfferController)),
		O("Windows/WindowSupersaleOffer", typeof(WindowSupersaleOfferController)),
		O("Windows/WindowFriends", typeof(FriendsWindowController)),
		O("Windows/WindowPopup", typeof(WindowPopupController)),
		O("Windows/WindowCloud", typeof(CloudWindowController)),
		O("Windows/WindowReturnFriend", typeof(ReturnFriendWindowController)),
		O("Windows/WindowJoinGroups", typeof(JoinGroupsController)),
		O("Windows/WindowNotification", typeof(NotificationWindowController)),
		O("Windows/PurchaseWindow", typeof(PurchaseWindowController)),
		O("Windows/WindowVKBanner", typeof(VKBannerWindowController)),
		O("Windows/Market/WindowMarket", typeof(MarketController)),
		O("Windows/WindowBank/WindowBank", typeof(WindowBankController)),
		O("Windows/WindowIntegration", typeof(WindowIntegrationController)),
		O("Windows/WindowIntegrationReward", typeof(IntegrationRewardController)),
		O("Windows/WindowTest", typeof(PromoWindowController)),
	};
}

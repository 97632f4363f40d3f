// The scene and prefab data that Unity would load, as a table: for each scene its objects and the game's scripts on
// them, for each prefab path (Resources.Load) the scripts on its root; and the named children the game's code finds on
// them (transform.Find / GameObject.Find) with the components it reads there. No layout, no art: the engine stand-in
// fills the other serialized references with blank objects. One row per object or prefab; add rows as jobs need them.
using System;
using System.Collections.Generic;
using Garmerel.Log;
using Garmerel.Log.Node;
using Garmerel.Log.Widget;
using Garmerel.Native.Crossplatform.Cloud;
using UnityEngine;

public sealed class Obj
{
	public readonly string Name;
	public readonly Type[] Types;
	public string TagName;
	public readonly List<(string path, Type[] types)> Children = new List<(string, Type[])>();
	public readonly List<(string field, string prefab)> Refs = new List<(string, string)>();
	public readonly List<(string field, object value)> Values = new List<(string, object)>();
	public readonly List<(string field, string[] children)> Links = new List<(string, string[])>();
	public readonly List<string> Inactive = new List<string>();
	public readonly List<(string path, Type type)> Disabled = new List<(string, Type)>();

	public Obj(string name, Type[] types) { Name = name; Types = types; }

	public Obj Tag(string tag) { TagName = tag; return this; }
	/// <summary>A child at "a/b" with these components; a serialized reference of the same name gets it.</summary>
	public Obj Child(string path, params Type[] types) { Children.Add((path, types)); return this; }
	/// <summary>A serialized reference to a prefab asset: the object registered under that prefab path (or its component of
	/// the field's type). "a/b/field" is the field of a component on the child "a/b".</summary>
	public Obj Ref(string field, string prefab) { Refs.Add((field, prefab)); return this; }
	/// <summary>A serialized value set in the inspector ("a/b/field" as for Ref; "field.member" a member of a struct field).</summary>
	public Obj Set(string field, object value) { Values.Add((field, value)); return this; }
	/// <summary>A serialized reference to this object's children at these paths: one, or a list or array of them.</summary>
	public Obj Link(string field, params string[] children) { Links.Add((field, children)); return this; }
	/// <summary>The child at this path ("" for the object itself) is saved inactive.</summary>
	public Obj Off(string path) { Inactive.Add(path); return this; }
	/// <summary>That component of the child at this path ("" for the object itself) is saved disabled.</summary>
	public Obj Off(string path, Type component) { Disabled.Add((path, component)); return this; }
}

public static class Scenes
{
	static Obj O(string name, params Type[] types) => new Obj(name, types);

	// NGUI root of a scene's interface: WindowsManager opens windows under the "MainUI"-tagged object's "Panel",
	// and finds the NGUI camera as "Camera".
	static Obj UI(Type ui) => O("UI Root", ui, typeof(UIRoot)).Tag("MainUI").Child("Panel", typeof(UIPanel)).Child("Camera", typeof(Camera), typeof(UICamera));

	// The market's two layouts: each a carousel of offer windows (MarketPanel.windowMarket, copied per offer); a pack's
	// window fills two rows of its gridPack copy with packItem copies.
	static Obj Market(Obj o)
	{
		foreach (string ui in new[] { "uiLandscape", "uiPortrait" })
			o.Child(ui, typeof(MarketPanel), typeof(BoxCollider)).Child(ui + "/windowMarket/gridPack/line1", typeof(UIGrid))
				.Child(ui + "/windowMarket/gridPack/line2", typeof(UIGrid)).Child(ui + "/windowMarket/packItem/icon", typeof(UISprite))
				.Child(ui + "/windowMarket/packItem/count", typeof(UILabel));
		return o;
	}

	// The eight pieces a cell's cover breaks into (CellView: part1..part8 under shell_parts, block_parts, ice_parts).
	static Obj Parts(this Obj cell, string path)
	{
		for (int i = 1; i < 9; i++)
			cell.Child(path + "/part" + i, typeof(tk2dSprite));
		return cell;
	}

	// A bird gem of a colour (BirdGemViewState): its pose, its hint and its flight off the field.
	static Obj Bird(int color) => O("Gems/bird_" + color).Child("normal").Child("hint", typeof(tk2dSpriteAnimator)).Child("fly", typeof(tk2dSpriteAnimator)).Off("hint").Off("fly");

	// The level interface's part for one orientation (LevelUI's portraitUI / landscapeUI, saved inactive): its goals, its boosts
	// panel with the scroll buttons, the turns (or time) left, the score with its stars.
	static Obj LevelPart(Obj ui, string side)
	{
		string part = side + "UI", boosts = part + "/" + side + "BoostsPanel", progress = part + "/ProgressPanel";
		return ui.Off(part).Child(part + "/" + side + "ConditionPanel", typeof(ConditionsPanelController))
			.Child(boosts, typeof(BoostsPanelController), typeof(UIGrid)).Ref(boosts + "/boostPrefab", "Level/BoostItem").Set(boosts + "/isLandscape", side == "landscape")
			.Child(boosts + "/_rightTopBtn", typeof(BoxCollider), typeof(UIButton)).Child(boosts + "/_rightTopBtn/Arror", typeof(UISprite))
			.Child(boosts + "/_leftBottomBtn", typeof(BoxCollider), typeof(UIButton)).Child(boosts + "/_leftBottomBtn/Arror", typeof(UISprite))
			.Child(part + "/RestrictionPanel", typeof(RestrictionPanelController))
			.Child(progress, typeof(ProgressPanelController)).Child(progress + "/progressStars/1", typeof(TweenScale))
			.Child(progress + "/progressStars/2", typeof(TweenScale)).Child(progress + "/progressStars/3", typeof(TweenScale))
			.Link(progress + "/progressStars", progress + "/progressStars/1", progress + "/progressStars/2", progress + "/progressStars/3")
			.Child(progress + "/scoreStars/1").Child(progress + "/scoreStars/2").Child(progress + "/scoreStars/3")
			.Link(progress + "/scoreStars", progress + "/scoreStars/1", progress + "/scoreStars/2", progress + "/scoreStars/3");
	}

	// Buttons that BonusPanel switches off (their collider) and ticks (their "Tick" child).
	static Obj TickButtons(Obj o, params string[] buttons)
	{
		foreach (string b in buttons)
			o.Child(b, typeof(UIButton), typeof(BoxCollider)).Child(b + "/Tick");
		return o;
	}

	// A friends list of TabFriendsWindowController: its panel scrolls itself and centres its grid's rows.
	static Obj FriendList(Obj o, string list) => o.Child(list, typeof(InfiniteListPopulatorPF), typeof(UIPanel), typeof(UIScrollView))
		.Child(list + "/grid", typeof(UIGrid), typeof(UICenterOnChild)).Ref(list + "/itemPrefab", "Friends/FriendsRow");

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
			// The debug HUD: its nodes on the panel that opens with it; a Toggle node opens its widget prefab.
			O("HUD", typeof(HUDDelegate))
				.Child("nodesPanel/ConsoleNode", typeof(ConsoleNode)).Ref("nodesPanel/ConsoleNode/widgetPrefab", "HUD/ConsoleWidget")
				.Child("nodesPanel/AddMoneyNode", typeof(AddMoneyNode)).Set("nodesPanel/AddMoneyNode/nodeType", NodeType.Button)
				.Child("nodesPanel/LevelUpNode", typeof(LevelUpNode)).Ref("nodesPanel/LevelUpNode/widgetPrefab", "HUD/LevelUpWidget")
				.Child("nodesPanel/LevelDownNode", typeof(LevelDownNode)).Ref("nodesPanel/LevelDownNode/widgetPrefab", "HUD/LevelDownWidget")
				.Child("nodesPanel/OpenLevelNode", typeof(OpenLevelNode)).Ref("nodesPanel/OpenLevelNode/widgetPrefab", "HUD/OpenLevelWidget")
				.Child("nodesPanel/LevelWinNode", typeof(LevelWinNode)).Ref("nodesPanel/LevelWinNode/widgetPrefab", "HUD/LevelWinWidget")
				.Child("nodesPanel/LevelFailNode", typeof(LevelFailNode)).Ref("nodesPanel/LevelFailNode/widgetPrefab", "HUD/LevelFailWidget")
				.Child("nodesPanel/TransformGemsNode", typeof(TransformGemsNode)).Ref("nodesPanel/TransformGemsNode/widgetPrefab", "HUD/TransformGemsWidget")
				.Child("nodesPanel/DecrementTurnNode", typeof(DecrementTurnNode)).Set("nodesPanel/DecrementTurnNode/nodeType", NodeType.Button)
				.Child("nodesPanel/ShuffleNode", typeof(ShuffleNode)).Set("nodesPanel/ShuffleNode/nodeType", NodeType.Button)
				.Child("nodesPanel/EraseCloudNode", typeof(EraseCloudNode)).Set("nodesPanel/EraseCloudNode/nodeType", NodeType.Button)
				.Child("nodesPanel/SaveLocalNode", typeof(SaveLocalNode)).Set("nodesPanel/SaveLocalNode/nodeType", NodeType.Button)
				.Child("nodesPanel/RequestModeSetterNode", typeof(RequestModeSetterNode)).Set("nodesPanel/RequestModeSetterNode/nodeType", NodeType.Button)
				.Child("nodesPanel/HacksNode", typeof(HacksNode)).Child("nodesPanel/FpsNode", typeof(FpsNode)).Child("nodesPanel/HeapNode", typeof(HeapNode))
				.Child("nodesPanel/SystemNode", typeof(SystemNode)).Child("nodesPanel/OrientationNode", typeof(OrientationNode))
				.Child("nodesPanel/MemoryNode", typeof(MemoryNode)).Ref("nodesPanel/MemoryNode/widgetPrefab", "HUD/MemoryWidget")
				.Child("nodesPanel/ScreenInfoNode", typeof(ScreenInfoNode)).Ref("nodesPanel/ScreenInfoNode/widgetPrefab", "HUD/ScreenInfoWidget")
				.Child("nodesPanel/RemoteNode", typeof(RemoteNode)).Ref("nodesPanel/RemoteNode/widgetPrefab", "HUD/RemoteWidget"),
			// The boot's own interface (no UI script): the version check's update alert opens under it.
			O("UI Root", typeof(UIRoot)).Tag("MainUI").Child("Panel", typeof(UIPanel)).Child("Camera", typeof(Camera), typeof(UICamera)),
		},
		["StartScene"] = new[]
		{
			O("StartScene", typeof(StartScene)),
			// The backgrounds are saved hidden: StartUI shows the one for the screen.
			UI(typeof(StartUI)).Child("back_h", typeof(UITexture)).Child("back_v", typeof(UITexture)).Off("back_h").Off("back_v"),
			O("StartPanel", typeof(StartPanel)).Child("firstInput/Content/Count", typeof(UILabel)),
		},
		["MapScene"] = new[]
		{
			O("MapScene", typeof(MapScene)).Child("MapContent").Child("PillowsAndDots/Pillows").Child("Friends").Child("Characters")
				.Ref("pillowPrefab", "Map/Pillow").Ref("friendPrefab", "Map/MapFriend"),
			UI(typeof(MapUI)).Child("lives/lifeTimeLabel", typeof(UILabel)).Child("lives", typeof(TweenPosition))
				.Child("_integrationButtonGridController", typeof(IntegrationButtonsGridController), typeof(UIGrid))
				.Ref("_integrationButtonGridController/_gridItemPrefab", "Map/IntegrationButton")
				.Child("_supersaleButton", typeof(SupersaleButtonController)).Child("specialOfferBtn", typeof(MapSpecialOffer))
				// The next-zone button wires itself (NextZoneButtonController on it).
				.Child("nextZoneBtn", typeof(NextZoneButtonController)).Link("nextZoneBtn/_nextZoneBtn", "nextZoneBtn"),
		},
		["LevelScene"] = new[]
		{
			// LevelScene finds its PlayPanel among its children (TutorialHint finds it by name); the panel's three layers
			// make the field's views from these prefabs.
			O("LevelScene", typeof(LevelScene)).Child("background", typeof(tk2dSprite)).Child("PlayPanel", typeof(PlayPanel))
				.Child("PlayPanel/gemsLayer", typeof(GemsLayer)).Ref("PlayPanel/gemsLayer/gemViewPrefab", "Gems/GemView")
				.Child("PlayPanel/cellsLayer", typeof(CellsLayer)).Ref("PlayPanel/cellsLayer/cellViewPrefab", "CellElements/CellView")
				.Child("PlayPanel/fieldLayer", typeof(FieldLayer)).Ref("PlayPanel/fieldLayer/fieldBG", "CellElements/FieldBG")
				// The NGUI camera the panel maps the boosts panel's points through (the nut cracker's flight).
				.Child("PlayPanel/nguiCamera", typeof(Camera), typeof(UICamera))
				// The right panel's anchor that the field lines up beside in landscape (a scene object, not the field's child).
				.Child("RightPanelAnchor/Container").Link("PlayPanel/RightPanelAnchor", "RightPanelAnchor"),
			// The level's interface: LevelUI turns on the part for the screen's orientation, each with its goals and boosts;
			// the turns (or time) left, the score with its stars.
			// A tutorial hint on the lower left is anchored to the first child of the bottom (portrait) or left panel's anchor.
			LevelPart(LevelPart(UI(typeof(LevelUI)), "portrait"), "landscape").Child("portraitUI/BottomPanelAnchor/Container")
				.Child("landscapeUI/LeftPanelAnchor/Container")
				// The settings button wires itself (LevelSettingsBtnController on it).
				.Child("settingsBtn", typeof(LevelSettingsBtnController)).Link("settingsBtn/settingsBtn", "settingsBtn"),
		},
		// The gifts inbox: MessageUI adds a row (itemPrefab) per gift to its grid.
		["MessageScene"] = new[] { UI(typeof(MessageUI)).Ref("itemPrefab", "Mail/MessageItem").Child("backPortait", typeof(UITexture), typeof(BoxCollider))
			.Child("backLandscape", typeof(UITexture), typeof(BoxCollider)).Off("backPortait").Off("backLandscape")
			.Child("lives/lifeTimeLabel", typeof(UILabel)).Child("lives", typeof(TweenPosition)) },
		["TalesScene"] = new[] { UI(typeof(TalesUI)).Child("scrollView", typeof(UIScrollView), typeof(UIPanel)).Child("scrollView/Grid", typeof(UIGrid))
			.Child("lives/lifeTimeLabel", typeof(UILabel)).Child("lives", typeof(TweenPosition)) },
		// The referral bonus: a button per step (ticked off when done) and the reward button.
		["BonusScene"] = new[] { UI(typeof(BonusUI)).Child("Owl"), TickButtons(O("BonusPanel", typeof(BonusPanel)), "_authBtn", "_rateBtn", "_shareFriends", "_rewardBtn") },
		// The friends window's two lists (friends who play, friends to invite): each a scrolled panel of rows (itemPrefab).
		["FriendsScene"] = new[] { UI(typeof(FriendsUI)), FriendList(FriendList(O("TabFriendsWindow", typeof(TabFriendsWindowController)), "infiniteListInApp"),
			"infiniteListOutApp").Child("inAppNonFriends", typeof(UILabel)).Child("outAppNonFriends", typeof(UILabel)) },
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
		// The field's views (the level's PlayPanel layers): a gem with the parts its view states show, a cell, a frame.
		O("Gems/GemView", typeof(GemView), typeof(TweenPosition)).Off("", typeof(TweenPosition))
			.Child("gem", typeof(tk2dSprite), typeof(Animator), typeof(MeshFilter), typeof(Skew)).Set("gem/playUse", Skew.AnimationComponent.Animation).Set("gem/type", Skew.AnimationType.Bubble)
			.Child("bomb", typeof(TweenScale)).Off("bomb", typeof(TweenScale)).Child("bomb/color", typeof(tk2dSprite)).Child("colorBomb")
			.Child("polosatic_back").Child("polosatic_front").Child("rune/rune_6").Child("rune/rune_10").Child("rune/rune_11")
			.Child("trach", typeof(tk2dSprite)).Parts("trach_parts").Child("Selection").Child("hint").Child("boom", typeof(tk2dSpriteAnimator))
			.Child("bomb_boom", typeof(tk2dSpriteAnimator)).Child("bomb_big_boom", typeof(tk2dSpriteAnimator))
			.Child("colorBomb_boom", typeof(tk2dSpriteAnimator)).Child("polosatic_boom", typeof(tk2dSpriteAnimator))
			.Child("nut_gem", typeof(tk2dSprite), typeof(MeshFilter), typeof(Skew)).Set("nut_gem/playUse", Skew.AnimationComponent.Animation)
			.Set("nut_gem/type", Skew.AnimationType.Bubble),
		// The bubble around a gem (BubblesManager), a nut's cracks, and the empty nut flying to its goal.
		O("Gems/Bubble", typeof(BubbleController)),
		O("Gems/nut_parts_first_grade"),
		O("Gems/nut_parts_second_grade"),
		O("Mechanics/NutFly", typeof(ConditionBird)),
		// A timer bomb's face (its colour's icon, the turns label) and its blast; a rune flying off its receiver to the goal.
		O("Gems/TimerBomb").Child("TimerBombIcon", typeof(SpriteRenderer)).Child("timerBomb Panel/Label", typeof(UILabel)),
		O("Gems/TimerBoom"),
		O("Sprites/Rune", typeof(ConditionRune)),
		// The goals' pieces: birds, pearls, ravels and their flights to the goal; the good and bad pets; the mouse (its step tween off) and cheese.
		Bird(1), Bird(2), Bird(3), Bird(4), Bird(5), Bird(6), O("Sprites/Bird", typeof(ConditionBird)),
		O("SpecialTiles/pearl_sprite").Child("pearl/anim", typeof(tk2dSpriteAnimator)),
		O("Mechanics/pearl_flyer", typeof(PearlFlyer), typeof(Ballistics)),
		O("Mechanics/ravel", typeof(RavelController), typeof(Animator)),
		O("Mechanics/ravel_flyer", typeof(RavelFlyer), typeof(Ballistics)),
		O("Mechanics/GoodPet").Child("pet", typeof(tk2dSpriteAnimator)),
		O("Mechanics/BadPet").Child("pet", typeof(tk2dSpriteAnimator)),
		O("Mechanics/badGood", typeof(BadGoodAnimatedPart)).Child("sprite", typeof(tk2dSprite)),
		O("Mechanics/mouse", typeof(MouseView), typeof(TweenPosition)).Off("", typeof(TweenPosition)),
		O("Mechanics/MouseMechanicsCheese", typeof(MouseMechanicsCheese)).Child("skew", typeof(tk2dSprite), typeof(MeshFilter), typeof(Skew))
			.Set("skew/playUse", Skew.AnimationComponent.Animation).Set("skew/type", Skew.AnimationType.Bubble),
		// The blasts of line, bomb and colour bomb gems.
		O("SpecialEffects/polosatic_Fire"),
		O("SpecialEffects/polosatic_3Fire"),
		O("SpecialEffects/ColorBomb_Ray"),
		O("SpecialEffects/2CBombBoom").Child("BombBoom", typeof(tk2dTweenAlpha)),
		// The clock a gem carrying extra seconds wears (time levels).
		O("SpecialEffects/extraTime/ExtraTime"),
		// The boosts' effects on the field (SpecialEffectsContent.InitBoosts), the nut cracker flying over it.
		O("SpecialEffects/GhostFire", typeof(SpriteRenderer)),
		O("SpecialEffects/MovindGems"),
		O("SpecialEffects/FireDrops", typeof(TweenPosition), typeof(Animator)),
		O("SpecialEffects/MagicWave", typeof(Animator)),
		O("SpecialEffects/Kommet"),
		O("Mechanics/NutCracker", typeof(TweenPosition), typeof(Animator), typeof(TweenScale)).Off("", typeof(TweenScale)),
		O("CellElements/CellView", typeof(CellView)).Child("shell", typeof(tk2dSprite)).Child("block", typeof(tk2dSprite)).Child("ice", typeof(tk2dSprite))
			.Parts("shell_parts").Parts("block_parts").Parts("ice_parts").Child("receiver").Child("stupor").Child("generator").Child("fog")
			.Child("ivyLeg", typeof(tk2dSprite), typeof(tk2dSpriteAnimator)).Child("ivyBody"),
		// A goal's counter (BaseConditionItem), a boost's button in the level's boosts panel.
		O("Sprites/Condition", typeof(ConditionController)).Child("Icon", typeof(UISprite)).Link("icon", "Icon")
			.Child("ItemsCount", typeof(UILabel)).Child("ItemsCount/TotalCount", typeof(UILabel)),
		O("Level/BoostItem", typeof(BoostItemController), typeof(UIButton), typeof(BoxCollider)).Child("boostStick", typeof(BoostStickController))
			.Child("boostStick/Stick_1").Child("boostStick/Stick_7").Child("boostStick/Stick_8").Child("boostStick/Stick_9").Child("boostStick/Stick_10"),
		O("CellElements/FieldBG"),
		O("SpecialTiles/portal_blue"),
		O("SpecialTiles/portal_red"),
		O("SpecialTiles/portal_grey"),
		// A chameleon cell's background (its colour runner), a tornado's with its turns counter, fog a tornado carries.
		O("SpecialTiles/chameleon_background", typeof(ColorRunner)),
		O("SpecialTiles/tornado_background", typeof(UILabel)),
		O("SpecialTiles/fog_sprite"),
		// The map's taps raycast (MapScene.OnClick) onto these colliders. The pillow is saved inactive: MapScene loads each
		// copy, then activates them all (Pillow.Awake reads the loaded level).
		O("Map/Pillow", typeof(Pillow), typeof(Animator), typeof(BoxCollider)).Off(""),
		O("Map/IntegrationButton", typeof(IntegratioButtonController)),
		O("Map/MapFriend", typeof(MapFriend)),
		O("Sprites/FogOfWar", typeof(SpriteRenderer)),
		O("Maps/Chests/chest_1", typeof(Chest), typeof(Animator), typeof(BoxCollider)),
		O("Maps/Chest").Child("StarCount/Count", typeof(UILabel)).Child("StarCount/Stars", typeof(UISprite)),
		// The tales book's card of a zone (TalesUI), a layout per orientation.
		O("MapsPreview/TaleWindow", typeof(TaleWindowController)).Child("landscapeUi/levelBGPreview/Icon").Child("landscapeUi", typeof(TaleWindowUi))
			.Child("portraitUi/levelBGPreview/Icon").Child("portraitUi", typeof(TaleWindowUi)),
		O("Tutorial/TutorialNguiHider", typeof(TutorialNguiHider), typeof(UIPanel)).Child("texture", typeof(UITexture)),
		O("Tutorial/TutorialHint_lower_right", typeof(TutorialHint), typeof(UIPanel)).Child("Content"),
		O("Tutorial/TutorialHint_lower_left", typeof(TutorialHint), typeof(UIPanel), typeof(UIAnchor)).Child("Content"),
		// A level tutorial's dimming over the field (tk2d) or the interface (NGUI), its arrow on a cell, its arrow on a widget.
		O("Tutorial/Blind", typeof(tk2dSprite)),
		O("Tutorial/BlindNGUI", typeof(UISprite)),
		O("Tutorial/Arrow", typeof(tk2dSprite)),
		O("Tutorial/ArrowNGUI", typeof(TutorialNGUIArrowController)),
		// WindowsManager's windows (ShowWindow paths, ShowWindowNew names under "Windows/Window").
		O("Windows/WindowLoading", typeof(LoadingWindowController)),
		// Its clip data is art that can't be had: a blank "loader" clip, the one the loading window asks for.
		O("Loading/loading", typeof(MovieClipController)).Set("data", new MovieClipControllerData("{\"library\":[{\"name\":\"loader\",\"type\":\"clip\",\"totalFrames\":1}]}")),
		// The full-lives alert shows its text on the "Full" panel beside the text label.
		O("Windows/WindowAlert", typeof(AlertWindowController), typeof(WindowAnimationFade), typeof(UIPanel)).Child("Full/Desc", typeof(UILabel)).Off("Full"),
		O("Windows/WindowConfirm", typeof(ConfirmWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/NotificationWindow", typeof(ConfirmWindowController)),
		O("Windows/WindowAuth", typeof(AuthWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowAuth2", typeof(Auth2WindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowAuth3", typeof(AuthWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		// The game's group on each network (a page on Facebook) and its page: ids the code can't know, as placeholders.
		O("Windows/WindowSettings", typeof(SettingsWindowController), typeof(WindowAnimationFade), typeof(UIPanel)).Child("_soundTriger", typeof(UISprite)).Child("_musicTriger", typeof(UISprite))
			.Child("_joinGroupAuth/Label", typeof(UILabel)).Child("_joinGroupAuth/fb").Child("_joinGroupAuth/vk").Child("_joinGroupAuth/ok")
			.Set("_socialGroupId.FbSocialGroup", "YOUR_FB_PAGE_ID").Set("_socialGroupUrl.FbSocialGroupUrl", "https://www.facebook.com/YOUR_FB_PAGE_ID")
			.Set("_socialGroupId.VkSocialGroup", "YOUR_VK_GROUP_ID").Set("_socialGroupUrl.VkSocialGroupUrl", "https://vk.com/YOUR_VK_GROUP_ID")
			.Set("_socialGroupId.OkSocialGroup", "YOUR_OK_GROUP_ID").Set("_socialGroupUrl.OkSocialGroupUrl", "https://ok.ru/group/YOUR_OK_GROUP_ID"),
		// The win window's result panels stay hidden until the friends' results pick one (the best shows the top three).
		O("Windows/WindowLevelWin", typeof(LevelWinWindowController), typeof(WindowAnimationFade), typeof(UIPanel))
			.Child("bestPanel/Gold", typeof(FriendScorePanel)).Child("bestPanel/Silver", typeof(FriendScorePanel)).Child("bestPanel/Bronze", typeof(FriendScorePanel))
			.Child("outrunPanel").Child("levelOutrunPanel").Off("bestPanel").Off("outrunPanel").Off("levelOutrunPanel")
			// The friends' top of a synced player: a board per place, its avatar two levels down and its points in "Stars/Count".
			.Child("topPanel", typeof(TopPanelController)).Child("topPanel/toggle", typeof(UIToggle))
			.Child("topPanel/gold/avatar/picGold", typeof(UITexture), typeof(DownloadTexTop)).Child("topPanel/gold/Stars/Count", typeof(UILabel))
			.Child("topPanel/silver/avatar/picSilver", typeof(UITexture), typeof(DownloadTexTop)).Child("topPanel/silver/Stars/Count", typeof(UILabel))
			.Child("topPanel/bronze/avatar/picBronze", typeof(UITexture), typeof(DownloadTexTop)).Child("topPanel/bronze/Stars/Count", typeof(UILabel))
			.Child("topPanel/blue/avatar/picBlue", typeof(UITexture), typeof(DownloadTexTop)).Child("topPanel/blue/Stars/Count", typeof(UILabel)),
		// The spinner a friend's avatar shows while it downloads (DownloadTexTop).
		O("Loader/LoaderPrefab"),
		// A row of the friends window's lists (a few friends) and a friend in it; a gift in the inbox.
		// Its listPopulator is set by the list that makes the row: the blank one the stand-in fills it with stays off.
		O("Friends/FriendsRow", typeof(InfiniteItemBehaviorPF), typeof(TabFriendContainer)).Child("grid", typeof(UIGrid)).Ref("friendItemPrefab", "Friends/Friend")
			.Off("listPopulator"),
		O("Friends/Friend", typeof(FriendPanel)),
		O("Mail/MessageItem", typeof(MessageController)).Child("avatarIconGO", typeof(DownloadTexture), typeof(UITexture)),
		O("Windows/WindowDailyTaskLevelWin", typeof(DailyTaskLevelWinWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowLevelLost", typeof(LevelFailWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowLevelAbort", typeof(AbortLevelWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowLevelConditions", typeof(PrestartLevelWindowController), typeof(WindowAnimationFade), typeof(UIPanel)).Ref("conditionItemPrefab", "Windows/LevelConditionItem"),
		O("Windows/LevelConditionItem", typeof(LevelConditionItemController)).Child("item/Sprite", typeof(UISprite)).Child("item/Label", typeof(UILabel)),
		O("Windows/WindowLevelBuyBoost", typeof(LevelBuyBoostController)),
		// Its icon shows a bomb when the moves are offered for a timer bomb gone off, else a turn.
		O("Windows/WindowAdditionalMoves", typeof(AdditionalMovesWindowController), typeof(WindowAnimationFade), typeof(UIPanel))
			.Child("buyIconMoves/Bomb").Child("buyIconMoves/Turn"),
		O("Windows/WindowFreeMoves", typeof(FreeMovesWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		// The help window's cat: a blank "cat" clip of its tutorialCat's clip library.
		O("Windows/WindowTutorialHelp", typeof(TutorialHelpWindowController), typeof(WindowAnimationFade), typeof(UIPanel)).Child("tutorialCat", typeof(MovieClipController))
			.Set("tutorialCat/data", new MovieClipControllerData("{\"library\":[{\"name\":\"cat\",\"type\":\"clip\",\"totalFrames\":1}]}")),
		O("Windows/WindowNoLives", typeof(NoLivesWindowController), typeof(WindowAnimationFade), typeof(UIPanel)).Child("Ask").Child("Buy"),
		O("Windows/WindowAskBoost", typeof(AskBoostWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowSpell", typeof(SpellWindowController)),
		O("Windows/WindowOpenTale", typeof(OpenTaleController), typeof(WindowAnimationFade), typeof(UIPanel)),
		// The rating window: five stars named by their mark, each with the gold star it lights; its buttons' controller; the
		// game's store page.
		O("Windows/WindowRateApp", typeof(RateAppWindowController), typeof(RateAppButtonsConroller), typeof(WindowAnimationFade), typeof(UIPanel))
			.Set("rateSetting.AndroidAppLink", "com.garmerel.fairytale")
			.Child("starsController/1/empty_star/gold_star", typeof(TweenAlpha)).Child("starsController/2/empty_star/gold_star", typeof(TweenAlpha))
			.Child("starsController/3/empty_star/gold_star", typeof(TweenAlpha)).Child("starsController/4/empty_star/gold_star", typeof(TweenAlpha))
			.Child("starsController/5/empty_star/gold_star", typeof(TweenAlpha)).Child("starsController", typeof(RateAppStarsController))
			.Link("starsController/stars", "starsController/1", "starsController/2", "starsController/3", "starsController/4", "starsController/5"),
		O("Windows/WindowConfirmRateApp", typeof(ConfirmWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		// Its invite button stays off (UIImageButton) until a friend to invite is found.
		O("Windows/WindowWeeklyInvite", typeof(WeeklyInviteWindowController)).Child("inviteButton", typeof(UIImageButton)),
		O("Windows/WindowInvite", typeof(InviteWindowController)),
		O("Windows/WindowBonusReceived", typeof(BonusReceivedWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Panels/DailyBonusDropItem", typeof(DailyBonusDropItem)),
		// The take buttons' colliders go off with them; the amount label is the first child of each boost sprite; each task
		// card scrolls the list from its first two children and shows goals on its condition sprites (value label first).
		O("Windows/WindowDailyBonus", typeof(WindowDailyBonusController), typeof(WindowAnimationFade), typeof(UIPanel))
			.Child("dailyBonusBtnP", typeof(UIButton), typeof(BoxCollider)).Child("dailyBonusBtnL", typeof(UIButton), typeof(BoxCollider))
			.Child("dailyBonusBoostSpriteP/amount", typeof(UILabel)).Child("dailyBonusBoostSpriteL/amount", typeof(UILabel))
			.Ref("taskWindowPrefab", "Windows/WindowDailyTask")
			// The day and week ratings: a place per player (by index), saved hidden until a player fills it.
			.Child("dayRatingGO/1", typeof(RatingPlace)).Child("dayRatingGO/2", typeof(RatingPlace)).Off("dayRatingGO/1").Off("dayRatingGO/2")
			.Child("weekRatingGO/1", typeof(RatingPlace)).Child("weekRatingGO/2", typeof(RatingPlace)).Off("weekRatingGO/1").Off("weekRatingGO/2"),
		O("Windows/WindowDailyTask", typeof(WindowDailyTaskController)).Child("dragP", typeof(UIDragScrollView)).Child("dragL", typeof(UIDragScrollView))
			.Child("condP", typeof(UISprite)).Child("condP/value", typeof(UILabel)).Child("condL", typeof(UISprite)).Child("condL/value", typeof(UILabel))
			.Link("condSpritesP", "condP").Link("condSpritesL", "condL"),
		O("Windows/WindowNews", typeof(NewsWindowController)),
		O("Windows/ErrorWindow", typeof(ErrorWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowSpecialOffer", typeof(WindowSpecialOfferController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowSupersaleOffer", typeof(WindowSupersaleOfferController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowFriends", typeof(FriendsWindowController)),
		O("Windows/WindowPopup", typeof(WindowPopupController)),
		O("Windows/WindowCloud", typeof(CloudWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		O("Windows/WindowReturnFriend", typeof(ReturnFriendWindowController), typeof(WindowAnimationFade), typeof(UIPanel)),
		// Each group button: its label and the tick of a member; the two VK groups and their pages (placeholder ids).
		O("Windows/WindowJoinGroups", typeof(JoinGroupsController), typeof(WindowAnimationFade), typeof(UIPanel)).Child("_joinVkGroupBtn/Label", typeof(UILabel)).Child("_joinVkGroupBtn/Tick")
			.Child("_joinFairytaleGroupBtn/Label", typeof(UILabel)).Child("_joinFairytaleGroupBtn/Tick").Off("_joinVkGroupBtn/Tick").Off("_joinFairytaleGroupBtn/Tick")
			.Set("_socialGroupId.idGroupGameVk", "YOUR_VK_GROUP_ID").Set("_socialGroupUrl.urlGroupGameVk", "https://vk.com/YOUR_VK_GROUP_ID")
			.Set("_socialGroupId.idGroupGameFairytale", "YOUR_VK_FAIRYTALE_GROUP_ID").Set("_socialGroupUrl.urlGroupGameFairytale", "https://vk.com/YOUR_VK_FAIRYTALE_GROUP_ID"),
		// A toggle panel per layout (the window turns on the one for the screen).
		O("Windows/WindowNotification", typeof(NotificationWindowController), typeof(WindowAnimationFade), typeof(UIPanel))
			.Child("uiLandscape", typeof(NotificationPanel)).Child("uiPortrait", typeof(NotificationPanel)),
		O("Windows/PurchaseWindow", typeof(PurchaseWindowController)),
		O("Windows/WindowVKBanner", typeof(VKBannerWindowController)),
		Market(O("Windows/Market/WindowMarket", typeof(MarketController), typeof(WindowAnimationFade), typeof(UIPanel))),
		// The bank turns on its layout for the screen.
		O("Windows/WindowBank/WindowBank", typeof(WindowBankController), typeof(WindowAnimationFade), typeof(UIPanel))
			.Child("uiLandscape", typeof(WindowBankUi)).Child("uiPortrait", typeof(WindowBankUi)).Off("uiLandscape").Off("uiPortrait"),
		O("Windows/WindowBank/WindowBankItem", typeof(BankItemController)),
		// The event's content: a copy of the level row prefab (itemPrototype) per level of the event's zone, and of the drop
		// prefab (icon and count) per boost of its reward, as the reward window lists them too.
		O("Windows/WindowIntegration", typeof(WindowIntegrationController), typeof(WindowAnimationFade), typeof(UIPanel))
			.Child("_content/_infoPanel", typeof(WindowIntegrationInfoPanel)).Ref("_content/itemPrototype", "Windows/WindowIntegrationLevel")
			.Ref("_content/_integrationDropPrefab", "Windows/WindowIntegrationDrop"),
		O("Windows/WindowIntegrationLevel", typeof(IntegrationLevelController)),
		O("Windows/WindowIntegrationDrop").Child("icon", typeof(UISprite)).Child("count", typeof(UILabel)),
		O("Windows/WindowIntegrationReward", typeof(IntegrationRewardController), typeof(WindowAnimationFade), typeof(UIPanel))
			.Ref("_boostPrefab", "Windows/WindowIntegrationDrop"),
		O("Windows/WindowTest", typeof(PromoWindowController)),
		// The debug HUD's widgets (HUDNode.widgetPrefab).
		O("HUD/ConsoleWidget", typeof(ConsoleWidget)),
		O("HUD/LevelUpWidget", typeof(LevelUpWidget)),
		O("HUD/LevelDownWidget", typeof(LevelDownWidget)),
		O("HUD/OpenLevelWidget", typeof(OpenLevelWidget)),
		O("HUD/LevelWinWidget", typeof(LevelWinWidget)),
		O("HUD/LevelFailWidget", typeof(LevelFailWidget)),
		O("HUD/TransformGemsWidget", typeof(TransformGemsWidget)),
		O("HUD/MemoryWidget", typeof(MemoryWidget)),
		O("HUD/ScreenInfoWidget", typeof(ScreenInfoWidget)),
		O("HUD/RemoteWidget", typeof(RemoteWidget)),
	};
}

using Garmerel.Native.Crossplatform;
using UnityEngine;

namespace Game.Tests;

public class BootTests : BootTest
{
	[Fact]
	public void BootSyncsCreatesTheUserAndPlayLeadsToTheMapOfZoneOne()
	{
		UseServer(true);
		BootToStart();
		Assert.NotNull(server.GetUser("local", SharedPrefs.UniqueId));
		// The game keeps its sign-in in PlayerPrefs (the user file is written once a level is done).
		Assert.Equal("local_0", SettingsManager.GetSettingValue(SettingsManager.SETTINGS.synchronizedAccount));

		// A new player's first Play opens level 1 (SceneManager.ShowMap); this one has won it, as LevelScene records a win.
		UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 1200);
		Click(Find("StartPanel", "playBtn"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MapScene" && UnityEngine.Object.FindObjectsOfType<Pillow>().Length > 0, 20), "no map");
		Assert.Equal(1, MapScene.currentZoneID);
		int[] shown = UnityEngine.Object.FindObjectsOfType<Pillow>().Select(p => p.level.id).OrderBy(i => i).ToArray();
		Assert.Equal(ZoneLibrary.instance.GetItem(1).levels.OrderBy(i => i), shown);
	}

	[Fact]
	public void WithoutTheServerTheBootTakesTheOfflinePathAndReachesTheStartSceneOnTheLastSyncsLibrary()
	{
		UseServer(true);
		BootToStart();
		LevelLibrary synced = LevelLibrary.instance;
		UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 1200);
		UserData.instance.Save();
		UseServer(false);
		BootToStart();
		Assert.Contains(log, l => l.StartsWith("Main: sync failed, offline"));
		Assert.NotNull(UserData.instance.levelStatistics.GetStatistics(1));   // the player's data kept on the device
		// The library kept on the device from the first boot was loaded again.
		Assert.NotSame(synced, LevelLibrary.instance);
		Assert.NotNull(LevelLibrary.instance.GetItem(1));
	}
}

/*
 * Drives the game's requests against a test server through ServerTest's Sync and Send helpers,
 * then reads the result back from the server, the device files and UserData. A first sync
 * registers the device and fetches the library its reply names. Progress sent from one device is
 * read back after NewDevice gives a second data path. A life given to a friend shows in their
 * gifts, and a server that cannot be reached makes Sync return false.
 */
using Garmerel.Native.Crossplatform;
using Newtonsoft.Json.Linq;
using TALTETRA;
using UnityEngine;

namespace Game.Tests;

public class GameServerTests : ServerTest
{
	[Fact]
	public void FirstSyncRegistersANewUserWithIdDeviceIdAndLibrary()
	{
		Assert.True(Sync("local", "0"));

		Assert.False(string.IsNullOrEmpty(SharedPrefs.UniqueId));
		Assert.Equal(SharedPrefs.UniqueId, File.ReadAllText(Path.Combine(dataPath, "Garmerel", "FairyTale_100.id")));
		JObject stored = server.GetUser("local", SharedPrefs.UniqueId);
		Assert.Equal((string)stored["Uid"], UserData.instance.uid);
		// The library URL comes from game.php's reply; only its path is compared with the paths
		// the server received.
		string libUrl = (string)JObject.Parse(server.ReceivedRequests.First(r => r.Path == "/game.php").Reply)["response"]["data"]["try_lib_url"];
		Assert.Contains(server.ReceivedRequests, r => r.Path == new Uri(libUrl).AbsolutePath);
		Assert.Equal("1", SettingsManager.GetSettingValue(SettingsManager.SETTINGS.libraryVersion));
	}

	[Fact]
	public void ProgressSyncedAfterAWinComesBackOnAnotherDevice()
	{
		Assert.True(Sync("vk", "1001"));
		// As LevelScene does on a win: the result, then a sync without reply.
		UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 1200);
		Send(callback => RequestSync.Default("vk", "1001", callback, true));

		NewDevice(Path.Combine(dataPath, "second"));
		Assert.True(Sync("vk", "1001"));
		CompletedLevelStatisticsStruct best = UserData.instance.levelStatistics.GetStatistics(1);
		Assert.Equal(1200, best.bestScore);
		// 1200 points on level 1 come back as two stars, and completing level 1 moves the current
		// level to 2.
		Assert.Equal(2, best.bestStarCount);
		Assert.Equal(2, UserData.instance.levelStatistics.currentLevel);
	}

	[Fact]
	public void LifeGivenToAFriendIsListedInTheirGifts()
	{
		Assert.True(Sync("vk", "1002"));
		Assert.True(Sync("vk", "1001"));
		Send(callback => RequestVirality.GiveLife("1002", callback));

		Assert.True(Sync("vk", "1002"));
		// Assert.Single demands exactly one gift in the reply's data, and it must come from user
		// 1001.
		JToken gift = Assert.Single(Send(RequestVirality.Get)["data"]);
		Assert.Equal("1001", (string)gift["from_user"]["platform_id"]);
		// The gift MessageUI shows: its virality item carries a life.
		Assert.NotNull(ViralityLibrary.instance.GetItem((int)gift["virality_id"]).drops.GetLivesItem());
	}

	[Fact]
	public void ASyncWhileTheNetworkIsDownEndsAsAFailure()
	{
		Assert.True(Sync("vk", "1001"));
		// With GAME_SERVER pointed at port 9 on the loopback address, the second Sync has no
		// server to answer it.
		Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:9");   // no network
		Assert.False(Sync("vk", "1001"));
	}
}

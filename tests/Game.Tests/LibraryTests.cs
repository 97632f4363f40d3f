using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tests;

public class LibraryTests : ServerTest
{
	static readonly string LibraryFile = Path.Combine(AppContext.BaseDirectory, "Data", "library.json");

	static JObject LevelJson(int id) => (JObject)JObject.Parse(File.ReadAllText(LibraryFile))["levels"].First(l => (int)l["id"] == id);

	[Fact]
	public void ShippedLibraryServedOverHttpLoadsAndALevelOfItFillsTheField()
	{
		string md5 = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(server.LibraryPath))).ToLowerInvariant();
		bool done = false;
		LibraryManager.instance.UpdateLibrary(server.Url + "/lib/lib_1_en_" + md5 + ".json", () => done = true);
		Assert.True(Engine.RunUntil(() => done, 10));
		Assert.Equal("1", SettingsManager.GetSettingValue(SettingsManager.SETTINGS.libraryVersion));

		// Level 5: a field with a generator row and a custom fill of coloured bubbles.
		JObject json = LevelJson(5);
		// As LevelScene's Awake and Start do (the pearl generator reads LevelScene.levelData).
		var level = new LevelData();
		typeof(LevelScene).GetProperty(nameof(LevelScene.levelData)).SetValue(null, level);
		level.Load(LevelLibrary.instance.GetItem(5), new List<int>(), true);

		JArray field = JArray.Parse((string)json["field"]);
		Assert.Equal(field.Count, level.cells.list.Count(c => c.enabled));
		Assert.Equal(field.Max(c => (int)c["row"]) + 1, level.cells.rowCount);
		foreach (JToken cell in field)
		{
			CellData data = level.cells.matrix[(int)cell["row"]][(int)cell["col"]];
			Assert.True(data.enabled);
			Assert.Equal((cell["elements"] ?? new JArray()).Select(e => (int)e), data.elements.Select(e => e.id));
		}
		foreach (JToken fill in JArray.Parse((string)json["custom_fill"]))
		{
			Assert.Equal((int)fill["color"], level.cells.matrix[(int)fill["row"]][(int)fill["col"]].gem.color.id);
		}
		var colours = json["color_list"].Select(c => (int)c["id"]).ToList();
		Assert.Subset(colours.ToHashSet(), level.cells.list.Select(c => c.gem.color.id).ToHashSet());
	}

	[Fact]
	public void LibraryRulesGiveStarsNextLevelsZoneEndsAndComboSwaps()
	{
		LibraryManager.instance.Load(File.ReadAllText(LibraryFile));
		LevelLibrary levels = LevelLibrary.instance;

		// Stars: LevelUP stores gradingPoints[n - 1] as the score of an n-star win.
		LevelLibItem first = levels.GetItem(1);
		Assert.Equal(0, first.GetCompleteStarsCount(first.gradingPoints[0] - 1));
		for (int stars = 1; stars <= 3; stars++)
			Assert.Equal(stars, first.GetCompleteStarsCount(first.gradingPoints[stars - 1]));

		// Levels by type and dot id: the event level with dot 1 is not the map's first level.
		Assert.Same(first, levels.FindLevel(LevelLibItem.TYPE_USUAL, 1));
		Assert.Equal(101, levels.FindLevel("adv", 1).id);
		Assert.Same(levels.GetItem(2), levels.GetNextAvailableLevel(first));
		Assert.Null(levels.GetNextAvailableLevel(levels.GetItem(24)));

		// The zone's last map level; the next one opens the next zone (NextZoneButtonController, MapUI).
		LevelLibItem lastOfZone1 = ZoneLibrary.instance.FindMaxLevelOfZone(1);
		Assert.Equal(5, lastOfZone1.id);
		Assert.Equal(2, levels.GetNextAvailableLevel(lastOfZone1).globalMapID);
		Assert.Null(ZoneLibrary.instance.FindMaxLevelOfZone(100));

		// Combo swaps as PlayPanel.TryProcessComboSwap fires them.
		GemLibrary gems = GemLibrary.instance;
		Assert.True(gems.TestItemsCanMakeComboSwap(gems.colorBombItem, gems.simpleItem));
		Assert.True(gems.TestItemsCanMakeComboSwap(gems.bubbleItem, gems.colorBombItem));
		Assert.True(gems.TestItemsCanMakeComboSwap(gems.lineItem, gems.bombItem));
		Assert.True(gems.TestItemsCanMakeComboSwap(gems.simpleItem, gems.coinItem));
		Assert.False(gems.TestItemsCanMakeComboSwap(gems.simpleItem, gems.simpleItem));
		Assert.False(gems.TestItemsCanMakeComboSwap(gems.lineItem, gems.simpleItem));
		Assert.False(gems.TestItemsCanMakeComboSwap(gems.bubbleItem, gems.bombItem));
	}
}

using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tests;

/// <summary>Playing a level: swaps through the field's own input, matches, falls, specials, score, turns and goals, the end.
/// Level 9's start (library custom_fill) holds a line of three of colour 1 to make at the bottom left, a line of four in row 4.</summary>
public class LevelPlayTests : LevelTest
{
	static ColorLibItem Colour(int id) => ColorLibrary.instance.GetItem(id);
	static string Label(string path) => Find("UI Root", "portraitUI/" + path).GetComponent<UILabel>().text;

	/// <summary>A swap, then frames until the field is calm.</summary>
	static void Swap(CellData from, CellData to)
	{
		Drag(from, to);
		Assert.True(Engine.RunUntil(Calm, 10), "the field did not calm down");
	}

	/// <summary>A finger drags one cell's gem onto its neighbour, and a swap starts.</summary>
	static void Drag(CellData from, CellData to)
	{
		Touch(from, to);
		Assert.False(PlayPanel.instance.interactionAllowed, "no swap started");
	}

	/// <summary>No effect holds the field, and every gem's view rests on its cell.</summary>
	static bool Calm() => PlayPanel.instance.interactionAllowed && Level.cells.list.All(c => c.gem == null || Shown(c));

	static bool Shown(CellData cell) => PlayPanel.instance.gemsLayer.gemViews.TryGetValue(cell.gem, out GemView view)
		&& (Vector2)view.transform.localPosition == new Vector2(cell.col * PlayPanel.CELL_WIDTH, -cell.row * PlayPanel.CELL_HEIGHT);

	[Fact]
	public void ASwapMakingALineOfThreeClearsItNewGemsFallAndScoreTurnsAndTheColourGoalMove()
	{
		PlayLevel(9);
		GemData[] line = { Cell(7, 0).gem, Cell(7, 1).gem, Cell(6, 2).gem };
		Assert.All(line, g => Assert.Same(Colour(1), g.color));
		Assert.Equal(10, Level.GetColorCountToCollect(Colour(1)));
		Assert.Equal("30", Label("RestrictionPanel/labelCount"));

		List<GemData> before = Level.gems.list.ToList();

		Swap(Cell(6, 2), Cell(7, 2));

		// The three are gone from the field and their views put away; every cell holds a gem again, its view on its cell.
		Assert.All(line, g => Assert.DoesNotContain(g, Level.gems.list));
		Assert.All(line, g => Assert.False(PlayPanel.instance.gemsLayer.gemViews.ContainsKey(g)));
		Assert.All(Level.cells.list, c => Assert.True(c.gem != null && Shown(c)));
		Assert.True(Level.gems.list.Except(before).Count() >= 3);
		Assert.Equal(29, Level.turnLeftCount);
		Assert.Equal("29", Label("RestrictionPanel/labelCount"));
		Assert.True(Level.score >= 3 * GemLibrary.instance.simpleItem.points, "score " + Level.score);
		Assert.Equal(Level.score.ToString(), Label("ProgressPanel/scoreTextField"));
		int left = Level.GetColorCountToCollect(Colour(1));
		Assert.True(left <= 7, "colour 1 left " + left);
		Assert.Equal((10 - left).ToString(), Label("portraitConditionPanel/conditionsGrid/ico_condition_16/ItemsCount"));
	}

	[Fact]
	public void ASwapThatMakesNoLineIsSwappedBackAndSpendsNoTurn()
	{
		PlayLevel(9);
		GemData left = Cell(7, 2).gem, right = Cell(7, 3).gem;

		Swap(Cell(7, 2), Cell(7, 3));

		Assert.Same(left, Cell(7, 2).gem);
		Assert.Same(right, Cell(7, 3).gem);
		Assert.Equal(30, Level.turnLeftCount);
		Assert.Equal(0, Level.score);
	}

	[Fact]
	public void ALineOfFourLeavesALineGemWhereTheSwappedGemCameIn()
	{
		PlayLevel(9);
		GemData moved = Cell(3, 2).gem;
		GemData[] others = { Cell(4, 0).gem, Cell(4, 1).gem, Cell(4, 3).gem };

		Swap(Cell(3, 2), Cell(4, 2));

		Assert.Same(moved, Cell(4, 2).gem);
		Assert.Same(GemLibrary.instance.lineItem, moved.libItem);
		Assert.IsType<LineGemViewState>(PlayPanel.instance.gemsLayer.gemViews[moved].State);
		Assert.All(others, g => Assert.DoesNotContain(g, Level.gems.list));
	}

	[Fact]
	public void TheLevelIsWonWhenItsGoalsAreMet()
	{
		PlayLevel(9);
		for (int i = 0; i < 7; i++)
			Level.IncrementColorCollection(Colour(1));   // seven of colour 1 collected before: three to go

		Drag(Cell(6, 2), Cell(7, 2));

		Assert.True(Engine.RunUntil(() => LevelScene.playDone, 10), "the level did not end");
		// The moves left became line gems that went off (the winning bonus): the score passed the first star.
		Assert.Equal(0, Level.GetColorCountToCollect(Colour(1)));
		Assert.Equal(0, Level.turnLeftCount);
		Assert.True(Level.score >= LevelScene.levelLib.gradingPoints[0], "score " + Level.score);
		Assert.Equal(Level.score, UserData.instance.levelStatistics.GetStatistics(LevelScene.levelLib.id).bestScore);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<LevelWinWindowController>());
	}

	[Fact]
	public void TheLevelIsLostWhenItsTurnsRunOutWithTheGoalsNotMet()
	{
		PlayLevel(9);
		Level.DecrementTurnCount(29);   // one turn left

		Drag(Cell(6, 2), Cell(7, 2));

		Assert.True(Engine.RunUntil(() => LevelScene.playDone, 10), "the level did not end");
		Assert.Equal(0, Level.turnLeftCount);
		Assert.Null(UserData.instance.levelStatistics.GetStatistics(LevelScene.levelLib.id));
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<AdditionalMovesWindowController>());
	}

	[Fact]
	public void ATimeLevelRunsOnItsSecondsAndEndsWhenTheyAreGone()
	{
		PlayLevel(8);
		Assert.Equal("90", Label("RestrictionPanel/labelCount"));
		Engine.RunFor(2);
		Assert.False(LevelScene.playDone);

		Level.SetCounterToZero();   // the clock has run down
		Drag(Cell(6, 0), Cell(6, 1));

		Assert.True(Engine.RunUntil(() => LevelScene.playDone, 10), "the level did not end");
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<AdditionalMovesWindowController>());
	}

	[Fact]
	public void ATapClosesALevelsHintThatIsNotImportantAndPlayGoesOn()
	{
		PlayLevel(2);
		Engine.RunFor(1);   // the level's one hint is up: no swap is taken while it stays
		LeaveOneLineAtTheBottomLeft();

		Input.ReleaseMouseButton(0);
		Assert.True(Engine.RunUntil(() => TutorialLevel.instance.tutorialComplete, 5), "the hint stayed");
		Swap(Cell(5, 2), Cell(6, 2));
		Assert.Equal(24, Level.turnLeftCount);
	}

	/// <summary>Level 9 with one goal of this type and the piece it counts beside the line of three at the bottom left (a gem,
	/// or cell elements): the prestart window shows the goal, the line made there meets it and its counter shows it.</summary>
	[Theory]
	[InlineData("{\"type\":6,\"value\":1}", "ico_condition_02", "{\"row\":7,\"col\":0,\"gem\":5,\"color\":1}", 7)]   // a bird flies off
	[InlineData("{\"type\":15,\"value\":1}", "ico_condition_pearl", null, 7, 9, 15)]   // a pearl's shell breaks
	[InlineData("{\"type\":14,\"value\":1}", "ico_conditions_ravel_60x60", null, 6, 28)]   // a ravel beside the line
	[InlineData("{\"type\":8,\"value\":1}", "ico_condition_49", null, 7, 26)]   // a sphere goes to its pet
	public void AGoalsPieceOnTheFieldIsCountedWhenTheLineBesideItGoesOff(string goal, string icon, string fill, int row, params int[] elements)
	{
		UseServer(true);
		BootToStart();
		LevelLibItem level = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, 9);
		level.conditions = new LevelConditions(JObject.Parse("{\"conditions\":[" + goal + "]}"));
		if (fill != null)
		{
			level.customFillColors.RemoveAll(c => c.row == 7 && c.col == 0);
			level.customFillColors.Add(new CustomFillColorStruct(JToken.Parse(fill)));
		}
		level.cells.Single(c => c.row == row && c.col == 0).elements.AddRange(elements);
		if (elements.Contains(26))
			level.cells.Single(c => c.row == 5 && c.col == 5).elements.Add(24);   // the sphere's pet
		WinTheLevelsBefore(9);
		SceneManager.instance.ShowLevel(level, null);
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<PrestartLevelWindowController>()?.IsOpened() == true, 20), "no prestart window");
		Assert.Contains(UnityEngine.Object.FindObjectOfType<PrestartLevelWindowController>().GetComponentsInChildren<UISprite>(), s => s.spriteName == icon);
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<PrestartLevelWindowController>() == null && PlayPanel.instance.interactionAllowed, 10), "the level did not start");
		Assert.False(Level.CheckAllCondition());
		Drag(Cell(6, 2), Cell(7, 2));
		Assert.True(Engine.RunUntil(() => PlayPanel.instance.interactionAllowed, 10), "the field did not calm down");
		Assert.True(Level.CheckAllCondition());
		Assert.Equal("1", Label("portraitConditionPanel/conditionsGrid/" + icon + "/ItemsCount"));
	}

	/// <summary>Level 9 with a tornado in its bottom right corner, every cell around it chained (cell elements 12 and 5), that
	/// acts after the first turn: with nothing around it to turn, the turn still ends and play goes on.</summary>
	[Fact]
	public void ATornadoWithNothingAroundItToTurnLetsPlayGoOn()
	{
		UseServer(true);
		BootToStart();
		LevelLibItem level = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, 9);
		level.tornadoDelay = 1;
		foreach (var (r, c, element) in new[] { (7, 7, 12), (6, 6, 5), (6, 7, 5), (7, 6, 5) })
			level.cells.Single(cell => cell.row == r && cell.col == c).elements.Add(element);
		WinTheLevelsBefore(9);
		SceneManager.instance.ShowLevel(level, null);
		WaitForPlay(level);
		Assert.True(Level.cells.tornadoModeLevel);
		Drag(Cell(6, 2), Cell(7, 2));
		Assert.True(Engine.RunUntil(() => PlayPanel.instance.interactionAllowed, 10), "play froze");
		Assert.Equal(29, Level.turnLeftCount);
	}

	/// <summary>Level 9 cut down to two cells of its one colour: no move, and no shuffle can make one, so the level ends.</summary>
	[Fact]
	public void AFieldNoShuffleCanGiveAMoveEndsTheLevel()
	{
		UseServer(true);
		BootToStart();
		LevelLibItem level = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, 9);
		level.cells.RemoveAll(c => c.row != 7 || c.col > 1);
		level.customFillColors.Clear();
		level.colors.RemoveAll(c => c != 1);
		WinTheLevelsBefore(9);
		SceneManager.instance.ShowLevel(level, null);
		Assert.True(Engine.RunUntil(() => LevelScene.playDone, 20), "the level did not end");
	}

	/// <summary>Level 9 with a hole under (3,0) that a portal bridges to (5,0), whose exit recolours (cell element 21): the gem
	/// above the hole, of a colour the level does not deal, falls through when the line below goes off and comes out recoloured.</summary>
	[Fact]
	public void AGemThroughAColourConverterPortalComesOutInAnotherColour()
	{
		UseServer(true);
		BootToStart();
		LevelLibItem level = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, 9);
		int At(int row) => level.cells.FindIndex(c => c.row == row && c.col == 0);
		level.cells[At(3)] = new FieldCellStruct(JToken.Parse("{\"row\":3,\"col\":0,\"portal\":{\"id\":1,\"input\":true}}"));
		level.cells[At(5)] = new FieldCellStruct(JToken.Parse("{\"row\":5,\"col\":0,\"elements\":[21],\"portal\":{\"id\":1,\"input\":false}}"));
		level.cells.RemoveAt(At(4));
		level.customFillColors.RemoveAll(c => c.row == 4 && c.col == 0);
		level.customFillColors.Add(new CustomFillColorStruct(JToken.Parse("{\"row\":3,\"col\":0,\"color\":6}")));
		level.colors.Remove(6);
		WinTheLevelsBefore(9);
		SceneManager.instance.ShowLevel(level, null);
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<PrestartLevelWindowController>() == null && PlayPanel.IsAvailable() && PlayPanel.instance.interactionAllowed, 20), "the level did not start");
		GemData gem = Cell(3, 0).gem;
		Assert.Equal(6, gem.color.id);
		Swap(Cell(6, 2), Cell(7, 2));
		// Recoloured, it may have gone off in a line where it landed (a gone gem has no colour).
		Assert.NotEqual(6, gem.color?.id);
	}
}

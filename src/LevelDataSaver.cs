/*
 * Holds a level's saved state as plain fields: scores, time and turns left, bird, rune and timer
 * bomb scheduling counters, tool counts, collection targets, and snapshots of gems and cells. The
 * Save methods wrap the given gem or cell lists in new saver objects. The count dictionaries are
 * stored by reference, so later changes to a passed dictionary show up in the saved state.
 */
using System.Collections;
using System.Collections.Generic;

public class LevelDataSaver
{
	public int score;
	public int timeLeft;
	public int currentScore;
	public int turnLeftCount;
	/// <summary>
	/// The board's gems; the ...ToGenerate savers below hold gems queued for generation, each
	/// filled by its own save method.
	/// </summary>
	public GemListDataSaver gems;

	//bird manager
	public int birdCountToCollect;
	public int nextBirdTurnsCount;
	public int nextRuneTurnsCount;

	public int ravelCount;

	public CellListDataSaver cells;

	public int birdAppearTurnsInterval;
	public int runeAppearTurnsInterval;

	//tools
	public int burstBubbleCount;
	public int colorBombsCount;
	public int hPolosatCount;
	public int vPolosatCount;
	public int bombCount;
	public int pearlCount;
	public int nutCount;

	public bool restrictionIsBoosted;

	public Dictionary <int, int> runeCountsToCollect;
	public GemListDataSaver birdToGenerate;

	public Dictionary<int, int> colorCountsToCollect;
	public GemListDataSaver runeToGenerate;
	public GemListDataSaver clewsToGenerate;
	public GemListDataSaver coinsToGenerate;

	public Dictionary <int, int> colorBirdCountToCollect;
	public int timerBombDestroed;
	public int timerBombAppearTurnsInterval;
	public int nextTimerBombTurnsCount;
	public GemListDataSaver timerBombToGenerate;

	public List<int[]> tornadoCounters;

	public Stack<int> ravelCountStack;


	public LevelDataSaver ()
	{
	}

	public void SaveCells (List<CellData> list)
	{
		cells = new CellListDataSaver (list);
	}

	/// <summary>
	/// Each gem save method replaces its previous snapshot rather than adding to it.
	/// </summary>
	public void SaveGems (List<GemData> list)
	{
		gems = new GemListDataSaver (list);
	}

	public void SaveCoins (List<GemData> list)
	{
		coinsToGenerate = new GemListDataSaver (list);
	}

	public void SaveRunes (List<GemData> list)
	{
		runeToGenerate = new GemListDataSaver (list);
	}

	public void SaveClews (List<GemData> list)
	{
		clewsToGenerate = new GemListDataSaver (list);
	}

	public void saveBirds (List<GemData> list)
	{
		birdToGenerate = new GemListDataSaver (list);
	}

	public void saveBomb (List<GemData> list)
	{
		timerBombToGenerate = new GemListDataSaver (list);
	}

	public void saveColorCounts (Dictionary<int, int> targetDict)
	{
		colorCountsToCollect = targetDict;
	}

	public void saveRuneCounts (Dictionary<int, int> targetDict)
	{
		runeCountsToCollect = targetDict;
	}

	public void saveColorBirdCounts (Dictionary<int, int> targetDict)
	{
		colorBirdCountToCollect = targetDict;
	}
}

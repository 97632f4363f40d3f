/*
 * Serializable data describing a tutorial: an ordered array of steps, each with bubble text and
 * placement, cells to highlight or leave active, an optional GUI name, an optional arrow and
 * several wait flags.
 */
using System;
using UnityEngine;

[Serializable]
public class ArrowData
{
	/// <summary>
	/// Stored as a string and parsed on every read; a value that is not a TutorialArrowDirection
	/// member makes Enum.Parse throw.
	/// </summary>
	[SerializeField]
	private string direction = "unknown";

	public TutorialArrowDirection Direction
	{
		get
		{
			var result = (TutorialArrowDirection)Enum.Parse(typeof(TutorialArrowDirection), direction);
			return result;
		}
	}

	public Vector2 originCell;
	public bool stationary;
}

[Serializable]
public class TutorialBubbleData
{
	public string textKey;
	public float portraitScale = 1.0f;
	public float landscapeScale = 1.0f;
	public string screenSide = "lower_left";


	/// <summary>
	/// The side properties compare exact strings; a value matching none of them, such as
	/// "upper_right", leaves all three false.
	/// </summary>
	public bool LowerLeftSided
	{ get { return screenSide == "lower_left"; } }


	public bool LowerRightSided
	{ get { return screenSide == "lower_right"; } }


	public bool UpperLeftSided
	{ get { return screenSide == "upper_left"; } }


	public bool LeftSided
	{ get { return LowerLeftSided || UpperLeftSided; } }
}

[Serializable]
public class TutorialData
{
	public bool gotoMapOnVictory;
	public TutorialStep[] steps;
}

[Serializable]
public class TutorialStep
{
	/// <summary>
	/// Excluded from serialization, so completion exists only as runtime state.
	/// </summary>
	[NonSerialized]
	public bool isCompleted = false;

	public bool important = true;
	public TutorialBubbleData bubbleData;
	public Vector2[] highlightCells;
	public Vector2[] activeCells;
	public string highlightGui;
	public ArrowData arrow;
	public bool waitUntilCellHit;
	public bool waitUntilPlayProcessesDone;
	public bool isNgui;

	/// <summary>
	/// Builds a step in code with a fresh bubble holding only the text key; the other fields keep
	/// their initializers.
	/// </summary>
	public TutorialStep(Vector2[] cells, string key, ArrowData arrow = null)
	{
		highlightCells = cells;
		bubbleData = new TutorialBubbleData();
		bubbleData.textKey = key;
		this.arrow = arrow;
	}


	public TutorialStep()
	{
	}
}

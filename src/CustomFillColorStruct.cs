using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A gem a level places at its start: {"row": 1, "col": 2, "gem": 2, "color": 3, "vertical":
/// true}. gem is a gem id (0 or absent: a simple gem), color a colour id, vertical for a line gem.
/// Birds, runes and timer bombs are told by their gem id.
/// </summary>
[Serializable]
public class CustomFillColorStruct
{
	public int row;
	public int col;
	public int gem;
	public int color;
	public bool isVerticalLine;
	public bool isBird;
	public bool isRune;
	public bool isTimerBomb;

	public CustomFillColorStruct(JToken source)
	{
		row = (int)source["row"];
		col = (int)source["col"];
		gem = source.Value<int>("gem");
		color = source.Value<int>("color");
		isVerticalLine = source.Value<bool>("vertical");

		GemLibItem gemItem = GemLibrary.instance.GetItem(gem);
		isBird = GemLibrary.instance.IsBirdItem(gemItem);
		isRune = GemLibrary.instance.guidableGemList.Contains(gem);
		isTimerBomb = GemLibrary.instance.IsTimerBombItem(gemItem);
	}

	public void TranslatePos(int rowOffset, int colOffset)
	{
		row -= rowOffset;
		col -= colOffset;
	}
}

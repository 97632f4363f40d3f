using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// One cell of a level's field: {"row": 0, "col": 2, "elements": [6], "portal": {"id": 1,
/// "input": true}, "color_shell": {"color": 3}}. elements are cell element ids; portal and
/// color_shell are optional.
/// </summary>
[Serializable]
public class FieldCellStruct
{
	[Serializable]
	public class Portal
	{
		public int id;
		/// <summary>
		/// Gems fall into an input portal and come out of the output portal with the same id.
		/// </summary>
		public bool isInput;
	}

	[Serializable]
	public class ColorShell
	{
		public int color;
	}

	public int row;
	public int col;
	public List<int> elements = new List<int>();
	public Portal portal;
	public ColorShell colorShell;

	public FieldCellStruct(JToken source)
	{
		row = (int)source["row"];
		col = (int)source["col"];

		if (source["elements"] != null)
		{
			foreach (JToken element in source["elements"])
				elements.Add((int)element);
		}
		if (source["portal"] != null)
			portal = new Portal { id = (int)source["portal"]["id"], isInput = (bool)source["portal"]["input"] };
		if (source["color_shell"] != null)
			colorShell = new ColorShell { color = (int)source["color_shell"]["color"] };
	}

	/// <summary>
	/// Moves the cell by the field's first row and column, so the field starts at 0, 0.
	/// </summary>
	public void TranslatePos(int rowOffset, int colOffset)
	{
		row -= rowOffset;
		col -= colOffset;
	}
}

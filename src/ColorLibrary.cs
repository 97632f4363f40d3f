using System;
using Newtonsoft.Json.Linq;

[Serializable]
public class ColorLibItem : LibItem
{
	public ColorLibItem()
	{
	}

	public ColorLibItem(JToken source) : base(source)
	{
	}
}

/// <summary>
/// The gem colours, from the library's "colors" section.
/// </summary>
public class ColorLibrary : LibraryBase<ColorLibItem>
{
	public static ColorLibrary instance;

	public ColorLibrary(JToken source) : base(source, i => new ColorLibItem(i))
	{
	}

	/// <summary>
	/// Same colour: the same id, or both without a colour.
	/// </summary>
	public bool Compare(ColorLibItem color1, ColorLibItem color2)
	{
		if (color1 == null || color2 == null)
			return color1 == color2;

		return color1.id == color2.id;
	}
}

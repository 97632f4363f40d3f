using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// One entry of a library section; every entry has a numeric id.
/// </summary>
[Serializable]
public class LibItem
{
	public int id;

	public LibItem()
	{
	}

	public LibItem(JToken source)
	{
		id = (int)source["id"];
	}
}

/// <summary>
/// A section of the game library: its items, each built from one JSON entry. A missing section
/// gives an empty library.
/// </summary>
public class LibraryBase<T> where T : LibItem
{
	public List<T> items = new List<T>();

	public LibraryBase(JToken source, Func<JToken, T> create)
	{
		if (source == null) return;

		foreach (JToken item in source)
		{
			items.Add(create(item));
		}
	}

	/// <summary>
	/// Null when no item has this id.
	/// </summary>
	public T GetItem(int id)
	{
		return items.Find(i => i.id == id);
	}
}

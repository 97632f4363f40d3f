using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map characters: a character placed on a zone's map, shown or hidden by level triggers.
/// </summary>
public static class Character
{
	/// <summary>
	/// From level id on, eventCharacter turns each named character on (true) or off (false).
	/// </summary>
	public class Trigger
	{
		public int id;
		public Dictionary<string, bool> eventCharacter = new Dictionary<string, bool>();
	}

	/// <summary>
	/// A new copy of the character's prefab from the zone's map folder, or null when the zone has
	/// none, so the caller loads it from the zone's swf.
	/// </summary>
	public static Transform GetPrefab(int order, string name)
	{
		GameObject prefab = Resources.Load<GameObject>("Maps/map_" + order + "/" + name);
		if (prefab == null) {
			return null;
		}
		return ((GameObject)Object.Instantiate(prefab)).transform;
	}
}

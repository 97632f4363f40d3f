using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A level's limit, from "restriction_turns": {"type": "turns", "count": 20} gives 20 moves,
/// {"type": "time", "count": 90} gives 90 seconds.
/// </summary>
[Serializable]
public class LevelRestriction
{
	public bool isTurnType;
	public int count;

	public LevelRestriction(JToken source)
	{
		isTurnType = (string)source["type"] != "time";
		count = (int)source["count"];
	}
}

public enum RestrictionsType
{
}

using System;

/// <summary>
/// Stars needed in one zone: star_zone [{id, count}] of a chest's needs.
/// </summary>
[Serializable]
public struct StarZone
{
	public int id;
	public int count;
}

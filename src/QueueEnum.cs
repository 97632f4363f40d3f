/// <summary>
/// One PlayPanel queue per value. AllQueue casts 0..n-1 to this enum, so the values run from 0
/// without gaps; the queues are checked in this order each fixed step.
/// </summary>
public enum QueueEnum
{
	Boost,
	ColorBombBlast,
	Nuts,
	ProcessAction,
	GemHitOnWin,
	NextHit,
	Other,
	Fall,
	SimpleCross,
	WideCross,
	CellWallHit,
	LineHit,
	BombHit,
	Clew,
	SimpleHit
}

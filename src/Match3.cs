/// <summary>
/// Match counts of one level play by kind: plain lines of three, line gems, bombs and colour
/// bombs made. LogTable sends them with the level's transaction.
/// </summary>
public class Match3
{
	public int match3;
	public int matchLine;
	public int matchBomb;
	public int matchColor;
}

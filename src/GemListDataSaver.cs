/*
 * Snapshots a list of gems by wrapping each in a GemDataSaver, in list order; the count fields are
 * left at zero here.
 */
using System.Collections.Generic;

public class GemListDataSaver
{

	public List<GemDataSaver> saveList {
		get;
		private set;
	}

	public int runeCount;
	public int coinCount;
	public int clewCount;
	public int birdCount;
	public int timerBombCount;

	public GemListDataSaver (List<GemData> list)
	{
		saveList = new List<GemDataSaver> ();
		foreach (GemData gem in list) {
			
			GemDataSaver gemSaver = new GemDataSaver (gem);		
			saveList.Add (gemSaver);
			
		}
	}
}

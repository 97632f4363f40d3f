using UnityEngine;

/// <summary>
/// Bubbles on the board of the current PlayPanel: puts bubbles on their start cells, lets the
/// bubble generator wrap new gems, and once the board is calm after a move or a burst tests the
/// board for lines that freed gems make.
/// </summary>
public class BubblesManager
{
	public static GameObject BubblePrefab;

	/// <summary>
	/// A level plays with bubbles when it has a bubble goal or bubbles placed at the start.
	/// </summary>
	public static bool BubblesLevelMode {
		get {
			LevelData level = PlayPanel.instance.level;
			return level.GetBurstBubbleTotalCount() > 0 || level.cells.list.Exists(c => c.hasBubbleStartPosition);
		}
	}

	public bool isMatchCheckNeeded;

	public BubblesManager()
	{
		if (BubblePrefab == null) {
			BubblePrefab = Resources.Load<GameObject>("Gems/Bubble");
		}
		foreach (CellData cell in PlayPanel.instance.level.cells.list) {
			if (cell.hasBubbleStartPosition) {
				cell.hasBubbleStartPosition = false;
				PlayPanel.instance.TransformGemToBubble(cell.gem);
			}
		}
	}

	/// <summary>
	/// Wraps the gem a generator cell has just let in, while the bubbles on the board and those
	/// burst are fewer than the bubble goal asks for.
	/// </summary>
	public void GenerateBubble(CellData cell)
	{
		LevelData level = PlayPanel.instance.level;
		if (cell.gem == null || !GemLibrary.instance.IsSimpleItem(cell.gem.libItem)) {
			return;
		}
		int bubbles = level.cells.list.FindAll(c => c.hasBubble).Count;
		if (bubbles + level.currentBurstBubbleCount < level.GetBurstBubbleTotalCount()) {
			PlayPanel.instance.TransformGemToBubble(cell.gem);
		}
	}

	/// <summary>
	/// Returns true when lines were found: their tests are queued and run when the short
	/// interaction lock taken here is released.
	/// </summary>
	public bool CheckBubbleMatches()
	{
		if (!isMatchCheckNeeded) {
			return false;
		}
		isMatchCheckNeeded = false;
		PlayPanel playPanel = PlayPanel.instance;
		if (!playPanel.CheckMatches()) {
			return false;
		}
		playPanel.AddInteractionLock("CheckBubbleMatches");
		playPanel.Invoke(0f, () => playPanel.RemoveInteractionLock("CheckBubbleMatches"));
		return true;
	}
}

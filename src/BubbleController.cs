using UnityEngine;

/// <summary>
/// The bubble around a gem (on the bubble prefab). Any hit, by a match or an effect, bursts it:
/// the burst counts for the bubble goal and the gem inside stays as a plain gem of its colour.
/// </summary>
public class BubbleController : MonoBehaviour
{
	private GemView view;

	public void Init(GemView view, BubbleSaveData saveData)
	{
		this.view = view;
	}

	public void Hit(bool isMatchHit)
	{
		PlayPanel playPanel = PlayPanel.instance;
		GemData gem = view.gem;
		gem.bubbleController = null;
		playPanel.level.IncreaseCurrentBurstBubbleCount(1);
		playPanel.TransformGem(gem, GemLibrary.instance.simpleItem);
		// The freed gem is not tested for a line by the hit; the manager tests once the board is calm.
		if (playPanel.bubblesManager != null) {
			playPanel.bubblesManager.isMatchCheckNeeded = true;
		}
	}

	public BubbleSaveData GetSaveData()
	{
		return new BubbleSaveData();
	}
}

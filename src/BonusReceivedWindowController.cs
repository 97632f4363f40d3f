/*
 * Shows what a bonus granted and runs an optional callback when the player confirms. Load only
 * stores the drops and the callback. The rows are built in OnOpened, so Load has to be called
 * before the window opens. Each kind of drop gets its own DailyBonusDropItem instance under the
 * grid.
 */
using UnityEngine;

public class BonusReceivedWindowController : WindowController
{

	[SerializeField]
	GameObject confirmButton;

	[SerializeField]
	UIGrid items;

	Drops drops;
	System.Action confirmCallback;
	BaseFriendData friend;

	protected override void Start()
	{
		base.Start();

		UIEventListener.Get(confirmButton).onClick += OnConfirmButtonClick;
	}

	public void Load(Drops drops, System.Action confirmCallback)
	{
		this.drops = drops;
		this.confirmCallback = confirmCallback;
	}

	/// <summary>
	/// A null callback is skipped, and the window closes with Close(false) either way.
	/// </summary>
	public void OnConfirmButtonClick(GameObject btn)
	{
		if (confirmCallback != null)
		{
			confirmCallback();
		}

		Close(false);
	}

	protected override void OnOpened()
	{
		base.OnOpened();

		LoadItems(drops);
	}

	/// <summary>
	/// Adds one currency row when its count is above zero, one lives row when a lives item exists,
	/// then one row per boost, in that order. An empty drop set leaves the grid empty.
	/// </summary>
	private void LoadItems (Drops drops)
	{
		if (drops.GetCurrency2Count() > 0) {
			var dailyFriendSliderObj = PrefabHelper.InstantiatePrefab ("Panels/DailyBonusDropItem", items.gameObject);
			DailyBonusDropItem dailyFriendSlider = dailyFriendSliderObj.GetComponent<DailyBonusDropItem> ();
			dailyFriendSlider.LoadMoney(drops.GetCurrency2Count());
		}

		if (drops.GetLivesItem () != null) {
			var dailyFriendSliderObj = PrefabHelper.InstantiatePrefab ("Panels/DailyBonusDropItem", items.gameObject);
			DailyBonusDropItem dailyFriendSlider = dailyFriendSliderObj.GetComponent<DailyBonusDropItem> ();
			dailyFriendSlider.Load (drops.GetLivesItem ());
		}

		foreach (BoostDropItem boostItem in drops.GetBoostItems()) {
			var dailyFriendSliderObj = PrefabHelper.InstantiatePrefab ("Panels/DailyBonusDropItem", items.gameObject);
			DailyBonusDropItem dailyFriendSlider = dailyFriendSliderObj.GetComponent<DailyBonusDropItem> ();
			dailyFriendSlider.Load (boostItem);
		}

		// Lays out all the rows just added as children of the grid.
		items.Reposition ();
	}
}

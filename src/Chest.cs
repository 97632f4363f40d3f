using UnityEngine;

/// <summary>
/// A star chest on the map. MapScene fills it from its ChestLibItem; when MapScene opens it
/// (isAnimCoins, timeStamp) the coins play for COINS_TIME and then the chest pays its drops once.
/// </summary>
public class Chest : MonoBehaviour
{
	private const float COINS_TIME = 1f;

	public int id;
	public int countStar;
	public int addMoney;
	public int fortuneTurn;
	public bool isAnimCoins;
	public float timeStamp;

	/// <summary>
	/// A new chest of the zone's chest type, from Resources/Maps/Chests.
	/// </summary>
	public static Transform GetPrefab(int chestType)
	{
		GameObject prefab = Resources.Load<GameObject>("Maps/Chests/chest_" + chestType);
		return ((GameObject)Instantiate(prefab)).transform;
	}

	/// <summary>
	/// items is the chest's star counter and coins (Resources/Maps/Chest) placed under it; MapScene
	/// fills and hides them itself.
	/// </summary>
	public void Init(GameObject items)
	{
	}

	private void Update()
	{
		if (!isAnimCoins || Time.time - timeStamp < COINS_TIME) {
			return;
		}
		isAnimCoins = false;
		// Paid as a chest accepted from the mail is paid (MessageController.Accept): the coins,
		// and a fixed 200 coins for a fortune turn.
		if (addMoney != 0) {
			UserData.instance.money.AddCount("currency", addMoney);
		}
		if (fortuneTurn != 0) {
			UserData.instance.money.AddCount("currency", 200);
		}
		UserData.instance.Save();
		AudioManager.instance.Play("buy");
	}
}

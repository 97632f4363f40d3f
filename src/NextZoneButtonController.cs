/*
 * Shows the next-zone button only when the current level's dot lies beyond the current zone's last
 * level, a next available level exists below the first usual level at the under-construction
 * trigger, and that level's zone is a bundle zone. A click walks the zone list forward to the next
 * common zone, then opens its tale window on a first visit or its map otherwise.
 */
using UnityEngine;

public class NextZoneButtonController : MonoBehaviour {

	[SerializeField]
	GameObject _nextZoneBtn;
	[SerializeField]
	GameObject _leftAnchorObject;
	[SerializeField]
	GameObject _mailBtn;

	void Start ()
	{
		UIEventListener.Get(_nextZoneBtn).onClick += GoToNextZone;
		CheckNeedTurnOnNextZoneBtn ();
	}

	void CheckNeedTurnOnNextZoneBtn()
	{
		LevelLibItem maxLevelOfCurrentZone = ZoneLibrary.instance.FindMaxLevelOfZone(MapScene.currentZoneID);
		LevelLibItem currentLevel = LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel);
		LevelLibItem nextAvailableLevel = LevelLibrary.instance.GetNextAvailableLevel(maxLevelOfCurrentZone);
		LevelLibItem nextUsualLevel = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, 
				Controls.instance.underConstructionTriggerLevel);

		if (nextAvailableLevel == null)
		{
			_nextZoneBtn.SetActive(false);
		}
		else if (nextAvailableLevel.id >= nextUsualLevel.id)
        {
            _nextZoneBtn.SetActive(false);
        }
		else
		{
			ZoneLibItem nextZone = ZoneLibrary.instance.GetItemByLevel(nextAvailableLevel.id);
			
			bool isNextZoneInBundle = BundleLibrary.instance.isBundleZone(nextZone.id);

			bool isNeedTurnOnNextZoneButton = currentLevel.dotID > maxLevelOfCurrentZone.dotID
						&& isNextZoneInBundle;

			_nextZoneBtn.SetActive(isNeedTurnOnNextZoneButton);
		}
	}

	/// <summary>
	/// Scans forward from the current zone for the first "common" zone other than ids 57 and 58.
	/// Reaching the end of the list falls back to the current zone's own index, and an unknown
	/// current zone gives 0.
	/// </summary>
	int GetIndexOfNextZone()
	{
		int index = 0;
		ZoneLibItem currentZone = ZoneLibrary.instance.items.Find(i => i.id == MapScene.currentZoneID);
		if(currentZone != null)
		{
			index = ZoneLibrary.instance.items.IndexOf(currentZone);
			do
			{
				if( index < ZoneLibrary.instance.items.Count - 1)
				{
					index++;
				}
				else
				{
					index = ZoneLibrary.instance.items.IndexOf(currentZone);
					break;
				}
			} while( ZoneLibrary.instance.items[index].type != "common" 
					|| ZoneLibrary.instance.items[index].id == 57
					|| ZoneLibrary.instance.items[index].id == 58);
		}
		return index;
	}

	/// <summary>
	/// An out-of-range index falls back to zone id 1.
	/// </summary>
	int GetZoneIdByIndex(int i)
	{
		int id = 1;
		if(i >= 0 && i < ZoneLibrary.instance.items.Count)
		{
			ZoneLibItem zone = ZoneLibrary.instance.items[i];
			id = zone.id;
		}
		return id;
	}

	void GoToNextZone(GameObject btn)
	{
		int nextZoneId = GetZoneIdByIndex(GetIndexOfNextZone());
        Debug.Log("nextZoneId = " + nextZoneId);
		ZoneLibItem item = ZoneLibrary.instance.GetItem(nextZoneId);
		Debug.Log("zone.levels[0]: " + item.levels[0]);
		CompletedLevelStatisticsStruct stat = UserData.instance.levelStatistics.GetStatistics(item.levels[0]);

		// The tale opens only when the zone's first level has no statistics and the zone id isn't
		// already in postIdTales.
		bool needShowTales = stat == null && !UserData.instance.postIdTales.Contains(nextZoneId);
		if (needShowTales)
			WindowsManager.instance.ShowOpenTale(nextZoneId);
		else
			SceneManager.instance.ShowMap(nextZoneId);
	}

	void ReplaceMailButtonToLeft()
	{
		_mailBtn.transform.parent = _leftAnchorObject.transform;
		Vector2 newButtonPosition = new Vector2(58f, -268f);
		_mailBtn.transform.localPosition = newButtonPosition;
	}
}

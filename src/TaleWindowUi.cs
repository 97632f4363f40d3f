/*
 * Fills one zone card in the tales list with its title, progress counts and one of three states.
 * The card is current when the zone holds the unlocked level, passed when every usual level has
 * statistics, and locked otherwise. Init returns true for the first two states, which are the
 * playable ones. Play on a zone with no passed level and no entry in postIdTales opens the
 * open-tale window; otherwise it calls the callback given to Init.
 */
using System;
using UnityEngine;
using ZalmeNex;

public class TaleWindowUi : MonoBehaviour
{
	[SerializeField] private GameObject content;
	[SerializeField] private UITexture levelBGPreview;
	[SerializeField] private UILabel title;
	
	[SerializeField] private GameObject playBtn;
	
	[SerializeField] private GameObject lockIco;
	
	[SerializeField] private UILabel levelsLabel;
	[SerializeField] private UILabel starsLabel;
	[SerializeField] private UILabel chestsLabel;

	[SerializeField] private UISprite topBackground;
	
	[SerializeField] private GameObject tick;

	private int _zoneId;
	private int _viralityZone;

	private int _levelsPassed;
	private int _starsGot;
	private bool _zonePassed;

	private Action _onPlayClickAction;
	
	private int _currentUlockedLevelId;

	public bool Init(ZoneLibItem zone, Action callback)
	{
		// Taken from the user data, then clamped below the under-construction level further down.
		_currentUlockedLevelId = UserData.instance.CurrentUnlockedLevel.id;
		_onPlayClickAction = callback;
		
		// The trigger level and the level just before it. The zone containing the trigger level is
		// treated as the first zone under construction.
		LevelLibItem underConstructionLevel = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, Controls.instance.underConstructionTriggerLevel);
		LevelLibItem prevLevel = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, Controls.instance.underConstructionTriggerLevel - 1);
		int firstZoneUnderConstruction = ZoneLibrary.instance.GetItemByLevel(underConstructionLevel.id).id;
		
		// первая неоткрытая зона и есть Облака!
		if (zone.id == firstZoneUnderConstruction)
			title.text = LocaleManager.instance.GetItem("alert_clouds_message");
		else
			title.text = LocaleManager.instance.GetItem(zone.title);
		
		// Falls back to a key built from the zone id when the lookup gives an empty value or
		// "Undefined". For example, zone 4 uses "zone_4_title".
		if (string.IsNullOrEmpty(title.text) || title.text == "Undefined")
			title.text = LocaleManager.instance.GetItem("zone_" + zone.id + "_title");
		
		_zoneId = zone.id;

		// Starts as passed and is cleared by any usual level without statistics. Missing and
		// non-usual levels are skipped, so a zone with no usual levels counts as passed.
		_zonePassed = true;
		foreach (int levelID in zone.levels)
		{
			LevelLibItem level = LevelLibrary.instance.GetItem(levelID);
			
			if (level == null)
				continue;
			
			if (level.type != "usual")
				continue;
			
			CompletedLevelStatisticsStruct statistics = UserData.instance.levelStatistics.GetStatistics(levelID);

			if (statistics != null)
			{
				_levelsPassed++;
				_starsGot += statistics.bestStarCount;
			}
			else
			{
				_zonePassed = false;
			}
		}
		// переносим в конструкцию
		if (zone.id == firstZoneUnderConstruction)
		{
			_zonePassed = false;
		}

		// A player at or beyond the trigger level is treated as being at the previous level. For
		// example, trigger id 200, previous id 199 and unlocked id 205 give 199, so the zone
		// holding level 199 shows as current.
		if (_currentUlockedLevelId >= underConstructionLevel.id)
		{
			_currentUlockedLevelId = (prevLevel.id);
		}
		
		// Totals use every listed level id, including skipped ones, with three stars each. For
		// example, 12 levels give "/36" stars.
		levelsLabel.text = _levelsPassed + "/" + zone.levels.Count;
		starsLabel.text = _starsGot + "/" + (zone.levels.Count * 3);
		
		int countChests = 0;
		foreach (int chestId in zone.chests)
		{
			if (UserData.instance.chests.Contains(chestId))
				countChests++;
		}
		chestsLabel.text = countChests + "/" + zone.chests.Count;
		
		// Current-zone state: loads the preview "MapsPreview/map_<zoneId>_prv", enables Play
		// without the tick and uses the current-zone header sprite.
		if (zone.levels.Contains(_currentUlockedLevelId))
		{
			Texture BGTexture = (Texture)Resources.Load("MapsPreview/map_" + _zoneId + "_prv");
			levelBGPreview.mainTexture = BGTexture;
			
			UIEventListener.Get(playBtn).onClick += OnPlayClick;
			
			playBtn.SetActive(true);
			
			lockIco.SetActive(false);
			
			tick.SetActive(false);
		
			topBackground.spriteName = "win01_top04_01";
			
			levelBGPreview.transform.Find("Icon").gameObject.SetActive(false);
		
			return true;
		}
		else if (_zonePassed)
		{
			Texture BGTexture = (Texture)Resources.Load("MapsPreview/map_" + _zoneId + "_prv");
			levelBGPreview.mainTexture = BGTexture;
			
			UIEventListener.Get(playBtn).onClick += OnPlayClick;
			playBtn.SetActive(true);
			
			lockIco.SetActive(false);
			
			tick.SetActive(true);
		
			topBackground.spriteName = "win01_top04_04";
			
			levelBGPreview.transform.Find("Icon").gameObject.SetActive(false);
			
			return true;
		}
		else
		{
			// Locked state: replaces all counts with "???", hides Play and shows the lock icon.
			levelsLabel.text = "???";
			starsLabel.text = "???";
			chestsLabel.text = "???";
			
			playBtn.SetActive(false);
			
			lockIco.SetActive(true);
			
			tick.SetActive(false);
		
			topBackground.spriteName = "win01_top04_03";
			
			levelBGPreview.transform.Find("Icon").gameObject.SetActive(true);
			
			return false;
		}
	}
	
	private void OnPlayClick(GameObject btn)
	{
		if (_levelsPassed == 0 && !UserData.instance.postIdTales.Contains(_zoneId))
			WindowsManager.instance.ShowOpenTale(_zoneId);
		else
			_onPlayClickAction();
	}
}

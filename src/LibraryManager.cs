using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// Loads the game library the server names in its sync reply: one JSON object whose sections fill
/// Controls, the locale texts and every library. It is downloaded on each sync; Main hosts the
/// download. The last one downloaded is kept on the device (its id in SETTINGS.libraryVersion) for
/// a start without network.
/// </summary>
public class LibraryManager
{
	public static LibraryManager instance = new LibraryManager();

	private static string SavedPath { get { return Path.Combine(Application.persistentDataPath, "library.json"); } }

	/// <summary>
	/// done is called once the download ends, also when it failed; the libraries then come from the
	/// copy kept on the device, if any.
	/// </summary>
	public void UpdateLibrary(string url, Action done)
	{
		Main.instance.StartCoroutine(Download(url, done));
	}

	private IEnumerator Download(string url, Action done)
	{
		Debug.Log("LibraryManager: loading " + url);
		WWW www = new WWW(url);
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			Load(www.text);
			File.WriteAllText(SavedPath, www.text);
			SettingsManager.SetSettingValue(SettingsManager.SETTINGS.libraryVersion, RequestSyncParser.GetLibraryId(url));
		}
		else
		{
			Debug.Log("LibraryManager: library download error " + www.error);
			LoadSaved();
		}

		done();
	}

	/// <summary>
	/// Loads the library kept from the last download; false when there is none.
	/// </summary>
	public bool LoadSaved()
	{
		if (!File.Exists(SavedPath))
			return false;
		Load(File.ReadAllText(SavedPath));
		return true;
	}

	/// <summary>
	/// The order matters: prices and drops read the currency names, custom fills the gems, zones
	/// and events the levels.
	/// </summary>
	public void Load(string json)
	{
		JObject library = JObject.Parse(json);

		CurrencyLibrary.instance = new CurrencyLibrary(library["currencies"]);
		Controls.instance = new Controls(library["controls"]);
		LocaleManager.instance = new LocaleManager(library["locale"]);
		ColorLibrary.instance = new ColorLibrary(library["colors"]);
		GemLibrary.instance = new GemLibrary(library["gems"]);
		CellElementLibrary.instance = new CellElementLibrary(library["cell_elements"]);
		BoostLibrary.instance = new BoostLibrary(library["boosts"]);
		LevelLibrary.instance = new LevelLibrary(library["levels"]);
		ZoneLibrary.instance = new ZoneLibrary(library["zones"]);
		BundleLibrary.instance = new BundleLibrary(library["bundles"]);
		ChestLibrary.instance = new ChestLibrary(library["chests"]);
		ViralityLibrary.instance = new ViralityLibrary(library["virality"]);
		IntegrationLibrary.instance = new IntegrationLibrary(library["integrations"]);
		MarketLibrary.instance = new MarketLibrary(library["market"]);
		BankLibrary.instance = new BankLibrary(library["bank"]);
		TargetLibrary.instance = new TargetLibrary(library["targets"]);
		GoalLibrary.instance = new GoalLibrary(library["goals"]);
		DailyBonusLibrary.instance = new DailyBonusLibrary(library["daily_bonus"]);
	}
}

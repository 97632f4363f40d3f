/*
 * Keeps application settings as one PlayerPrefs string under the key "Settings", with one "name
 * value" line per setting, separated by CRLF. A read splits that string into non-empty lines,
 * finds the first line whose first space-separated token matches the enum name, and returns the
 * second token. A write rewrites the matching line or appends a new one, then stores and saves the
 * whole string again. The first read on a device with no stored key writes a default set of lines
 * and then reads them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
	/// <summary>
	/// Member names are the literal keys written into the stored text, so renaming a member leaves
	/// values saved under the old name unmatched.
	/// </summary>
	public enum SETTINGS
	{
		platform,
		id,
		synchronizedAccount,
		isSynchronized,
		lang,
		musicEnabled,
		soundEnabled,
		libraryVersion,
		shortcutCreated,
		firstRunCompleted,
		serverApplicationVersion,
	}

	/// <summary>
	/// A missing setting gives an empty line, which ParseSettingValue turns into "", so callers get
	/// an empty string rather than an exception.
	/// </summary>
	public static string GetSettingValue(SETTINGS settingName)
	{
		string settingData = GetSettingData(settingName);

		string settingValue = ParseSettingValue(settingData);
		return(settingValue);
	}

	public static void SetSettingValue(SETTINGS settingName, string settingValue)
	{
		// Starts empty, so if the read throws, the list holds only the new setting, and that list
		// then replaces the stored string.
		List<string> settings = new List<string>();
		try
		{
			settings = GetSettingsFileContentsSplit();
		}
		catch
		{
		}
		int count = settings.Count;

		int index = 0;
		// index reaches count only when no line matched; a match breaks before the increment, so a
		// hit on the last line leaves index at count - 1.
		foreach (string settingData in settings)
		{
			string name = ParseSettingName(settingData);

			if (name == settingName.ToString())
			{
				settings[index] = settingName + " " + settingValue;
				break;
			}
			index++;
		}

		if (index == count)
		{
			settings.Add(settingName + " " + settingValue);
		}

		string settingsFileContents = ConcatSettings(settings);


		SetSettingsFileContents(settingsFileContents);
	}

	private static string GetSettingsFileContents()
	{
		string settingsFileContents = string.Empty;

		if (PlayerPrefs.HasKey("Settings"))
		{
			settingsFileContents = PlayerPrefs.GetString("Settings");
		}
		else
		{
			List<string> settings = new List<string>();
			settings.Add(SETTINGS.platform + " local");
			settings.Add(SETTINGS.id + " 0");
			settings.Add(SETTINGS.synchronizedAccount + " local_0");
			settings.Add(SETTINGS.isSynchronized + " false");
			settings.Add(SETTINGS.lang + " " + Main.GetApplicationSystemLanguage());
			settings.Add(SETTINGS.musicEnabled + " 1");
			settings.Add(SETTINGS.soundEnabled + " 1");
			settings.Add(SETTINGS.libraryVersion + " 0");
			settings.Add(SETTINGS.shortcutCreated + " false");
			settings.Add(SETTINGS.firstRunCompleted + " false");
			settings.Add(SETTINGS.serverApplicationVersion + " 0");

			PlayerPrefs.SetString("Settings", ConcatSettings(settings));
			PlayerPrefs.Save();

			// The recursive call now finds the key and returns the default text just saved.
			return(GetSettingsFileContents());
		}

		return(settingsFileContents);
	}

	private static void SetSettingsFileContents(string settingsFileContents)
	{
		PlayerPrefs.SetString("Settings", settingsFileContents);
		PlayerPrefs.Save();
	}

	private static string GetSettingData(SETTINGS settingName)
	{
		List<string> settings = GetSettingsFileContentsSplit();

		foreach (string settingData in settings)
		{
			string name = ParseSettingName(settingData);

			if (name == settingName.ToString())
			{
				return(settingData);
			}
		}

		return(string.Empty);
	}

	private static List<string> GetSettingsFileContentsSplit()
	{
		string settingsFileContents = GetSettingsFileContents();

		char[] separator = new char[] { '\r', '\n' };

		// Splitting on both characters turns each CRLF into a line plus an empty entry, which the
		// loop below drops.
		string[] settings = settingsFileContents.Split(separator);
		List<string> settingsList = new List<string>(settings);

		List<string> settingsListFiltered = new List<string>();
		foreach (string setting in settingsList)
		{
			if (setting != string.Empty)
			{
				settingsListFiltered.Add(setting);
			}
		}

		return(settingsListFiltered);
	}

	private static List<string> SplitSettingData(string settingData)
	{
		char[] separator = new char[] { ' ' };
		string[] split = settingData.Split(separator);

		List<string> splitData = new List<string>(split);
		return(splitData);
	}

	private static string ParseSettingName(string settingData)
	{
		List<string> settingDataSplit = SplitSettingData(settingData);
		return(settingDataSplit[0]);
	}

	/// <summary>
	/// Only a line with exactly one space yields a value: "musicEnabled 1" gives "1", while "" or a
	/// value containing spaces splits into a count other than two and gives "".
	/// </summary>
	private static string ParseSettingValue(string settingData)
	{
		List<string> settingDataSplit = SplitSettingData(settingData);
		if (settingDataSplit.Count == 2)
		{
			return(settingDataSplit[1]);
		}

		return(string.Empty);
	}

	private static string ConcatSettings(List<string> settings)
	{
		string result = string.Empty;
		foreach (string settingData in settings)
		{
			result += settingData + "\r\n";
		}

		return(result);
	}

	public static string GetServerApplicationVersion()
	{
		return(GetSettingValue(SETTINGS.serverApplicationVersion));
	}

	public static bool IsSynchronized
	{
		get
		{
			// Any value other than "false", including "" for a missing line, counts as
			// synchronized.
			return(GetSettingValue(SETTINGS.isSynchronized) != "false");
		}
	}

	public static string GetId()
	{
		return(GetSettingValue(SETTINGS.id));
	}

	public static bool IsPlatform(string platform)
	{
		return(GetSettingValue(SETTINGS.platform) == platform);
	}
}

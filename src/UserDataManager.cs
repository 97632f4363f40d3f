/*
 * Builds per-account keys of the form platform_id from SettingsManager values. These keys locate
 * user data files under the persistent data path for reading, and name PlayerPrefs entries for
 * writing and deleting.
 */
using UnityEngine;

public class UserDataManager
{
    public static string GetUserData()
    {
        string path = GetCurrentUserDataFilePath();
        Debug.Log(path);
        string result = FileManager.GetFileContents(path);
        return result;
    }

    public static string GetUserData(string platform, string id)
    {
        string path = GetUserDataFilePath(platform, id);
        string result = FileManager.GetFileContents(path);
        return result;
    }

    /// <summary>
    /// Stores the data under the PlayerPrefs key platform_id, not in the file that GetUserData
    /// reads.
    /// </summary>
    public static void SetUserData(string userData)
    {
        PlayerPrefs.SetString(GetCurrentUserDataPlatform(), userData);
        PlayerPrefs.Save();
    }

    public static void DeleteUserData(string userData)
    {
        // The argument is the PlayerPrefs key to delete, such as the value
        // GetCurrentUserDataPlatform returns.
        PlayerPrefs.DeleteKey(userData);
        PlayerPrefs.Save();
    }

    private static string GetCurrentUserDataFilePath()
    {
        string platform = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
        string id = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
        return GetUserDataFilePath(platform, id);
    }

    public static string GetCurrentUserDataPlatform()
    {
        string platform = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
        string id = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);
        return platform + "_" + id;
    }

    private static string GetUserDataFilePath(string platform, string id)
    {
        // Example: platform "vk" with id "42" gives the persistent path followed by
        // /UserData/vk_42.
        string fileName = platform + "_" + id;
        string path = FileManager.GetPersistentDataPath() + "/UserData/" + fileName;
        return path;
    }
}

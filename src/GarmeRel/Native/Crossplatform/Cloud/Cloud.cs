/*
 * Holds cloud save name constants and the contract a cloud-save backend implements to save, load,
 * delete, list and receive saves, and to set local data.
 */
using UnityEngine;

namespace Garmerel.Native.Crossplatform.Cloud
{
    public static class Cloud_CONST
    {
        public const string MAIN_SAVE = "fairytale";
        public const string AUTH_SAVE_PREFIX = "auth_save";
    }

    public interface ICloud
    {
        void SaveToCloud(string gameName);

        void LoadFromCloud(string gameName, string goDelegate);

        void DeleteSaveFromCloud(string gameName);
        
        void DisplaySavedGames();

        void HandleReceivedSave(string byteString);
        
        void SetLocalData();
    }
}

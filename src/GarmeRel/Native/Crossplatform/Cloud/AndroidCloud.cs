/*
 * Syncs game progress with Google Play Games saved games on Android, in one of two payload formats
 * chosen by the platform setting. Loading and saving both go through OpenSavedGame, which records
 * the mode in _saveMode and opens the named snapshot. OnSavedGameOpened then either reads the
 * snapshot into HandleReceivedSave or builds a payload and commits it through SaveGame.
 * HandleReceivedSave compares cloud and local level and money, keeps the cloud string in
 * _tempGameData, and either reports Same through CloudDelegate or shows a compare window.
 * SetLocalData later applies that stored string, and DeleteSaveFromCloud overwrites the snapshot
 * with empty data instead of removing it.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Garmerel;
using Garmerel.Extension;

namespace Garmerel.Native.Crossplatform.Cloud
{
	public class AndroidCloud : ICloud
	{
		#region Local variables
		/// <summary>
		/// Chooses what OnSavedGameOpened does once the snapshot is open; it is also checked on
		/// open failures, so that only reads report an error to CloudDelegate.
		/// </summary>
		private enum SaveMode
		{
			Read,
			Write
		}

		private SaveMode _saveMode;
		/// <summary>
		/// Last cloud payload received by HandleReceivedSave, kept so that SetLocalData can apply
		/// it later; it stays empty until a read succeeds.
		/// </summary>
		private string _tempGameData = string.Empty;
		#endregion

		#region ICloud impementation
		public AndroidCloud ()
		{}

		/// <summary>
		/// Opens the snapshot with the same source and conflict settings as OpenSavedGame but
		/// routes the result to SaveEmptyDataToCloud, so the save is blanked rather than deleted.
		/// _saveMode is not set here, so it keeps whatever the previous open left.
		/// </summary>
		public void DeleteSaveFromCloud (string gameName)
		{
			Debug.Log ("=== Starting to save an empty data to cloud");
			ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

			savedGameClient.OpenWithAutomaticConflictResolution (
				gameName,
				DataSource.ReadCacheOrNetwork,
				ConflictResolutionStrategy.UseLongestPlaytime,
				SaveEmptyDataToCloud);
		}

		public void SaveEmptyDataToCloud (SavedGameRequestStatus status, ISavedGameMetadata game)
		{
			if (status == SavedGameRequestStatus.Success) {
				Debug.Log ("=== Writing cloud game " + game.Filename);
				// The serialized empty string is written with zero playtime, so the stored
				// playtime is reset along with the data.
				byte[] emptyData = string.Empty.ToByteArray ();
				Debug.Log ("=== Trying to save an empty data to cloud");

				TimeSpan totalPlayTime = new TimeSpan (0);
				SaveGame (game, emptyData, totalPlayTime);
			} else {
				Debug.LogWarning ("=== Android on save game opened exception : " + status);
						
				// Write and delete failures are only logged; only a pending read has a caller
				// waiting on CloudDelegate.
				if (_saveMode == SaveMode.Read) {
					CloudDelegate.InvokeOnFinish (CloudDelegate.ECloudStatusCode.Error);
				}
			}
		}
			
		/// <summary>
		/// Receives the save string from OnSavedGameDataRead. The cloud values start as copies of
		/// the local ones, so any value the cloud format cannot supply compares as equal.
		/// </summary>
		public void HandleReceivedSave (string byteString)
		{
			if (!string.IsNullOrEmpty (byteString)) {
				Debug.Log("=== Handle Save : " + byteString);
				_tempGameData = byteString;

				int cloudLevel;
				// Levels are compared by the dotID that LevelLibrary returns, not by the raw level
				// index.
				int localLevel = cloudLevel = LevelLibrary.instance.GetItem (UserData.instance.levelStatistics.currentLevel).dotID;

				int cloudMoney;
				int localMoney = cloudMoney = UserData.instance.money.GetCount ("currency");

				// On the local platform the payload is the JSON kept in PlayerPrefs. An auth_save
				// payload is skipped here, and if parsing throws, any value not yet assigned keeps
				// its local copy, so either case can end in Same.
				if (SettingsManager.IsPlatform (PlatformLocal.name)) {
					try {
						if (!IsSaveForAuthorizedUser (byteString)) {
							JToken myData = JToken.Parse(byteString);

							cloudLevel = LevelLibrary.instance.GetItem (Convert.ToInt32 (myData ["statistics"] ["currentLevel"])).dotID;
							cloudMoney = Convert.ToInt32 (myData ["money"] ["currency"]);
						}
					} catch (Exception ex) {
						Debug.LogError ("Caught exception! Can't parse cloud data for local user. Error text: " + ex);
					}
				} else {
					// For authorized users the payload is "auth_save@money@boosts@..."; after
					// ClearAuthData strips the prefix and its '@', index 0 of the split is the
					// money JSON, and its "currency" is the only value compared.
					string myData = ClearAuthData (_tempGameData);
					Debug.Log ("=== tempGameData: " + myData);
					string[] datas = myData.Split ('@');
					JObject moneyJson = JObject.Parse (datas [0]);
					Debug.Log ("=== Money json : " + moneyJson);
					cloudMoney = Convert.ToInt32 (moneyJson ["currency"]);
				}

				Debug.Log ("=== Cloud level : " + cloudLevel);
				Debug.Log ("=== Cloud money : " + cloudMoney);

				Debug.Log ("=== Local level : " + localLevel);
				Debug.Log ("=== Local money : " + localMoney);

				// Local users see the compare window only when level or money differ; authorized
				// users always see it.
				if (SettingsManager.IsPlatform (PlatformLocal.name)) {
					if (cloudLevel != localLevel || cloudMoney != localMoney) {
						Debug.Log ("=== Show Cloud Compare Window for local");

						WindowsManager.instance.HideLoading ();
						WindowsManager.instance.ShowCloudProgress(new string[] {localLevel.ToString (), localMoney.ToString () },
							new string[] {cloudLevel.ToString (), cloudMoney.ToString () });
					} else {
						Debug.Log ("=== Cloud and local data are same");

						CloudDelegate.InvokeOnFinish (CloudDelegate.ECloudStatusCode.Same);
					}
				} else {
					Debug.Log ("=== Show Cloud Compare Window for auth user");

					WindowsManager.instance.HideLoading ();
					// The cloud column reuses localLevel because the authorized format carries no
					// level.
					WindowsManager.instance.ShowCloudProgress (new string[] { localLevel.ToString (), localMoney.ToString () },
						new string[] { localLevel.ToString (), cloudMoney.ToString () });
				}
			} else {
				Debug.LogError ("Handle received save is EMPTY");

				CloudDelegate.InvokeOnFinish (CloudDelegate.ECloudStatusCode.Error);
			}
		}

		/// <summary>
		/// goDelegate is not used on Android; the result arrives through the Play Games callbacks
		/// and ends in HandleReceivedSave or in a CloudDelegate error.
		/// </summary>
		public void LoadFromCloud (string gameName, string goDelegate)
		{
			Debug.Log ("=== Load from cloud");

			OpenSavedGame (gameName, SaveMode.Read);
		}

		public void SaveToCloud (string gameName)
		{
			OpenSavedGame (gameName, SaveMode.Write);
		}

		/// <summary>
		/// Shows the Play Games picker with at most five saves, with no new slot and with deletion
		/// allowed; a chosen save goes through the same OnSavedGameDataRead path as LoadFromCloud.
		/// </summary>
		public void DisplaySavedGames ()
		{
			uint maxNumToDisplay = 5;
			bool allowCreateNew = false;
			bool allowDelete = true;

			ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
			savedGameClient.ShowSelectSavedGameUI("Select saved game",
				maxNumToDisplay,
				allowCreateNew,
				allowDelete,
				OnSavedGameSelected);
		}
		#endregion

		#region Local methods
		private void OnSavedGameSelected (SelectUIStatus status, ISavedGameMetadata game)
		{
			if (status == SelectUIStatus.SavedGameSelected) {
				ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
				savedGameClient.ReadBinaryData (game, OnSavedGameDataRead);
			} else {
				Debug.LogError ("Android on save game selected exception : " + status);
			}
		}

		/// <summary>
		/// Applies _tempGameData. On the local platform the whole JSON replaces the PlayerPrefs
		/// entry and is reloaded; otherwise only the fields in the authorized format are
		/// overwritten, and the rest of local progress is kept.
		/// </summary>
		public void SetLocalData()
		{
			if (SettingsManager.IsPlatform (PlatformLocal.name)) {
				PlayerPrefs.SetString (UserDataManager.GetCurrentUserDataPlatform (), _tempGameData);
				UserData.instance.LoadFromSave ();
			} else {
				string myData = ClearAuthData (_tempGameData);
				Debug.Log ("=== tempGameData: " + myData);
				string[] datas = myData.Split ('@');

				string moneyData = string.Empty;
				string boostData = string.Empty;

				string bulbulyatorData = string.Empty;
				string dailyBonusGradeData = string.Empty;
				string dailyBonusLastTakenData = string.Empty;
				string supersaleRewardData = string.Empty;

				// Missing trailing fields stay empty, so a payload with fewer '@' parts still
				// loads: three parts, for example, leave grade, last-taken date and supersale
				// empty. The money and boost parts are parsed as JSON below.
				if (datas.Length > 0) { moneyData = datas [0]; }
				if (datas.Length > 1) { boostData = datas [1]; }

				if (datas.Length > 2) { bulbulyatorData = datas [2]; }
				if (datas.Length > 3) { dailyBonusGradeData = datas [3]; }
				if (datas.Length > 4) { dailyBonusLastTakenData = datas [4]; }
				if (datas.Length > 5) { supersaleRewardData = datas[5]; }

				Debug.Log ("Money data : " + moneyData);
				Debug.Log ("Boost data : " + boostData);

				Debug.Log("Bulbulyator Active : " + bulbulyatorData);
				Debug.Log("Daily bonus grade : " + dailyBonusGradeData);
				Debug.Log("Daily bonus last taken : " + dailyBonusLastTakenData);
				Debug.Log("Supersale reward given : " + supersaleRewardData);

				UserData.instance.ParseMoney (JObject.Parse (moneyData), true);
				UserData.instance.ParseBoosts (JObject.Parse (boostData), true);
				// Authorized data always marks the SKIP_APPEAR_MONKEY tutorial scenario as passed.
				UserData.instance.tutorial.PassScenario (SettingsSubScenarios.SKIP_APPEAR_MONKEY);

                // TryParse sets its out value to the type's default on failure, so a missing or
                // unreadable field becomes false, 0 or DateTime.MinValue. bool.TryParse accepts
                // the "True" or "False" text that OnSavedGameOpened writes.
                bool bulbulyatorActive = false;
                bool.TryParse(bulbulyatorData, out bulbulyatorActive);
                UserData.instance.bulbulyatorActive = bulbulyatorActive;

                int dbGradeFromCloud = 0;
                int.TryParse(dailyBonusGradeData, out dbGradeFromCloud);
                UserData.instance.dailyBonusGrade = dbGradeFromCloud;

				Debug.Log("-== db day set to " + dailyBonusGradeData);

                DateTime dbLastTakenFromCloud;
                DateTime.TryParse(dailyBonusLastTakenData, out dbLastTakenFromCloud);
                UserData.instance.dailyBonusLastTaken = dbLastTakenFromCloud;

                bool supersaleRewardFromCloud = false;
                bool.TryParse(supersaleRewardData, out supersaleRewardFromCloud);
                UserData.instance.supersaleRewardGiven = supersaleRewardFromCloud;

				// Persists the merged values once every field has been set.
				UserData.instance.Save();
			}
		}

		/// <summary>
		/// Removes "auth_save" and the '@' after it: "auth_save@{..}@{..}" becomes "{..}@{..}".
		/// Strings without the marker are returned unchanged.
		/// </summary>
		private string ClearAuthData (string data)
		{
			if (IsSaveForAuthorizedUser (data)) {
				Debug.Log ("=== lishnee");
				data = data.Substring ("auth_save".Length + 1);
			}

			return data;
		}

		private void OpenSavedGame (string name, SaveMode mode)
		{
			try {
				_saveMode = mode;
				ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

				savedGameClient.OpenWithAutomaticConflictResolution (
					name,
					DataSource.ReadCacheOrNetwork,
					ConflictResolutionStrategy.UseLongestPlaytime,
					OnSavedGameOpened);
			} catch (Exception ex) {
				Debug.LogError (ex.Message);
			}
		}

		/// <summary>
		/// Compares the first nine characters, the length of "auth_save", with that marker.
		/// </summary>
		private bool IsSaveForAuthorizedUser(string save)
		{
			string prefix = save.Substring (0, "auth_save".Length);

			Debug.Log ("=== prefix = " + prefix);

			return prefix == "auth_save";
		}

		/// <summary>
		/// Runs after the open completes; in Read mode the snapshot is handed to LoadGameData.
		/// </summary>
		private void OnSavedGameOpened (SavedGameRequestStatus status, ISavedGameMetadata game)
		{
			if (status == SavedGameRequestStatus.Success) {
				Debug.Log ("=== Ready to reading or writing saved game");
				switch (_saveMode) {
				case SaveMode.Read:
					Debug.Log ("=== Reading cloud game " + game.Filename);
					LoadGameData (game);
					break;
				case SaveMode.Write:
					Debug.Log ("=== Writing cloud game " + game.Filename);
					string dataToWrite = string.Empty;

					// Local users upload their PlayerPrefs JSON as it is. Authorized users upload
					// seven '@'-joined fields: the marker, money JSON, boosts JSON, bulbulyator
					// flag, daily bonus grade, last-taken date and supersale flag, in the order
					// SetLocalData reads them.
					if (SettingsManager.IsPlatform (PlatformLocal.name)) {
						dataToWrite = PlayerPrefs.GetString (UserDataManager.GetCurrentUserDataPlatform ());					
					} else {
						dataToWrite += "auth_save@";
						dataToWrite += UserData.instance.SerializeMoney () + "@";
						dataToWrite += UserData.instance.SerializeBoosts () + "@";

						dataToWrite += UserData.instance.bulbulyatorActive + "@";
                        dataToWrite += UserData.instance.dailyBonusGrade + "@";
                        dataToWrite += UserData.instance.dailyBonusLastTaken + "@";
                        dataToWrite += UserData.instance.supersaleRewardGiven;
					}

					// An empty local entry writes nothing, and no status is reported.
					if (!string.IsNullOrEmpty (dataToWrite)) {
						byte[] byteToWrite = dataToWrite.ToByteArray ();

						TimeSpan totalPlayTime = new TimeSpan (0);
						SaveGame (game, byteToWrite, totalPlayTime);
					} else {
						Debug.LogError ("Save Data is null");
					}
					break;
				}
			} else {
				Debug.LogError ("Android on save game opened exception : " + status);
						
				if (_saveMode == SaveMode.Read) {
					CloudDelegate.InvokeOnFinish (CloudDelegate.ECloudStatusCode.Error);
				}
			}
		}

		/// <summary>
		/// Commits the bytes together with metadata: the given playtime and a description stamped
		/// with the device's local time.
		/// </summary>
		private void SaveGame (ISavedGameMetadata game, byte[] savedData, TimeSpan totalPlaytime)
		{
			Debug.Log ("Save game");
			ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

			SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder ();
			builder = builder
				.WithUpdatedPlayedTime (totalPlaytime)
				.WithUpdatedDescription ("Save game at " + DateTime.Now);
			
			SavedGameMetadataUpdate updatedMetadata = builder.Build ();

			savedGameClient.CommitUpdate (game, updatedMetadata, savedData, OnSavedGameWritten);
		}

		/// <summary>
		/// Write results are only logged; nothing is reported to CloudDelegate.
		/// </summary>
		private void OnSavedGameWritten (SavedGameRequestStatus status, ISavedGameMetadata game)
		{
			if (status == SavedGameRequestStatus.Success) {
				Debug.Log (game.Filename + " successfully written");
			} else {
				Debug.LogError ("Android on save game written exception : " + status);
			}
		}

		private void LoadGameData (ISavedGameMetadata game)
		{
			ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
			savedGameClient.ReadBinaryData (game, OnSavedGameDataRead);
		}

		/// <summary>
		/// Zero-length data is treated as a failure and reported to CloudDelegate as an Error, the
		/// same as a failed read.
		/// </summary>
		private void OnSavedGameDataRead (SavedGameRequestStatus status, byte[] data)
		{
			if (status == SavedGameRequestStatus.Success) {
				if (data.Length > 0)
				{
					Debug.Log ("Load saved data completed ");
					HandleReceivedSave(data.FromByteArray<string> ());
				} else {
					Debug.LogWarning ("Can't load saved data, length = 0");
					CloudDelegate.InvokeOnFinish (CloudDelegate.ECloudStatusCode.Error);
				}
			} else {
				Debug.LogError ("Can't load saved data " + status);
				CloudDelegate.InvokeOnFinish (CloudDelegate.ECloudStatusCode.Error);
			}
		}
		#endregion
	}
}

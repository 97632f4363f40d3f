/*
 * Syncs game progress with an iOS cloud save through native functions linked into the app, using
 * the same two payload formats and compare flow as AndroidCloud. LoadFromCloud gives the native
 * side a GameObject name and the method name HandleReceivedSave as the callback target.
 * HandleReceivedSave decodes the Base64 text it receives, keeps the result in _tempGameData, and
 * either reports Same or shows the compare window; SetLocalData then applies what was kept. Saving
 * is a single call into native code after the payload is built, and the authorized format here has
 * five fields after the marker, with no supersale flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Garmerel;
using Garmerel.Extension;
using Newtonsoft.Json.Linq;

namespace Garmerel.Native.Crossplatform.Cloud
{
	public class iOSCloud : ICloud
	{
		#region PRIVATE_VARS
		/// <summary>
		/// Decoded payload from the last HandleReceivedSave; SetLocalData reads it, so it stays
		/// empty until a fetch returns data.
		/// </summary>
		private string _tempGameData = string.Empty;
		#endregion

		public iOSCloud ()
		{}

		/// <summary>
		/// Removal of the named save is left entirely to native code, and nothing is reported back.
		/// </summary>
		public void DeleteSaveFromCloud (string gameName)
		{
			_PF_GC_DeleteSavedGame (gameName);
		}

		public void HandleReceivedSave (string byteString)
		{
			// The save arrives as Base64 text, so it is decoded to bytes and then to a string
			// before the same comparison as on Android.
			if (!string.IsNullOrEmpty (byteString)) {
				byte[] bytes = Convert.FromBase64String (byteString);
				string decodedData = bytes.FromByteArray<string> ();
				Debug.Log("=== Handle Save : " + decodedData);
				_tempGameData = decodedData;

				int cloudLevel;
				int localLevel = cloudLevel = LevelLibrary.instance.GetItem (UserData.instance.levelStatistics.currentLevel).dotID;

				int cloudMoney;
				int localMoney = cloudMoney = UserData.instance.money.GetCount ("currency");

				// An auth_save payload on the local platform, or a parse failure, leaves the
				// remaining cloud values equal to the local ones, which can end in Same.
				if (SettingsManager.IsPlatform (PlatformLocal.name)) {
					try {
						if (!IsSaveForAuthorizedUser (_tempGameData)) {
							JToken myData = JToken.Parse(_tempGameData);

							cloudLevel = LevelLibrary.instance.GetItem (Convert.ToInt32 (myData ["statistics"] ["currentLevel"])).dotID;
							cloudMoney = Convert.ToInt32 (myData ["money"] ["currency"]);
						}
					} catch (Exception ex) {
						Debug.LogError ("=== Caught exception! Can't parse cloud data for local user. Error text: " + ex);
					}
				} else {
					// After "auth_save@" is stripped, index 0 is the money JSON. Only its
					// "currency" is compared, and the cloud level shown is localLevel because this
					// format has no level.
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

				// Local users see the window only when level or money differ; authorized users
				// always see it.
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
					WindowsManager.instance.ShowCloudProgress (new string[] { localLevel.ToString (), localMoney.ToString () },
						new string[] { localLevel.ToString (), cloudMoney.ToString () });
				}
			} else {
				Debug.Log("=== Handle received save is EMPTY");

				CloudDelegate.InvokeOnFinish (CloudDelegate.ECloudStatusCode.Error);
			}
		}

		public void LoadFromCloud (string gameName, string goDelegate)
		{
			Debug.Log ("=== Load from cloud");
			// The fetched save comes back later through the named object's HandleReceivedSave, not
			// as a return value.
			_PF_GC_FetchSavedGame (goDelegate, "HandleReceivedSave", gameName);
		}

		public void SaveToCloud (string gameName)
		{
			// When the cloud is not configured, the save is skipped with only a log line.
			if (!_PF_IsCloudConfigured()) {
				Debug.Log("=== Stop save to cloud, iCloud not configurated");
				return;
			}

			string dataToWrite = string.Empty;

			// Local users upload their PlayerPrefs JSON; authorized users upload
			// "auth_save@money@boosts@bulbulyator@grade@lastTaken", which matches the five fields
			// SetLocalData reads.
			if (SettingsManager.IsPlatform (PlatformLocal.name)) {
				dataToWrite = PlayerPrefs.GetString (UserDataManager.GetCurrentUserDataPlatform ());
			} else {
				dataToWrite += "auth_save@";
				dataToWrite += UserData.instance.SerializeMoney () + "@";
				dataToWrite += UserData.instance.SerializeBoosts () + "@";

                dataToWrite += UserData.instance.bulbulyatorActive + "@";
                dataToWrite += UserData.instance.dailyBonusGrade + "@";
                dataToWrite += UserData.instance.dailyBonusLastTaken;
			}

			if (!string.IsNullOrEmpty(dataToWrite)) {
				byte[] data = dataToWrite.ToByteArray ();

				Debug.Log ("=== Making save to cloud : " + dataToWrite);
				// The length is passed separately because the native side receives the array as a
				// pointer to a buffer.
				_PF_GC_SaveGame (gameName, data, (uint)data.Length);
			}
		}

		public void DisplaySavedGames ()
		{
			Debug.Log("Not implemented on iOS platform");
		}

		/// <summary>
		/// Applies _tempGameData. On the local platform the PlayerPrefs JSON is replaced and
		/// reloaded; authorized users get money, boosts, the bulbulyator flag and the daily bonus
		/// fields overwritten, followed by a save.
		/// </summary>
		public void SetLocalData ()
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

                // Missing parts stay empty, and the TryParse calls below turn empty text into
                // false, 0 or DateTime.MinValue. The money and boost parts must hold JSON.
                if (datas.Length > 0) { moneyData = datas[0]; }
				if (datas.Length > 1) { boostData = datas[1]; }

                if (datas.Length > 2) { bulbulyatorData = datas[2]; }
                if (datas.Length > 3) { dailyBonusGradeData = datas[3]; }
                if (datas.Length > 4) { dailyBonusLastTakenData = datas[4]; }

				Debug.Log("Money data : " + moneyData);
				Debug.Log("Boost data : " + boostData);

                Debug.Log("Bulbulyator Active : " + bulbulyatorData);
				Debug.Log("Daily bonus grade : " + dailyBonusGradeData);
				Debug.Log("Daily bonus last taken : " + dailyBonusLastTakenData);

				UserData.instance.ParseMoney (JObject.Parse(moneyData), true);
				UserData.instance.ParseBoosts (JObject.Parse (boostData), true);
				// Authorized data always marks the SKIP_APPEAR_MONKEY scenario as passed.
				UserData.instance.tutorial.PassScenario (SettingsSubScenarios.SKIP_APPEAR_MONKEY);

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

				UserData.instance.Save();
			}
		}

		#region LOCAL_METHODS
		private string ClearAuthData (string data)
		{
			if (IsSaveForAuthorizedUser (data)) {
				Debug.Log ("=== lishnee");
				// Drops the nine-character marker and the '@' after it.
				data = data.Substring ("auth_save".Length + 1);
			}

			return data;
		}

		private bool IsSaveForAuthorizedUser(string save)
		{
			// Returns true only when the first nine characters equal "auth_save".
			string prefix = save.Substring (0, "auth_save".Length);

			Debug.Log ("=== prefix = " + prefix);

			return prefix == "auth_save";
		}
		#endregion

		#region DELL_IMPORT_METHODS
		/// <summary>
		/// "__Internal" binds these functions to native code linked statically into the iOS app,
		/// not to a separate library.
		/// </summary>
		[DllImport("__Internal", EntryPoint="_PF_GC_SaveGame")]
		static extern void _PF_GC_SaveGame(string name, byte[] dataBuffer, uint bufferLength);

		[DllImport("__Internal", EntryPoint="_PF_GC_DeleteSavedGame")]
		private static extern void _PF_GC_DeleteSavedGame(string name);

		[DllImport("__Internal", EntryPoint="_PF_GC_FetchSavedGame")]
		private static extern void _PF_GC_FetchSavedGame(string goName, string methodName, string name);

		[DllImport("__Internal", EntryPoint="_PF_IsCloudConfigured")]
		private static extern bool _PF_IsCloudConfigured();
		#endregion
	}
}

using System;
using UnityEngine;

namespace Garmerel.Native.Crossplatform.Cloud
{
	/// <summary>
	/// The scene object that the game's cloud saves go through: it hands each call to the
	/// platform's ICloud (iOSCloud on iOS, AndroidCloud otherwise) and takes the native answer
	/// (HandleReceivedSave) by its object name. OnFinish tells how a load ended.
	/// </summary>
	public class CloudDelegate : MonoBehaviour
	{
		public enum ECloudStatusCode
		{
			None,
			Same,
			Error
		}

		public static event Action<ECloudStatusCode> OnFinish;

		private ICloud cloud;

		private void Awake()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				cloud = new iOSCloud();
			} else {
				cloud = new AndroidCloud();
			}
		}

		public void LoadFromCloud(string game)
		{
			cloud.LoadFromCloud(game, gameObject.name);
		}

		public void SaveToCloud(string game)
		{
			cloud.SaveToCloud(game);
		}

		public void DeleteSave(string game)
		{
			cloud.DeleteSaveFromCloud(game);
		}

		public void SetLocalData()
		{
			cloud.SetLocalData();
		}

		public void HandleReceivedSave(string byteString)
		{
			cloud.HandleReceivedSave(byteString);
		}

		public static void InvokeOnFinish(ECloudStatusCode statusCode)
		{
			if (OnFinish != null) {
				OnFinish(statusCode);
			}
		}

		public static void RemoveAllListiners()
		{
			OnFinish = null;
		}
	}
}

/*
 * Runs the start-screen panel with a play button and a social button. Start wires both clicks,
 * shows the first-input block only for players who have not just registered, and picks button
 * labels based on whether the account is synchronized. On the "local" platform, Play first loads
 * the cloud save and opens the map only when loading finishes; otherwise it opens the map at once.
 * Social opens the auth window, and a successful sign-in opens the map.
 */
using System;
using Garmerel;
using Garmerel.Log;
using ZalmeNex;
using UnityEngine;

public class StartPanel : MonoBehaviour
{
	[SerializeField] private GameObject firstInput;
	[SerializeField] private GameObject playBtn;
	[SerializeField] private UILabel playBtnLabel;
	[SerializeField] private GameObject socialBtn;
	[SerializeField] private UILabel socialBtnLabel;
	
	private void Start()
	{	
		UIEventListener.Get(playBtn).onClick += OnPlayClick;
		UIEventListener.Get(socialBtn).onClick += OnSocialClick;
		
		firstInput.SetActive(!UserData.instance.justRegister);
		// The Count label inside the first-input block always shows the fixed text "250".
		firstInput.transform.Find("Content").Find("Count").GetComponent<UILabel>().text = "250";
		
		if (SettingsManager.IsSynchronized)
		{
			socialBtnLabel.text = LocaleManager.instance.GetItem("quit-from-social-network");
			playBtnLabel.text = LocaleManager.instance.GetItem("social-play-continue");
		}
		else
		{
			socialBtnLabel.text = LocaleManager.instance.GetItem("window-auth-btn-login");
			playBtnLabel.text = LocaleManager.instance.GetItem("play");
		}
	}
	
	private void OnPlayClick(GameObject btn)
	{	
		if (SettingsManager.IsPlatform("local"))
		{
			WindowsManager.instance.ShowLoading();
			// The handler is removed before it is added, so repeated clicks keep a single handler.
			Garmerel.Native.Crossplatform.Cloud.CloudDelegate.OnFinish -= OnCloudFinishLoad;
			Garmerel.Native.Crossplatform.Cloud.CloudDelegate.OnFinish += OnCloudFinishLoad;
			UserData.instance.IsCloudChainInited = true;
			UnityEngine.Debug.Log("=== isCloudChainInited set to " + UserData.instance.IsCloudChainInited);
			// Requires a CloudDelegate object in the loaded scene to start the load.
			UnityEngine.Object.FindObjectOfType<Garmerel.Native.Crossplatform.Cloud.CloudDelegate>().LoadFromCloud("fairytale");
		}
		else
		{
			SceneManager.instance.ShowMap();
		}
	}
	
	private void OnSocialClick(GameObject btn)
	{
		WindowsManager.instance.ShowAuth3(OnSignInSuccess, null, null);
	}
	
	/// <summary>
	/// Both arguments are ignored, and any successful sign-in leads to the map.
	/// </summary>
	private void OnSignInSuccess(bool profileChange, string platform)
	{
		SceneManager.instance.ShowMap();
	}
	
	/// <summary>
	/// Detaches the cloud handler if the panel is destroyed before loading finishes, so a later
	/// finish event does not reach a destroyed object.
	/// </summary>
	private void OnDestroy()
	{
		Garmerel.Native.Crossplatform.Cloud.CloudDelegate.OnFinish -= OnCloudFinishLoad;
	}
	
	/// <summary>
	/// The status code is not checked, so the map opens whether or not the cloud load succeeded.
	/// The handler detaches itself first so a repeated finish event does not navigate twice.
	/// </summary>
	private void OnCloudFinishLoad(Garmerel.Native.Crossplatform.Cloud.CloudDelegate.ECloudStatusCode statusCode)
	{
		Garmerel.Native.Crossplatform.Cloud.CloudDelegate.OnFinish -= OnCloudFinishLoad;
		WindowsManager.instance.HideLoading();
		SceneManager.instance.ShowMap();
	}
}

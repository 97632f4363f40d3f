/*
 * Sets up the start-screen visuals and music. Awake activates the portrait or landscape background
 * for the current orientation and loads the Russian logo when the system language is "ru",
 * otherwise the English one. Start removes the level music and starts the looped map theme only if
 * no "map" music is registered, so it is not restarted. UpdateOrientation swaps the background and
 * the two UI roots.
 */
using UnityEngine;
using Garmerel;
using Garmerel.Log;
using ZalmeNex;

public class StartUI : BaseUI
{
	[SerializeField] private UITexture back_h;
	[SerializeField] private UITexture back_v;
	
	[SerializeField] private UITexture title;

	[SerializeField] private GameObject landscapeUI;
	[SerializeField] private GameObject portraitUI;
	
	/// <summary>
	/// The background currently in use, either back_v or back_h. It is set in SetLanguage before
	/// any orientation update touches it.
	/// </summary>
	private UITexture back;
	
	protected override void Awake()
	{
		base.Awake();
		
		SetLanguage();
	}
	
	private void SetLanguage()
	{
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			back = back_v;
		}
		else
		{
			back = back_h;
		}
		
		back.gameObject.SetActive(true);
		
		title.mainTexture = Resources.Load<Texture>(Main.GetApplicationSystemLanguage() == "ru" ? "Textures/logo_rus" : "Textures/logo_eng");
	}
	
	protected override void Start()
	{
		base.Start();
		
		AudioManager.instance.RemoveMusic("level");
	
		if (!AudioManager.instance.HasMusic("map"))
		{
			GameObject item = AudioManager.instance.PlayLooped("game_theme_1_1", true, AudioManager.instance.gameObject);
			AudioManager.instance.AddMusic("map", item);
		}
	}

	protected override void UpdateOrientation(ScreenOrientation newOrientation)
	{
		base.UpdateOrientation(newOrientation);

		// The previous background is hidden before `back` is reassigned, so only one background is
		// active at a time.
		back.gameObject.SetActive(false);
		
		if (newOrientation == ScreenOrientation.Portrait || newOrientation == ScreenOrientation.PortraitUpsideDown)
		{
			back = back_v;
			landscapeUI.SetActive(false);
			portraitUI.SetActive(true);
		}
		else
		{
			back = back_h;
			landscapeUI.SetActive(true);
			portraitUI.SetActive(false);
		}
		
		back.gameObject.SetActive(true);
	}
}

/*
 * Switches between the game's Unity scenes behind a splash overlay and forwards screen rotations
 * to listeners. ShowScene shows the splash, closes open windows and records the target scene right
 * away, so `scene` names the destination before loading ends. Its ProcessSceneLoad coroutine then
 * waits, loads the level asynchronously, calls HideSplash and raises OnSceneChange. The ShowX
 * methods store static data on the destination scene classes before calling ShowScene. Update
 * compares the screen orientation on each frame, and a change notifies onScreenOrientationChange
 * after a delay. HUD show and hide events toggle the loading overlay and the map's touch controls
 * based on the current scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Garmerel;
using Garmerel.Log;
using ZalmeNex;
using static Game.Delegates.Shared;

public class SceneManager : MonoBehaviour
{
	/// <summary>
	/// DispatchChangeOrientation sets this to true as soon as it starts.
	/// </summary>
	public static bool OnChanging = false;
	/// <summary>
	/// Holds the last orientation Update saw, so each rotation is detected once.
	/// </summary>
	private ScreenOrientation screenOrientation;

	public delegate void ScreenOrientationChangeDelegate(ScreenOrientation newOrientation);
	/// <summary>
	/// A plain delegate field rather than an event, so SplashController and others attach with +=
	/// and detach with -=. It is invoked only at the end of DispatchChangeOrientation.
	/// </summary>
	public ScreenOrientationChangeDelegate onScreenOrientationChange;

	public enum scenes
	{
		Undefined,
		StartScene,
		LevelScene,
		MapScene,
		MarketScene,
		LoadScene,
		TalesScene,
		MessageScene,
		BankScene,
		BonusScene,
		FriendsScene
	}

	/// <summary>
	/// Awake sets this to LoadScene. ShowScene overwrites it before the asynchronous load
	/// completes.
	/// </summary>
	public SceneManager.scenes scene
	{
		get;
		private set;
	}

	/// <summary>
	/// Assigned in Awake, so the most recently awakened SceneManager wins.
	/// </summary>
	public static SceneManager instance
	{
		get;
		private set;
	}

	public event VoidDelegate OnSceneChange;
	public event Action OnSplashRemoved;

	/// <summary>
	/// The instantiated Splash prefab. It is null while no splash exists, and Unity's null
	/// comparison also treats it as null once RemoveSplash destroys it.
	/// </summary>
	private GameObject splash;

	public tk2dCamera mainCamera;

	private UICamera _nguiCamera;
	/// <summary>
	/// Looks up the object named "Camera" on first use and caches its UICamera for later calls.
	/// </summary>
	public UICamera NguiCamera
	{
		get
		{
			if (_nguiCamera == null)
				_nguiCamera = GameObject.Find("Camera").GetComponent<UICamera>();
			return _nguiCamera;
		}
	}

	private void Awake()
	{
		instance = this;
		scene = SceneManager.scenes.LoadScene;
	}

	private void Start()
	{
		screenOrientation = Screen.orientation;

		// Start runs after Awake, so `instance` is already this object when the HUD handlers are
		// attached.
		HUDDelegate.Instance.OnShowEvent += instance.LockScreenWhenHudOpen;
		HUDDelegate.Instance.OnHideEvent += instance.UnlockScreenWhenHudClose;
	}

	/// <summary>
	/// Runs when a HUD opens. It shows the loading overlay everywhere except the level scene. On
	/// the map scene it also turns off the static touch flags and the camera's zoom and move
	/// components.
	/// </summary>
	private void LockScreenWhenHudOpen()
	{
		if (WindowsManager.instance == null)
			return;
		
		if(!IsLevelScene())
			WindowsManager.instance.ShowLoading();

		if (IsMapScene())
		{
			TouchZoom.touchAvailable = false;
			TouchMove.touchAvailable = false;
			TouchControlsSetActive(false);
		}
	}

	private void UnlockScreenWhenHudClose()
	{
		if (WindowsManager.instance == null)
			return;
		
		// The loading overlay is hidden in every scene, including the level scene where
		// LockScreenWhenHudOpen never showed it.
		WindowsManager.instance.HideLoading();

		if (IsMapScene())
		{
			TouchZoom.touchAvailable = true;
			TouchMove.touchAvailable = true;
			TouchControlsSetActive(true);
		}
	}

	private void Update()
	{
		if (Screen.orientation != screenOrientation)
		{
			// The stored value is updated before the coroutine starts, so the next frame does not
			// dispatch the same rotation again.
			screenOrientation = Screen.orientation;
			StartCoroutine(DispatchChangeOrientation());
		}
	}

	/// <summary>
	/// Waits for ten end-of-frame points before calling listeners. It passes the field's value at
	/// that moment, so two rotations inside the wait make both coroutines report the latest
	/// orientation.
	/// </summary>
	private IEnumerator DispatchChangeOrientation()
	{
		OnChanging = true;
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();


		if (onScreenOrientationChange != null)
			onScreenOrientationChange(screenOrientation);
	}

	public void ShowScene(SceneManager.scenes newScene)
	{
		ShowSplash();
		WindowsManager.instance.RemoveAllWindow();

		// `scene` still holds the scene being left here, so ContentHelper is cleared only when
		// leaving a level.
		if (scene == SceneManager.scenes.LevelScene)
		{
			ContentHelper.instance.Clear();
		}

		// The coroutine is started by name with the scene name string, so each enum member must
		// match a scene name in the build. `scene` is updated only after the check above has used
		// the old value.
		StartCoroutine("ProcessSceneLoad", newScene.ToString());
		scene = newScene;
	}

	private IEnumerator ProcessSceneLoad(string sceneName)
	{
		// animation delay
		yield return new WaitForSeconds(0.5f);

		// Application.LoadLevelAsync replaces the current scene. Yielding the operation suspends
		// the coroutine until loading is done.
		AsyncOperation loadingProcess = Application.LoadLevelAsync(sceneName);
		yield return loadingProcess;

		// HideSplash still keeps the splash up when DLCManager.hasErrorDownloadBundle is true.
		HideSplash();

		if (OnSceneChange != null)
			OnSceneChange();
	}

	// Show start scene
	public void ShowStart()
	{
		ShowScene(SceneManager.scenes.StartScene);
	}

	// Show level scene
	public void ShowLevel(LevelLibItem level, List<int> startBoosts)
	{
		// A null boost list becomes an empty list, so LevelScene always receives a list.
		if (startBoosts == null)
			startBoosts = new List<int>();

		if (level != null)
		{
			LevelScene.levelLib = level;
			LevelScene.startBoosts = startBoosts;
			ShowScene(SceneManager.scenes.LevelScene);
		}
		else
		{
			throw new Exception("Level not found!");
		} 
	}

	// default show map
	public void ShowMap()
	{
		// First redirect: with a network connection, a synchronized account, a virality count
		// above zero and no message shown yet, the message scene opens once instead of the map.
		if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable() && SettingsManager.IsSynchronized && UserData.instance.ViralityCount > 0 && Main.messageShowCount == 0)
		{
			Main.messageShowCount++;
			instance.ShowMessage();
			return;
		}

		// Second redirect: a player at level 1 who has not seen the tutorial is sent straight into
		// level 1. The tutorial flag is set even if that level is not found and nothing loads.
		if (!UserData.instance.isShowTutorial && UserData.instance.levelStatistics.currentLevel == 1)
		{	
			UserData.instance.isShowTutorial = true;
			LevelLibItem item = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, 1);
			if (item == null)
				return;
			ShowLevel(item, null);
			return;
		}
		
		// After this line the flag makes HideSplash skip automatic removal for this load. The
		// splash then stays until the flag is cleared and HideSplash runs again, as TalesUI.Start
		// does.
		DLCManager.hasErrorDownloadBundle = true;
		
		// zone construction
		LevelLibItem under = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, Controls.instance.underConstructionTriggerLevel - 1);

		// Zone selection: start from the saved current zone, and prefer lastTale when it is
		// nonzero and higher. For example, current zone 3 with lastTale 5 selects zone 5. Once the
		// unlocked level id reaches the level before the under-construction trigger, that level's
		// zone wins.
		MapScene.currentZoneID = UserData.instance.levelStatistics.currentZoneID;

		if (UserData.instance.lastTale != 0 && UserData.instance.lastTale > UserData.instance.levelStatistics.currentZoneID)
			MapScene.currentZoneID = UserData.instance.lastTale;
		
		if (UserData.instance.CurrentUnlockedLevel.id >= under.id)
		{
			MapScene.currentZoneID = ZoneLibrary.instance.GetItemByLevel(under.id).id;
		}
		
		// lastTale is kept equal to the zone that is about to be shown.
		if (UserData.instance.lastTale != MapScene.currentZoneID)
			UserData.instance.lastTale = MapScene.currentZoneID;

		ShowScene(SceneManager.scenes.MapScene);
	}

	/// <summary>
	/// Opens a specific zone and skips the message and tutorial redirects. It also clears the
	/// current integration with an empty name.
	/// </summary>
	public void ShowMap(int zoneID)
	{
		DLCManager.hasErrorDownloadBundle = true;
		
		MapScene.currentZoneID = zoneID;
		
		if (UserData.instance.lastTale != MapScene.currentZoneID)
			UserData.instance.lastTale = zoneID;

		IntegrationsManager manager = IntegrationsManager.Instance;
		
		if (manager != null)
			manager.SetCurrentIntegration(string.Empty);
		
		ShowScene(SceneManager.scenes.MapScene);
	}

	public void ShowFriends()
	{
		// ShowScene calls ShowSplash again, and that second call does nothing because the splash
		// already exists.
		ShowSplash();
		ShowScene(SceneManager.scenes.FriendsScene);
	}

	public void ShowTales()
	{
		ShowScene(SceneManager.scenes.TalesScene);
	}

	public void ShowMessage()
	{
		ShowScene(SceneManager.scenes.MessageScene);
	}

	public void ShowBank()
	{
		ShowScene(SceneManager.scenes.BankScene);
	}

	public void ShowBonus(Action onCloseAction = null)
	{
		BonusUI.onCloseAction = onCloseAction;
		ShowScene(SceneManager.scenes.BonusScene);
	}

	public void ShowDailyBonus()
	{
	}

	/// <summary>
	/// Creates the splash at most once. Repeated calls reuse the existing instance until
	/// RemoveSplash destroys it.
	/// </summary>
	public void ShowSplash()
	{
		if(splash == null)
			splash = PrefabHelper.InstantiatePrefab("Splash");
	}

	public bool SplashVisible()
	{
		if (splash != null)
		{
			// The splash counts as visible only while its TweenAlpha alpha is above 0.7.
			return splash.GetComponent<TweenAlpha>().alpha > 0.7f;
		}
		return false;
	}

	public void HideSplash()
	{
		// The DLC error flag is copied into the static noneAutoHide, and while it is true the
		// splash is not removed.
		noneAutoHide = DLCManager.hasErrorDownloadBundle;
		if (splash != null && noneAutoHide == false)
		{
			StartCoroutine(RemoveSplash());
		}
	}

	/// <summary>
	/// Waits 0.5 s, plays the fade-out backwards, waits 0.2 s for the fade, destroys the splash,
	/// then waits three frames before raising OnSplashRemoved.
	/// </summary>
	private IEnumerator RemoveSplash()
	{
		yield return new WaitForSeconds(0.5f);

		if (splash != null)
			splash.GetComponent<TweenAlpha>().PlayReverse();

		yield return new WaitForSeconds(0.2f);
		Destroy(splash);

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		if (OnSplashRemoved != null)
			OnSplashRemoved();
	}

	public static bool noneAutoHide;

	public bool IsStartScene()
	{
		return scene == SceneManager.scenes.StartScene;
	}

	public bool IsLoadScene()
	{
		return scene == SceneManager.scenes.LoadScene;
	}

	public bool IsLevelScene()
	{
		return scene == SceneManager.scenes.LevelScene;
	}

	public bool IsMapScene()
	{
		return scene == SceneManager.scenes.MapScene;
	}

	/// <summary>
	/// Upscale factor of the tk2d camera: target height divided by native height when the target is
	/// taller, otherwise 1. For example, target 1536 over native 768 gives 2, and target 640 gives
	/// 1.
	/// </summary>
	public float ratio { get { return mainCamera.TargetResolution.y > mainCamera.NativeResolution.y ? mainCamera.TargetResolution.y / mainCamera.NativeResolution.y : 1; } }

	/// <summary>
	/// Toggles the zoom and move components only when a main camera is assigned. Both components
	/// must be present on that camera.
	/// </summary>
	public void TouchControlsSetActive(bool active)
	{
		if (mainCamera)
		{
			mainCamera.GetComponent<TouchZoom>().enabled = active;
			mainCamera.GetComponent<TouchMove>().enabled = active;
		}
	}

	/// <summary>
	/// Reports only TouchZoom's enabled state, treating it as the state of both touch controls.
	/// </summary>
	public bool GetTouchControlStatus()
	{
		return mainCamera.GetComponent<TouchZoom>().enabled;
	}
}

/*
 * Help window for one tutorial scenario. Load stores a completion callback and attaches the cat
 * animation. It then fills the text and picture for the scenario that TutorialController maps from
 * the given id, and opens the window. The OK and close buttons both close it on press. OnClosed
 * then runs the stored callback.
 */
using System;
using UnityEngine;

public class TutorialHelpWindowController : WindowController
{
	[SerializeField]
	private GameObject closeBtn;

	[SerializeField]
	private GameObject OKBtn;

	[SerializeField]
	private UILabel description;

	[SerializeField]
	private UITexture texture;

	[SerializeField]
	private GameObject catPlace;

	[SerializeField]
	private GameObject tutorialCat;

	private System.Action callback;

	/// <summary>
	/// The handlers ignore the release event, because onPress fires on both press and release.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		UIEventListener.Get(OKBtn).onPress += OnOkClick;
		UIEventListener.Get(closeBtn).onPress += OnCloseClick;
	}

	public void Load(int scenarioId, Action callback)
	{
		this.callback = callback;
		LoadCat();
		// INTRODUCE, and any scenario not listed, leave the text and texture as they were before.
		// Texture numbers don't follow case order: CBOMB uses help_04 and BOMB_AND_LINE uses
		// help_05.
		switch(TutorialController.instance.GetScenarioByLevelID(scenarioId))
		{
		case TutorialController.Scenarios.INTRODUCE:
		{
			break;
		}
		case TutorialController.Scenarios.MATCH3:
		{
			description.text = LocaleManager.instance.GetItem("match-three");
			texture.mainTexture = Resources.Load<Texture>("Tutorial/help_01");
			break;
		}
		case TutorialController.Scenarios.BOMB:
		{
			description.text = LocaleManager.instance.GetItem("bomb");
			texture.mainTexture = Resources.Load<Texture>("Tutorial/help_02");
			break;
		}
		case TutorialController.Scenarios.LINE:
		{
			description.text = LocaleManager.instance.GetItem("line");
			texture.mainTexture = Resources.Load<Texture>("Tutorial/help_03");
			break;
		}
		case TutorialController.Scenarios.BOMB_AND_LINE:
		{
			description.text = LocaleManager.instance.GetItem("bomb-and-line");
			texture.mainTexture = Resources.Load<Texture>("Tutorial/help_05");
			break;
		}
		case TutorialController.Scenarios.CBOMB:
		{
			description.text = LocaleManager.instance.GetItem("color-bomb");
			texture.mainTexture = Resources.Load<Texture>("Tutorial/help_04");
			break;
		}
		case TutorialController.Scenarios.SHELL:
		{
			description.text = LocaleManager.instance.GetItem("shell");
			texture.mainTexture = Resources.Load<Texture>("Tutorial/help_06");
			break;
		}
		case TutorialController.Scenarios.BOOST_WHIP:
		{
			description.text = LocaleManager.instance.GetItem("whip");
			texture.mainTexture = Resources.Load<Texture>("Tutorial/help_07");
			break;
		}
		}
		Open(true);
	}

	private void LoadCat()
	{
		MovieClipController component = tutorialCat.GetComponent<MovieClipController>();
		MovieClipRoot movieClip = component.GetMovieClip("cat", 1, "Windows");
		// Setting parent keeps world placement, so local position and scale are reset to sit the
		// clip exactly on catPlace.
		movieClip.transform.parent = catPlace.transform;
		movieClip.transform.localPosition = Vector3.zero;
		movieClip.transform.localScale = Vector3.one;
	}

	private void OnOkClick(GameObject btn, bool isPressed)
	{
		if (isPressed)
		{
			Close(false);
		}
	}

	private void OnCloseClick(GameObject btn, bool isPressed)
	{
		if (isPressed)
		{
			Close(false);
		}
	}

	/// <summary>
	/// Runs after the base close handling. The callback stays stored, so it fires on every later
	/// close until Load replaces it.
	/// </summary>
	protected override void OnClosed()
	{
		base.OnClosed();
		if (callback != null)
		{
			callback();
		}
	}
}

/*
 * Drives one boost button. Load stores the boost's library data and click handler, sets the icon
 * sprite, and shows either the player's owned count or a plus marker when none are owned. Clicks
 * are forwarded to the handler that Load received. The selected look is a swap of the button's
 * normal sprite, and an optional stick controller is loaded with the same boost id.
 */
using UnityEngine;

public class BoostItemController : MonoBehaviour
{
	[SerializeField]
	private UILabel countLabel;

	[SerializeField]
	protected UISprite icon;

	public event System.Action<BoostItemController> clickCallback;
	public BoostLibItem boostData {get; private set;}

	/// <summary>
	/// Owned amount read from UserData by UpdateCount; 0 when UserData has no entry for the id.
	/// </summary>
	public int playerCount = 0;

	public UILabel CountLabel
	{
		get { return countLabel; }
	}

	[SerializeField]
	public GameObject plus;
	[SerializeField]
	public GameObject afterPlus;
	[SerializeField]
	public UIWidget plusWidget;
	[SerializeField]
	public UIWidget afterPlusWidget;

	[SerializeField]
	private BoostStickController boostStick;

	public BoostStickController BoostStick
	{
		get { return boostStick; }
	}

	[SerializeField]
	private bool isBoostLevel;

	public UIWidget[] widgets;

	/// <summary>
	/// Tints every widget in the array, then resets the button's idle color to white.
	/// </summary>
	public void SetColor(Color color)
	{
		System.Array.ForEach(widgets, f => f.color = color);
		GetComponent<UIButton>().defaultColor = Color.white;
	}

	public void Load(BoostLibItem data, System.Action<BoostItemController> clickCallback)
	{
		boostData = data;
		this.clickCallback = clickCallback;
		LoadIcon();
		UpdateCount();
	
		if (boostStick != null)
		{
			boostStick.Load(data.id);
		}	
	}

	private void LoadIcon()
	{
		icon.spriteName = boostData.getSpriteName ();
	}

	public virtual void UpdateCount()
	{
		// A missing id counts as none owned: for example, no entry gives playerCount 0, which
		// hides the count label and shows the plus marker.
		playerCount = UserData.instance.boosts.ContainsKey(boostData.id) 
			? UserData.instance.boosts[boostData.id] : 0;
		
		if (playerCount == 0)
		{
			countLabel.gameObject.SetActive(false);
			plus.SetActive(true);
		}
		else
		{
			countLabel.text = playerCount.ToString();
			countLabel.gameObject.SetActive(true);
			plus.SetActive(false);
		}
	}

	/// <summary>
	/// Forces the none-owned look regardless of UserData: the label and its parent are hidden, and
	/// plus and afterPlus are shown with afterPlus drawn above it (depth 600 over 500).
	/// </summary>
	public void SetupForTutorial()
	{
		countLabel.gameObject.SetActive(false);
		countLabel.transform.parent.gameObject.SetActive(false);
		{
			plus.SetActive(true);
			afterPlus.SetActive(true);
			afterPlusWidget.depth = 600;
			plusWidget.depth = 500;
		}
		playerCount = 0;
	}

	/// <summary>
	/// NGUI click message; does nothing until Load has supplied a handler.
	/// </summary>
	private void OnClick()
	{
		if (clickCallback != null)
		{
			clickCallback(this);
		}
	}

	public void SetActive(bool isActive)
	{
		UIButton button = GetComponent<UIButton>();
		if (isActive)
			button.normalSprite = "btn01_02_over";
		else
			button.normalSprite = "btn01_02";
	}
}

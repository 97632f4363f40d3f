/*
 * Builds and lays out the in-level boosts bar. It creates one BoostItemController per owned boost
 * id, other than the magic wave id, that passes the type, purchase and level-condition filters,
 * places them in an NGUI grid and scales the panel to the screen. It listens to UserData count
 * changes to refresh labels, to the play panel's interaction lock to toggle item colliders, and to
 * scroll stops to toggle two arrow buttons. Clicking an item selects it, then passes it to the
 * play panel, asks to buy it, or opens the market. A static list keeps the largest item set seen
 * until the panel is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class BoostsPanelController : MonoBehaviour
{
	/// <summary>
	/// Reference heights the panel is fitted to: fewer than 7 boost ids use 735, and 7 or more use
	/// 855.
	/// </summary>
	private const float
		SIX_OR_LESS_BOOSTS_MAX_SIZE = 735f,
		SEVEN_BOOSTS_MAX_SIZE = 855f;

	private const string
		ARROR_DIS = "btn_05_dis",
		ARROR = "btn_05_up";

	[SerializeField]
	private UIRoot
		uiRoot;
	[SerializeField]
	private Transform
		scaledByScreenPanelTransform;
	[SerializeField]
	private Transform
		boostsPanelAnchorTransform;
	[SerializeField]
	private UIGrid
		grid;
	[SerializeField]
	private bool
		isLandscape;
	[SerializeField]
	private GameObject
		boostPrefab;
	[SerializeField]
	private UIScrollView
		_scroll;
	[SerializeField]
	private GameObject
		_rightTopBtn;
    [SerializeField]
    private GameObject
        _leftBottomBtn;

	/// <summary>
	/// Static, so it outlives a single panel component. UpdateArrors only replaces it with a larger
	/// list, and OnDestroy clears it. InstantiateBoost treats ids found here as already shown and
	/// lets them bypass the purchase and condition filters.
	/// </summary>
	private static List<BoostItemController>
		_staticBoostsObjects = new List<BoostItemController>();
	/// <summary>
	/// Ids handed to Initialize, before InstantiateBoost filters them; IsBoostsCountChange compares
	/// its size with the UserData key count.
	/// </summary>
	private List<int>
		boostsData;
	private BoostItemController
		currentBoost;


    public List<BoostItemController> BoostsObjects
    {
        get { return boostsObjects; }
    }
	
	public List<BoostItemController>
		boostsObjects;

	private SpringPanel
		_springPanel;
	
	/// <summary>
	/// Items must be built before UpdateItems and UpdateArrors walk boostsObjects. The lock handler
	/// is assigned rather than added, so it replaces any earlier delegate; it disables item
	/// colliders while the lock count is above zero.
	/// </summary>
	void Awake()
	{
		CreateBoosts();
		UserData.instance.onBoostCountChange += UpdateItems;
		UpdateItems();
		PlayPanel.instance.interationLockCountChange =
			delegate(int count)
			{
				SetEnabled(count <= 0);
			};

		// Both arrow buttons are hidden outright on the level whose dotID is 1.
		_rightTopBtn.SetActive(LevelScene.levelData.levelLib.dotID != 1);
		_leftBottomBtn.SetActive(LevelScene.levelData.levelLib.dotID != 1);
		
		UIEventListener.Get(_rightTopBtn).onPress += RighTopClick;
		UIEventListener.Get(_leftBottomBtn).onPress += LeftBottomClick;
		
		UpdateArrors();
	}

	/// <summary>
	/// With 6 or fewer items, scrolling and both arrows are off. With more, scrolling is on and the
	/// bottom arrow is enabled, while the top arrow is enabled only in portrait. Each call
	/// subscribes MovementFinished to onStoppedMoving again.
	/// </summary>
	private void UpdateArrors()
	{
		// The list only grows: for example, 8 items followed by 5 keeps the 8-entry list, so
		// scrolling and arrows stay on.
		if (_staticBoostsObjects.Count < boostsObjects.Count)
		{
			_staticBoostsObjects = new List<BoostItemController>(boostsObjects);
		}
		
		if (_staticBoostsObjects.Count <= 6)
		{
			_scroll.enabled = false;
			
			EnableArror(_rightTopBtn, false);
			EnableArror(_leftBottomBtn, false);
		}
		else
		{
			_scroll.enabled = true;
			
			if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
			{
				EnableArror(_rightTopBtn, true);
			}

			EnableArror(_leftBottomBtn, true);
		}
		
		_scroll.onStoppedMoving += MovementFinished;
		
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
		}
		else
		{
			EnableArror(_rightTopBtn, false);
		}
	}
	
	/// <summary>
	/// Sets the arrows from where the scroll spring is heading. The SpringPanel is fetched lazily,
	/// and nothing happens until one exists. If the parent is within 5 units of the spring target
	/// on the checked axis (x in portrait, y otherwise), a negative target leaves only the bottom
	/// arrow on, a positive target only the top, and a zero target changes nothing. Farther away,
	/// both arrows are on. Example: portrait, target.x -120 and parent x -118 turns top off and
	/// bottom on.
	/// </summary>
	private void MovementFinished()
	{
		if (_springPanel == null)
		{
			_springPanel = _scroll.gameObject.GetComponent<SpringPanel>();
		}
		
		if (_springPanel != null)
		{
			if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
			{
				Debug.Log("_springPanel.target: " +_springPanel.target);
				Debug.Log("transform.parent.localPosition: " +transform.parent.localPosition);
				
				if (Math.Abs(transform.parent.localPosition.x - _springPanel.target.x) < 5)
				{
					if (_springPanel.target.x < 0)
					{
						EnableArror(_rightTopBtn, false);
						EnableArror(_leftBottomBtn, true);
					}
					else if (_springPanel.target.x > 0)
					{
						EnableArror(_rightTopBtn, true);
						EnableArror(_leftBottomBtn, false);
					}
				}
				else
				{
					EnableArror(_rightTopBtn, true);
					EnableArror(_leftBottomBtn, true);
				}
			}
			else
			{
				if (Math.Abs(transform.parent.localPosition.y - _springPanel.target.y) < 5)
				{
					if (_springPanel.target.y < 0)
					{
						EnableArror(_rightTopBtn, false);
						EnableArror(_leftBottomBtn, true);
					}
					else if (_springPanel.target.y > 0)
					{
						EnableArror(_rightTopBtn, true);
						EnableArror(_leftBottomBtn, false);
					}
				}
				else
				{
					EnableArror(_rightTopBtn, true);
					EnableArror(_leftBottomBtn, true);
				}
			}
		}
	}
	
	/// <summary>
	/// Rebuilds only when the owned-id count differs from what was last built. It always refreshes
	/// arrow state and restores the selection after the frame ends.
	/// </summary>
	private void OnEnable()
	{
		if (IsBoostsCountChange())
		{
			CreateBoosts();
			UpdateArrors();
		}
		MovementFinished();
		StartCoroutine(SetActiveBoost());
	}

	private void LeftBottomClick(GameObject btn, bool isPressed)
	{
		if (isPressed)
			Scroll(-1);
	}

	private void RighTopClick(GameObject btn, bool isPressed)
	{
		if (isPressed)
			Scroll(1);
	}

	private void Scroll(float delta)
	{
		_scroll.Scroll(delta);
	}

	/// <summary>
	/// Hiding the panel deselects every item and hides its stick.
	/// </summary>
	private void OnDisable()
	{
		UnactiveAll();
	}

	/// <summary>
	/// Empties the list without destroying grid children; InstantiateBoost first looks for a child
	/// named boost_&lt;id&gt; under this object before adding a new one to the grid.
	/// </summary>
	private void CreateBoosts()
	{
		boostsObjects.Clear();
		List<int> newBoosts = new List<int>();
		foreach (int id in UserData.instance.boosts.Keys)
		{
			// The magic wave id never gets a button in this bar.
			if (id != BoostLibrary.ID_MAGIC_WAVE)
			{
				newBoosts.Add(id);
			}
		}
		
		Initialize(newBoosts);
	}
	
	private bool IsBoostsCountChange()
	{
		return !(boostsData.Count == UserData.instance.boosts.Keys.Count);
	}

	/// <summary>
	/// Waits for the end of the frame so rebuilt items exist. It then replaces PlayPanel's
	/// remembered active boost with this panel's item of the same id (null if there is none),
	/// highlights it and shows its stick.
	/// </summary>
	private IEnumerator SetActiveBoost()
	{
		yield return new WaitForEndOfFrame();
		
		if (PlayPanel.instance.ActiveBoost != null)
		{
			PlayPanel.instance.ActiveBoost = FindBoostItem(PlayPanel.instance.ActiveBoost.boostData.id);
			if (PlayPanel.instance.ActiveBoost != null)
			{
				PlayPanel.instance.ActiveBoost.SetActive(true);
				PlayPanel.instance.ActiveBoost.BoostStick.TryShow();
			}
		}
		
		grid.Reposition();
		StartCoroutine(ResizeBoostPanel());
	}
	
	public BoostItemController FindBoostItem(int boostId)
	{
		return boostsObjects.Find(i => i.boostData.id == boostId);
	}

	public void SetColor(Color color)
	{
		foreach (BoostItemController boost in boostsObjects)
		{
			boost.SetColor(color);
		}
	}

	private void OnDestroy()
	{
		_staticBoostsObjects.Clear();
		UserData.instance.onBoostCountChange -= UpdateItems;
	}

	/// <summary>
	/// Every id goes to InstantiateBoost, which may skip it, so boostsData can hold more ids than
	/// boostsObjects.
	/// </summary>
	private void Initialize(List<int> boostsData)
	{
		this.boostsData = new List<int>(boostsData);

		if (boostsData != null)
		{
			InstantiateBoosts();
		}

		grid.Reposition();
		StartCoroutine(ResizeBoostPanel());
	}

	/// <summary>
	/// Waits the end of frame and resizes boosts panel relative to current boosts count to fits it to screen height
	/// </summary>
	/// <returns>The boost panel.</returns>
	private IEnumerator ResizeBoostPanel()
	{
		yield return new WaitForEndOfFrame();

		// The choice uses boostsData, the unfiltered id count, not the number of buttons shown.
		float maxBoostsPanelSize = boostsData.Count < 7 ? SIX_OR_LESS_BOOSTS_MAX_SIZE : SEVEN_BOOSTS_MAX_SIZE;
		// In landscape the scale is activeHeight / max / parent scale.x, for example 1536 / 735 /
		// 1 ≈ 2.09. Otherwise the screen width is converted to UI units, width * activeHeight /
		// height: for example 1080 * 1536 / 1920 = 864, and 864 / 855 ≈ 1.01 with 7 or more ids.
		boostsPanelAnchorTransform.localScale = isLandscape ? Vector3.one * uiRoot.activeHeight / maxBoostsPanelSize / scaledByScreenPanelTransform.localScale.x : Vector3.one * (Screen.width * ((float)uiRoot.activeHeight / (float)Screen.height)) / maxBoostsPanelSize / scaledByScreenPanelTransform.localScale.x;
	}

	private void InstantiateBoosts()
	{
		foreach (var boostData in boostsData)
		{
			InstantiateBoost(boostData);
		}
	}

	/// <summary>
	/// A disabled arrow loses its collider and shows the disabled sprite on the child named Arror
	/// and in the button's normal and pressed states.
	/// </summary>
	private void EnableArror(GameObject btn, bool isEnable)
	{
		btn.GetComponent<BoxCollider>().enabled = isEnable;
		UISprite arror = btn.transform.Find("Arror").GetComponent<UISprite>();
		arror.spriteName = isEnable ? ARROR : ARROR_DIS;

		UIButton arrorHover = btn.GetComponent<UIButton>();
		arrorHover.normalSprite = isEnable ? ARROR : ARROR_DIS;
		arrorHover.pressedSprite = isEnable ? ARROR : ARROR_DIS;
	}

	/// <summary>
	/// Skips any boost whose type is not action. For ids not already in the static list, it also
	/// skips level-buy-forbidden boosts the player owns none of, and condition boosts the current
	/// level does not list. Ids already in the static list keep their button under the last two
	/// rules.
	/// </summary>
	private void InstantiateBoost(int boostData)
	{
		BoostLibItem boost = BoostLibrary.instance.GetItem(boostData);
		BoostItemController itemsOnScene = _staticBoostsObjects.Find(b => b.boostData.id == boostData);

		if (boost.type != "action" || (
			itemsOnScene == null && boost.isLevelBuyForbiden && UserData.instance.boosts[boostData] == 0))
		{
			return;
		}

		//Condition add
		if (boost.isCondition && itemsOnScene == null)
		{
			if (!LevelScene.levelLib.boostsByCondition.Contains(boost.id))
			{
				return;
			}
		}

		Transform boostInstanceTransform = gameObject.transform.Find("boost_" + boostData);
		GameObject boostInstance = null;
		if (boostInstanceTransform)
		{
			boostInstance = boostInstanceTransform.gameObject;
		}
		else
		{
			boostInstance = NGUITools.AddChild(grid.gameObject, boostPrefab);
		}

		boostInstance.name = "boost_" + boostData;
		BoostItemController boostController = boostInstance.GetComponent<BoostItemController>();
		boostController.Load(boost, OnBoostClick);

			boostsObjects.Add(boostController);
	}

	/// <summary>
	/// Ignored while PlayPanel disallows interaction. Clicking the selected item again deselects
	/// everything and stops. Otherwise the item is highlighted and becomes current. Owned boosts go
	/// to PlayPanel; unowned ones open the buy prompt, or the market with UpdateBoostPanel as its
	/// callback when buying in a level is forbidden.
	/// </summary>
	private void OnBoostClick(BoostItemController item)
	{
		if (!PlayPanel.instance.interactionAllowed)
		{
			return;
		}
		PlayPanel.instance.ResetActiveBoost();
		//  нажатие на уже выбранный бонус
		BoostItemController beforeCurrent = currentBoost;
		UnactiveAll();
		
		if (beforeCurrent == item)
		{
			currentBoost = null;
			return;
		}
		
		currentBoost = beforeCurrent;
		item.SetActive(true);
		currentBoost = item;
		if (item.playerCount > 0)
		{
			PlayPanel.instance.OnBoostClick(item);
		}
		else
		{
			if (!item.boostData.isLevelBuyForbiden)
			{
				WindowsManager.instance.ShowAskBoost(item);
			}
			else
			{
                WindowsManager.instance.ShowMarket(4, UpdateBoostPanel);
			}
		}
	}
	
	private void UpdateBoostPanel()
	{
		UnactiveAll();
		CreateBoosts ();
		UpdateArrors ();
	}

	/// <summary>
	/// Every item is expected to have a BoostStick; the current selection is cleared as well.
	/// </summary>
	public void UnactiveAll()
	{
		foreach (BoostItemController boost in boostsObjects)
		{
			boost.SetActive(false);
			boost.BoostStick.Hide();
		}
		
		currentBoost = null;
	}

	/// <summary>
	/// Unity's == null also matches destroyed items, so they are skipped.
	/// </summary>
	public void SetEnabled(bool isEnabled)
	{
		foreach (BoostItemController boost in boostsObjects)
		{
			if (boost != null)
			{
				boost.gameObject.GetComponent<Collider>().enabled = isEnabled;
			}
		}
	}

	/// <summary>
	/// Runs on UserData boost count changes; it refreshes labels only and never adds or removes
	/// buttons.
	/// </summary>
	private void UpdateItems()
	{
		foreach (BoostItemController boost in boostsObjects)
		{
			boost.UpdateCount();
		}
	}
}

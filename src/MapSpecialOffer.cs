/*
 * Map button for a sale offer, visible only while a sale is available and the sale manager asks to
 * show it. Its countdown label is fed by the manager's timer events. Subscriptions exist only
 * between OnEnable and OnDisable, so a hidden button gets no updates.
 */
using UnityEngine;
using ZalmeNex;

public class MapSpecialOffer : MonoBehaviour
{
	[SerializeField]
	private UILabel _timer;

	private void Awake()
	{
		gameObject.SetActive(TargetLibrary.instance.IsAnySaleAvailable() && SaleManager.Instance.NeedShow());
	}

	private void Start()
	{
		UIEventListener.Get(gameObject).onClick += OnOfferClick;
		OnOfferUpdate();
	}

	private void OnOfferClick(GameObject btn)
	{
		NetworkChecker.CheckConnection(ShowOfferWindow);
	}

	private void ShowOfferWindow()
	{
		gameObject.SetActive(false);
		// The offer window's callback decides whether the button reappears once the offer closes.
		WindowsManager.instance.ShowOffer((isShow) => { gameObject.SetActive(isShow); });
	}

	private void OnOfferStateChange()
	{
		this.gameObject.SetActive(SaleManager.Instance.NeedShow());
	}

	private void OnOfferUpdate()
	{
		_timer.text = SaleManager.Instance.OfferController.CalculateTimeLeft().SecondsToTime(false, true, true);
	}

	private void OnEnable()
	{
		SaleManager.Instance.onOfferTimeUpdate += OnOfferUpdate;
		SaleManager.Instance.onOfferStateChange += OnOfferStateChange;
	}
	
	private void OnDisable()
	{
		SaleManager.Instance.onOfferTimeUpdate -= OnOfferUpdate;
		SaleManager.Instance.onOfferStateChange -= OnOfferStateChange;
	}
}

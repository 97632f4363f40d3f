/*
 * A special-offer purchase window. On Start it resolves a target id, finds the matching bank item,
 * fills the price labels, subscribes to sale-state and purchase events, and opens itself two
 * frames later. The caller's callback, passed through Load, gets true when the user cancels, backs
 * out or a purchase fails or is cancelled. It gets false when the sale manager stops showing the
 * offer. A successful purchase marks the offer accepted, credits currency, saves and closes
 * without invoking the callback. OnDestroy removes both event handlers.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using Garmerel.Native.Crossplatform;

public class WindowSpecialOfferController : WindowController
{
	[SerializeField] private GameObject _buyBtn; 
	[SerializeField] private GameObject _cancelBtn;
	[SerializeField] private UILabel _desc;
	[SerializeField] private UILabel _fakePrice;
	[SerializeField] private UILabel _price;

	/// <summary>
	/// Set by Load, which WindowsManager.ShowOffer calls right after instantiation and so before
	/// Start and any handler that invokes it.
	/// </summary>
	private Action<bool> _callback;
	private BankLibItem _specialOffer;

	#region WindowController

	protected override void Start ()
	{
        DebugLogger.StartTracking("Stock");

        var index = TargetLibrary.instance.FindTargetId();
        // A target id of 0 skips everything below, including base.Start, the event subscriptions
        // and the delayed Open, so the window never opens itself.
        if (index == 0) return;
        base.Start();

		showHider = true;
		SaleManager.Instance.onOfferStateChange += OnSpecialOfferTimeout;
		IAPManager.Instance.OnPurchaseProcessed += OnProductPurchaseRequestDone;

		UIEventListener.Get (_cancelBtn).onClick += OnCancelClick;
		UIEventListener.Get (_buyBtn).onClick += OnBuyClick;

		// List.Find returns the first bank item whose targetId matches, or null when none does.
		_specialOffer = BankLibrary.instance.items.Find(i => i.targetId == index);

		SetProduct (_specialOffer.identifier);
		StartCoroutine (LoadCoroutine ());
	}

    //for editor
    protected void SetProductForEditor ()
	{
		// Fills the same labels as SetProduct from the bank item alone, without the store
		// controller; the description uses the item's own price plus a fixed currency suffix.
		_price.text = _specialOffer.amount.ToString();
		_fakePrice.text = _specialOffer.fakePrice.ToString ();
		_desc.text = LocaleManager.instance.GetItem("special-offer-value").Replace("{value}", _specialOffer.price.ToString()) + 
            " руб.";
	}

	#endregion

	public void Load(Action<bool> callback)
	{
		_callback = callback;
	}

	private IEnumerator LoadCoroutine ()
	{
		// Opening is deferred until the end of the second frame after Start.
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		Open (true);
	}

	private void OnSpecialOfferTimeout ()
	{
        DebugLogger.StepTracking("Stock", "OnSpecialOfferTimeout");

        // The callback gets false here, unlike every other close path, so the caller can tell the
        // offer was withdrawn rather than declined.
        if (!SaleManager.Instance.NeedShow ())
		{
			_callback (false);
			Close (false);
		}
	}

	private void OnCancelClick (GameObject btn)
	{
        DebugLogger.StepTracking("Stock", "OnCancelClick");

        _callback (true);
		Close (false);
	}

    public override void CloseViaBackButton(bool forced = false)
    {
        DebugLogger.StepTracking("Stock", $"CloseViaBackButton forced {forced}");

        _callback(true);
        base.CloseViaBackButton(forced);
    }

	private void OnBuyClick(GameObject btn)
	{
        DebugLogger.StepTracking("Stock", $"OnBuyClick offer {_specialOffer.identifier}");

        // Without a network the purchase is not attempted and the window stays open behind the
        // alert.
        if (!DeviceInfo.IsNetworkAvailable())
        {
            WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("window-error-title"),
                   LocaleManager.instance.GetItem("internet-alert"), false);
            return;
        }

        Debug.Log("BANK ITEM ID: " + _specialOffer.identifier);
		IAPManager.Instance.Buy(_specialOffer.identifier);
	}

	protected void SetProduct (string productStoreSpecificId)
	{
		// The description takes the store's localized price string and ISO currency code; the
		// amount and fake price labels come from the bank item.
		Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);

		_price.text = _specialOffer.amount.ToString();
		_fakePrice.text = _specialOffer.fakePrice.ToString ();
		_desc.text = LocaleManager.instance.GetItem("special-offer-value").Replace("{value}", product.metadata.localizedPriceString) 
            + " " + product.metadata.isoCurrencyCode;
	}

	protected void OnProductPurchaseRequestDone (string productStoreSpecificId, PurchaseResult purchaseResult)
	{
        DebugLogger.StepTracking("Stock", $"OnProductPurchaseRequestDone product {productStoreSpecificId} result {purchaseResult}");

        // Only success, cancel and failure are handled; any other result leaves the window open.
        switch (purchaseResult)
		{
			case PurchaseResult.success: 
				Debug.Log ("Purchase success");
				OnPurchaseSuccesful (productStoreSpecificId);
				break;
			case PurchaseResult.cancel: 
				Debug.Log ("Purchase canceled");
				OnPurchaseCancel ();
				break;
			case PurchaseResult.failure: 
				Debug.Log ("Purchase failed");
				OnPurchaseFail (productStoreSpecificId);
				break;
		}
	}

	protected void OnPurchaseSuccesful (string productStoreSpecificId)
	{
        DebugLogger.StepTracking("Stock", $"OnPurchaseSuccesful product {productStoreSpecificId}");

		// The offer state changes before the coins are credited, so the sale manager sees the
		// accept even if later steps stop.
		SaleManager.Instance.ChangeOfferState(SpecialOfferState.hideAfterAccept, false);

		// The amount is looked up by the purchased id rather than taken from _specialOffer.
		var amount = BankLibrary.instance.GetByIdentifier(productStoreSpecificId).amount;

		// The coins go to the currency whose name CurrencyLibrary returns for item 2.
		UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, amount);

		Debug.Log("Add coins: " + amount);
		UserData.instance.Save(true);

		// The window closes before revenue is reported; reporting is skipped when the store has no
		// product with this id.
		Close(false);

		Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);
		if (product == null) return;
		
		AppsFlyerHelper.SendRevenue(product.metadata.localizedPrice.ToString(), productStoreSpecificId);
	}

	protected void OnPurchaseFail (string productStoreSpecificId)
	{
        DebugLogger.StepTracking("Stock", $"OnPurchaseFail product {productStoreSpecificId}");

        _callback (true);
		Debug.Log ("purchase failed. id: " + productStoreSpecificId);
		Close (false);
	}

	protected void OnPurchaseCancel ()
	{
        DebugLogger.StepTracking("Stock", "OnPurchaseCancel");

        _callback (true);
		Debug.Log ("purchase canceled.");
		Close (false);
	}

	private void OnDestroy ()
	{
		SaleManager.Instance.onOfferStateChange -= OnSpecialOfferTimeout;
		IAPManager.Instance.OnPurchaseProcessed -= OnProductPurchaseRequestDone;

        DebugLogger.FinishTracking("Stock");
    }
}

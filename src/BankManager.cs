/*
 * Wraps the Google Play billing plugin in a lazily created singleton that turns its global events
 * into per-call callbacks. Init hooks handlers onto the GoogleIABManager events and starts
 * GoogleIAB, and only the billing-supported event marks the manager as initialised. Product
 * lookups share one inventory query whose result is cached: callers that ask while no result
 * exists wait in a queue and are answered, each with only the SKUs it named, when the query
 * succeeds or fails. Purchase and Consume each keep one stored callback and SKU, which the
 * matching success or failure event fires and then clears.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GT = GoogleIAB;
using GMgr = GoogleIABManager;
using GProd = GoogleSkuInfo;
using GPur = GooglePurchase;

/// <summary>
/// Bank manager.
/// class for processing Store runtime payments and bank recourses
/// </summary>


public class BankManager
{
	private static BankManager _instance;

	public enum productRetrieveResults		{success, connection_problems, cant_purchase}
	public enum productPurchaseResults      {success, canceled, failed}
	protected enum productRetrieveStates    {success, not_called, pending, cant_connect, cant_purchase, failed}
	
	protected bool isInited = false;
	private List<GProd> products;
	/// <summary>
	/// Waiting product requests. Each callback maps to the SKU ids it asked for, so one shared
	/// inventory result can be filtered separately for each caller.
	/// </summary>
	private Dictionary<System.Action<productRetrieveResults, List<GProd>>, string[]> productRequestQueue;
	/// <summary>
	/// Drives GetProducts. not_called and failed start a new query, pending means a query is in
	/// flight, and success answers from the cached products list.
	/// </summary>
	protected productRetrieveStates productRequestState = productRetrieveStates.not_called;
	
	protected System.Action<productPurchaseResults, string> purchaseCallback;
	protected System.Action<string, productPurchaseResults> restoreTransactionCallback;
	protected System.Action<productPurchaseResults, string> consumeCallback;
	
	/// <summary>
	/// Stored at call time because the success and failure handlers report these ids, not any id
	/// carried by the plugin event.
	/// </summary>
	protected string purchaseCallbackProductIdentifier;
	protected string consumeCallbackProductIdentifier;
	
	


	protected bool isRestoringTransactions = false;
	protected bool isActivePurchase = false;

	
	// Singleton
	private BankManager()
	{
	}
	
	// Singleton getter
	public static BankManager instance
	{
		get
		{
			if (_instance == null) 
			{
				_instance = new BankManager();
			}
			return _instance;
		}
	}
	
	public bool IsInited
	{
		get
		{
			return isInited;
		}
	}
	
	public bool IsPending
	{
		get 
		{
			return productRequestState == productRetrieveStates.pending;
		}
	}
	
	public void Init()
	{
		if(!isInited)
		{
			Debug.Log("bank manager init");
			productRequestQueue = new Dictionary<System.Action<productRetrieveResults, List<GProd>>, string[]> ();
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
			
			GoogleIAB.init(
			"YOUR_GOOGLE_PLAY_PUBLIC_KEY"
			);
		}
	}
	
	public bool isCanMakePayments
	{
		get
		{
			return true;
		}
	}
	
	#region Observer_Messages
	
	#region billingSupportedEvent
	void billingSupportedEvent()
	{
		Debug.Log( "_billingSupportedEvent" );
		// This is the only place isInited becomes true, so IsInited reports that the plugin
		// confirmed billing support, not merely that Init was called.
		isInited = true;
	}
	#endregion
	
	#region billingNotSupportedEvent
	void billingNotSupportedEvent( string error )
	{
		Debug.Log( "_billingNotSupportedEvent: " + error );
	}
	#endregion
	
	void queryInventorySucceededEvent(List<GPur> purchases, List<GProd> skuInfos) 
	{
		Debug.Log("_queryInventorySucceededEvent");
		
		// The whole SKU list is cached so that later GetProducts calls are answered at once,
		// without another query.
		products = skuInfos;
		productRequestState = productRetrieveStates.success;
		foreach(var clback in productRequestQueue.Keys)
		{
			// Each caller gets only the SKUs whose productId is in its own request. For example,
			// with cached ids a, b and c and a request for a and c, that callback receives a and
			// c.
			clback(productRetrieveResults.success, products.Where(a => productRequestQueue[clback].Contains(a.productId)).ToList());
		}
		
		// Cleared after the loop because removing entries while enumerating Keys would throw.
		productRequestQueue.Clear();
	}
	void queryInventoryFailedEvent(string error)
	{
		Debug.Log("_queryInventoryFailedEvent: " + error );
		// Unlike pending, failed lets the next GetProducts call start a fresh query.
		productRequestState = productRetrieveStates.failed;
		foreach(var clback in productRequestQueue.Keys)
		{
			// Waiting callers learn of the failure as cant_purchase with an empty list, not a null
			// one.
			clback(productRetrieveResults.cant_purchase, new List<GProd>());
		}
		
		productRequestQueue.Clear();
	}
	
	void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
		Debug.Log("_purchaseCompleteAwaitingVerificationEvent");
	}
	#region purchaseSucceededEvent
	void purchaseSucceededEvent( GPur purchase )
	{
		Debug.Log("_purchaseSucceededEvent");
		// The purchase is reported to ixbetro before the caller's callback runs.
		Main.instance.ixbetro.Purchase(purchase.purchaseToken, purchase.packageName, purchase.productId, null);
		OnPurchaseServerCallback(purchaseCallbackProductIdentifier);
	}
	
	/// <summary>
	/// Being public, this can also be reached from outside the billing events. It fires the stored
	/// purchase callback at most once, because the field is cleared afterwards.
	/// </summary>
	public void OnPurchaseServerCallback(string productIdentifier)
	{
		Debug.Log("_purchaseSucceededEvent");
		if (purchaseCallback != null)
		{
			purchaseCallback(productPurchaseResults.success, productIdentifier);
		} 
		purchaseCallback = null;
	}
	#endregion
	
	#region purchaseFailedEvent
	void purchaseFailedEvent( string error, int response )
	{
		Debug.Log( "_purchaseFailedEvent:" + error + " / response: " + response);
		if(purchaseCallback != null)
		{
			// Only this exact error text counts as a user cancel. Any other message, whatever the
			// response code, is reported as failed.
			if(error == "User canceled. (response: -1005:User cancelled)")
			{
				purchaseCallback(productPurchaseResults.canceled, purchaseCallbackProductIdentifier);
			}
			else
			{
				purchaseCallback(productPurchaseResults.failed, purchaseCallbackProductIdentifier);
			}
		}
		purchaseCallback = null;
	}
	#endregion
	
	#region consumePurchaseSucceededEvent
	void consumePurchaseSucceededEvent( GPur purchase )
	{
		Debug.Log("_consumePurchaseSucceededEvent");
		if(consumeCallback != null)
		{
			// Reports the SKU stored by Consume, not the purchase passed in by the event.
			consumeCallback(productPurchaseResults.success, consumeCallbackProductIdentifier);
		}
		consumeCallback = null;
	}
	#endregion
	
	#region consumePurchaseFailedEvent
	void consumePurchaseFailedEvent( string error )
	{
		Debug.Log("_consumePurchaseFailedEvent");
		if(consumeCallback != null)
		{
			consumeCallback(productPurchaseResults.failed, consumeCallbackProductIdentifier);
		}
		consumeCallback = null;
	}
	#endregion
	
	#endregion
	
	#region interface_draft
	public void GetProducts(System.Action<productRetrieveResults, List<GProd>> clback, string[] productIdentifiers)
	{
		if(!isInited)
		{
			Debug.Log("bank manager init");
			Init();
		}
		if(productRequestState == productRetrieveStates.success)
		{
			Debug.Log("Product request already done. Calling callback with success result");
			if (clback != null)
			{
				clback(productRetrieveResults.success, products.Where(a => productIdentifiers.Contains(a.productId)).ToList());
			}
		}
		else if(productRequestState == productRetrieveStates.not_called || productRequestState == productRetrieveStates.failed)
		{
			// A null id array or a null callback starts no query and leaves the state unchanged.
			if (productIdentifiers == null) return;
			if (clback == null) return;
			
			Debug.Log("starting bank products request");
			GT.queryInventory(productIdentifiers);
			productRequestState = productRetrieveStates.pending;
			// Keyed by the delegate itself, so Dictionary.Add would throw if the same delegate
			// were already waiting.
			productRequestQueue.Add(clback, productIdentifiers);
		}
		
	}
	
	public void Purchase(System.Action<productPurchaseResults, string> clback, string sku)
	{	
		UnityEngine.Debug.Log("Purchase!!!");
		restoreTransactionCallback = null;
		isRestoringTransactions = false;
		
		isActivePurchase = true;
		// There is a single slot. A second Purchase before the first result arrives replaces both
		// the callback and the SKU, so the result goes to the latest caller.
		purchaseCallback = clback;
		purchaseCallbackProductIdentifier = sku;

		UnityEngine.Debug.Log (sku);
		GT.purchaseProduct(sku);
	}
	
	public void Consume(string sku, System.Action<productPurchaseResults, string> clback) {
		// The same single-slot rule as Purchase applies: the callback and SKU are held until a
		// consume event fires and clears the callback.
		consumeCallback = clback;
		consumeCallbackProductIdentifier = sku;

		GT.consumeProduct(sku);
	}

	#endregion
}

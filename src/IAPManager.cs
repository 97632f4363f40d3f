/*
 * Lazily created singleton that starts Unity IAP with consumable products read from BankLibrary
 * and then serves as the store's listener. Buy and RestorePurchases work only after OnInitialized
 * has stored the controller and extension provider. Purchase outcomes come back asynchronously
 * through ProcessPurchase or OnPurchaseFailed. Both report through OnPurchaseProcessed, and Google
 * receipts are passed on to Main.instance.ixbetro for verification.
 */
using UnityEngine.Purchasing;


using System.Collections.Generic;

public class IAPManager : IStoreListener
{
    public IStoreController storeController;
    public IExtensionProvider storeExtensionProvider;

    private static IAPManager _instance;
    /// <summary>
    /// Set before the initialization check, so after OnInitializeFailed a further call to
    /// InitializePurchasing does not try again.
    /// </summary>
    private bool _initializationActivated = false;

    /// <summary>
    /// The constructor is private and starts initialization, so the first access to Instance begins
    /// the asynchronous store setup.
    /// </summary>
    private IAPManager()
    {
        InitializePurchasing();
    }

    public static IAPManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new IAPManager();
            }
            return _instance;
        }
    }

    public void InitializePurchasing()
    {
        if (_initializationActivated) return;
 
        _initializationActivated = true;
        if (IsInitialized())
        {
            UnityEngine.Debug.Log("IAPManager: Purchasig has already initialized");
            return;
        }

        // Asynchronous; the outcome arrives in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, Builder());
    }

    private ConfigurationBuilder Builder()
    {
        var module = StandardPurchasingModule.Instance();
        var config = ConfigurationBuilder.Instance(module); 

        config.AddProducts(ProductsFromLibrary());

        return config;
    }

    private List<ProductDefinition> ProductsFromLibrary()
    {
        List<ProductDefinition> products = new List<ProductDefinition>();

        // BankLibrary.instance must be ready before the first Instance access; each item
        // identifier becomes a consumable product.
        foreach (var item in BankLibrary.instance.items)
        {
            products.Add(new ProductDefinition(item.identifier, ProductType.Consumable));
        }

        return products;
    }

    public bool IsInitialized()
    {
        return storeController != null && storeExtensionProvider != null;
    }

    public event System.Action<string, PurchaseResult> OnPurchaseProcessed;

    public void Buy(string storeSpecificId)
    {
        if (!IsInitialized())
        {
            UnityEngine.Debug.Log("IAPManager: BuyProductID FAIL. Not initialized.");
            return;
        } 

        // Products are defined with a single id, which also serves as their store-specific id, so
        // library identifiers can be passed here.
        var product = storeController.products.WithStoreSpecificID(storeSpecificId);

        if (product != null && product.availableToPurchase)
        {
            UnityEngine.Debug.Log(string.Format("IAPManager: Purchasing product asychronously: '{0}'", product.definition.storeSpecificId)); 
            // No result is returned here; it arrives later in ProcessPurchase or OnPurchaseFailed.
            storeController.InitiatePurchase(product);
        }
        else
        {
            UnityEngine.Debug.Log("IAPManager: BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            UnityEngine.Debug.Log("IAPManager: RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restoring is attempted only on iPhone and OSX players; every other platform only logs.
        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ||
            UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer)
        {
            UnityEngine.Debug.Log("IAPManager: RestorePurchases started ...");

            var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
            // Restored transactions are delivered through ProcessPurchase; the callback only
            // reports whether the restore finished.
            apple.RestoreTransactions((result) => {
                UnityEngine.Debug.Log("IAPManager: RestorePurchases continuing: " + result +
                    ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            UnityEngine.Debug.Log("IAPManager: RestorePurchases FAIL. Not supported on this platform. Current = " +
                                  UnityEngine.Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        UnityEngine.Debug.Log("IAPManager: initialized");
        storeController = controller;
        storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        UnityEngine.Debug.Log("IAPManager: OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        UnityEngine.Debug.Log(string.Format("IAPManager: ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.storeSpecificId));

        var validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(
            UnityEngine.Purchasing.Security.GooglePlayTangle.Data(),
            UnityEngine.Purchasing.Security.AppleTangle.Data(), UnityEngine.Application.identifier);
        // Validate throws when a receipt fails validation, so the event and the Complete result
        // below are reached only for receipts that pass.
        var receipts = validator.Validate(args.purchasedProduct.receipt);

        foreach (var receipt in receipts)
        {
            // Only Google Play receipts are forwarded for server verification; other receipt types
            // are validated and then skipped.
            var googleReceipt = receipt as UnityEngine.Purchasing.Security.GooglePlayReceipt;

            if (googleReceipt != null)
            {
                UnityEngine.Debug.Log("IAPManager: Verify receipt for " + googleReceipt.productID);
                Main.instance.ixbetro.VerifyPurchase(googleReceipt.productID, googleReceipt.packageName,
                    googleReceipt.purchaseToken);
            }
        }

        if (OnPurchaseProcessed != null)
        {
            OnPurchaseProcessed(args.purchasedProduct.definition.storeSpecificId, PurchaseResult.success);
        }

        // Complete tells the store that the consumable has been handled, so it is not delivered
        // again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        UnityEngine.Debug.Log(string.Format("IAPManager: OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                              product.definition.storeSpecificId, failureReason));

        if (OnPurchaseProcessed != null)
        {
            // UserCancelled maps to cancel and every other reason maps to failure; for example, a
            // failure with PaymentDeclined is reported as failure.
            var result = failureReason == UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled ? PurchaseResult.cancel : PurchaseResult.failure;
            OnPurchaseProcessed(product.definition.storeSpecificId, result);
        }
    }
}

/*
 * Runs the hard-currency shop window. On Start it checks network and store readiness, wires the
 * close, item and auth actions of both layout UIs to itself, and subscribes to money changes and
 * purchase results. It then builds one item per sorted library identifier that the store knows and
 * adds it to both layouts, and the window opens after two end-of-frame waits under a loading
 * screen. An item click starts a store purchase by identifier; the result comes back through
 * OnPurchaseProcessed, and a success credits the bundle's amount and saves. OnDestroy removes both
 * subscriptions.
 */
using Garmerel.Native.Crossplatform;
using ZalmeNex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Контроллер окна магазина
/// </summary>
public class WindowBankController : WindowController {
    protected bool orientable = true;

	protected override void Start() {

        DebugLogger.StartTracking("Bank");
        //Если нет соединения с интернетом прерываем загрузку
        if (!DeviceInfo.IsNetworkAvailable()) {
           
            // Both early returns close through CloseWithAlert before base.Start, so no curtain,
            // layout or subscription is set up on those paths.
            CloseWithAlert("window-error-internet-alert-title", "window-error-internet-alert");
            return;
        }
        
        // The store controller must be ready here, since CreateWindowItems reads its product list.
        if (!IAPManager.Instance.IsInitialized()) {
            CloseWithAlert("window-error-internet-alert-title", "billing-not-supported");
            return;
        }

        //запускаем загрузку
        WindowsManager.instance.ShowLoading();
		// With both layouts assigned, base.Start only sets zt and activates nothing, so the layout
		// is chosen below from the current orientation.
		base.Start();
        
       
        //подписываемся на события
        uiLandscape.GetComponent<WindowBankUi>().onCloseClickAction = OnCloseClick;
		uiPortrait.GetComponent<WindowBankUi>().onCloseClickAction = OnCloseClick;

		uiLandscape.GetComponent<WindowBankUi>().onBankItemClickAction = OnBankItemClick;
		uiPortrait.GetComponent<WindowBankUi>().onBankItemClickAction = OnBankItemClick;

        uiLandscape.GetComponent<WindowBankUi>().onAuthClickAction = OnAuthClickHandler;
        uiPortrait.GetComponent<WindowBankUi>().onAuthClickAction = OnAuthClickHandler;

        // Any orientation other than the two portrait ones, including Unknown, gets the landscape
        // layout.
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            uiPortrait.SetActive(true);
        }
        else
        {
            uiLandscape.SetActive(true);
        }
        
        UserData.instance.money.onMoneyChange += OnMoneyChange;
        // Called once directly so the balance shows before the first change event.
        OnMoneyChange();

        IAPManager.Instance.OnPurchaseProcessed += OnProductPurchaseRequestDone;

        //загружаем палки
        List<WindowBankItem> windowItems = null;
        // Ids are sorted as strings, so for example "bp10" comes before "bp2".
        windowItems = CreateWindowItems(GetSortedStoreSpecificIdsList());

        //визуализируем палки
        VisualizeWindowItems(windowItems);
    }
	
    /// <summary>
    /// Writes the same hard-currency balance to both layouts, so the hidden one is already current
    /// if the orientation changes.
    /// </summary>
    void OnMoneyChange() {
        CurrencyLibItem currLibItem = CurrencyLibrary.instance.GetItem((int)Currency.Hard);
        uiLandscape.GetComponent<WindowBankUi>().moneyCount.text = UserData.instance.money.GetCount(currLibItem).ToString();
        uiPortrait.GetComponent<WindowBankUi>().moneyCount.text = UserData.instance.money.GetCount(currLibItem).ToString();
    }

    /// <summary>
    /// Asks for confirmation first. Only a confirm leads to Authorize, which checks the connection
    /// before calling SocialLogin.
    /// </summary>
    void OnAuthClickHandler() {      
        WindowsManager.instance.ShowConfirm(
            LocaleManager.instance.GetItem("window-auth-title"),
            LocaleManager.instance.GetItem("window-auth-description"),
            Authorize,
            null, 
            "Confirm"
        );
    }

    /// <summary>
    /// Показ окна автоизации.
    /// </summary>
    void Authorize() {
        NetworkChecker.CheckConnection(SocialLogin);
    }

    /// <summary>
    /// Метод открытия браузера для соц. Авторизации.
    /// </summary>
    void SocialLogin() {
        WindowsManager.instance.ShowLoading();
        // The save block is set before the sign-in window appears, and the sign-in itself runs
        // after a 1.5 second delay.
        Main.instance.saveBlock = true;
        this.Invoke(1.5f, InvokeSignIn);
    }

    void InvokeSignIn() {
        DebugLogger.StepTracking("Bank", "InvokeSignIn");
        WindowsManager.instance.ShowAuth3(OnSignInSuccess);
    }

    void OnSignInSuccess(bool profileChange, string platform) {
        DebugLogger.StepTracking("Bank", string.Format("OnSignInSuccess profile {0} plaform {1}", profileChange, platform));
        // A successful sign-in leaves the shop for the map scene; no failure callback is passed to
        // ShowAuth3 here.
        SceneManager.instance.ShowMap();
    }

    /// <summary>
    /// Метод закрытия окна магазина.
    /// </summary>
    protected void OnCloseClick() {
        Close();
    }

    /// <summary>
    /// Метод покупки внутренней валюты.
    /// </summary>
    protected void OnBankItemClick(GameObject btn) {
        DebugLogger.StepTracking("Bank", "OnBankItemClick");
        // The clicked object is the grid child created by WindowBankUi.AddItem, and its
        // BankItemController holds the store identifier.
        BankItemController itemCtrl = btn.GetComponent<BankItemController>();
        string productStoreSpecificId = itemCtrl.identifier;
        Debug.Log("BANK ITEM ID: " + productStoreSpecificId);

        // The result arrives later through OnProductPurchaseRequestDone.
        IAPManager.Instance.Buy(productStoreSpecificId);
    }

    /// <summary>
    /// Метод для получения списка палок из IAP
    /// </summary>
    protected List<WindowBankItem> CreateWindowItemsForEditor() {
        // Applies the same library filters as CreateWindowItems, but does no store lookup and
        // fills in a fixed price text.
        List<WindowBankItem> windowItemsList = new List<WindowBankItem>();

        foreach (string productStoreSpecificId in BankLibrary.instance.identifiers) {
            BankLibItem libItem = BankLibrary.instance.GetByIdentifier(productStoreSpecificId);

            if (libItem == null) {
                continue;
            }


            //Если этот бандл отображается на ферме то дальше не смотрим
            if (libItem.targetId != 0) {
                continue;
            }

            WindowBankItem winItem = new WindowBankItem {
                identifier = productStoreSpecificId,
                price = "1 840,99 руб.",
                amount = BankLibrary.instance.GetByIdentifier(productStoreSpecificId).amount,
                libID = BankLibrary.instance.GetByIdentifier(productStoreSpecificId).id
            };

            windowItemsList.Add(winItem);
        } // теперь у нас есть список палок, которые мы в состоянии отобразить

        return windowItemsList;
    }

    /// <summary>
    /// Визуализация списка палок в окне магазина.
    /// </summary>
    /// <param name="windowItems">List of window items.</param>
    protected void VisualizeWindowItems(List<WindowBankItem> windowItems)
    {
        // сначала отображаем то, что даст нам ИАП
        if (windowItems != null) {
            // Each item is added to both layouts, so every bundle exists twice, once per
            // orientation.
            foreach (var item in windowItems) {
                uiLandscape.GetComponent<WindowBankUi>().AddItem(item);
                uiPortrait.GetComponent<WindowBankUi>().AddItem(item);
            }


        }

        // Runs even when the list is null, so the window still opens, just with no items.
        StartCoroutine(LoadCoroutine());
    }

    private IEnumerator LoadCoroutine() {
        // Waits a frame so the grids contain the new children before they are repositioned.
        yield return new WaitForEndOfFrame();
        uiLandscape.GetComponent<WindowBankUi>().itemsGrid.Reposition();
        uiPortrait.GetComponent<WindowBankUi>().itemsGrid.Reposition();
        Reposition();

        yield return new WaitForEndOfFrame();

        WindowsManager.instance.HideLoading();
        // Open is called here rather than in Start, so the window registers as opened only after
        // its items are laid out.
        Open();
    }

    private List<string> GetSortedStoreSpecificIdsList() {
        // The library list is copied before sorting so that the library's own order is left
        // unchanged.
        List<string> identifiers = new List<string>(BankLibrary.instance.identifiers);
        identifiers.Sort();
        return identifiers;
    } 

    /// <summary>
    /// Метод создания итемов кнопок из IAP и из библиотеки.
    /// </summary>
    protected List<WindowBankItem> CreateWindowItems(List<string> productStoreSpecificIds)
    {
        DebugLogger.StepTracking("Bank", "CreateWindowItems");

        List<WindowBankItem> windowItemsList = new List<WindowBankItem>();

        // An id is kept only if the library has it, its targetId is 0 and the store catalogue has
        // a product for it.
        foreach (string productStoreSpecificId in productStoreSpecificIds) {
            BankLibItem libItem = BankLibrary.instance.GetByIdentifier(productStoreSpecificId);

            if (libItem == null) {
                continue;
            }

       
            //Если этот бандл отображается на ферме то дальше не смотрим
            if (libItem.targetId != 0) {
                continue;
            }
            
            // Ids missing from the store catalogue are skipped, since they have no metadata.
            Product productFromStore = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);

            if (productFromStore == null) {
                continue;
            }

            // The price text is the localized price plus the ISO code; for example, 0.99 and USD
            // give "0.99 USD". The decimal is formatted with the current culture.
            WindowBankItem winItem = new WindowBankItem {
                identifier = productStoreSpecificId,
                price = productFromStore.metadata.localizedPrice.ToString() + " " + productFromStore.metadata.isoCurrencyCode,
                amount = libItem.amount,
                libID = libItem.id
            };

            windowItemsList.Add(winItem);
            // Called for every kept product with that product's currency code.
            AppsFlyerHelper.SetCurrency(productFromStore.metadata.isoCurrencyCode);
        }

        return windowItemsList;
    }

    //================================ОБРАБОТЧИКИ ИАП=======================================================

    /// <summary>
    /// Обработчик завершения покупки
    /// </summary>
    /// <param name="storeSpecificId">Строковый id от стора.</param>
    /// <param name="purchaseResult">Результат покупки.</param>
    protected void OnProductPurchaseRequestDone(string storeSpecificId, PurchaseResult purchaseResult) {
        DebugLogger.StepTracking("Bank", string.Format("OnProductPurchaseRequestDone store {0} result {1}", storeSpecificId, purchaseResult));
        // The loading screen is hidden before the result is dispatched; a result outside the three
        // cases does nothing more.
        WindowsManager.instance.HideLoading(true);

        switch (purchaseResult) {
            case PurchaseResult.success:
                OnPurchaseSuccesful(storeSpecificId);
                break;
            case PurchaseResult.cancel:
                OnPurchaseCancel(storeSpecificId);
                break;
            case PurchaseResult.failure:
                OnPurchaseFail(storeSpecificId);
                break;
        }
    }

    /// <summary>
    /// Обработчик неудачной покупки
    /// </summary>
    /// <param name="productIdentifier">Строковый id.</param>
    protected void OnPurchaseFail(string productIdentifier) {
        DebugLogger.StepTracking("Bank", string.Format("OnPurchaseFail product {0}", productIdentifier));
        Debug.Log("purchase failed. message: " + productIdentifier);
    }

    /// <summary>
    /// Обработчик прерывания покупки
    /// </summary>
    /// <param name="cancelMessage">строковое сообщение .</param>
    protected void OnPurchaseCancel(string cancelMessage) {
        DebugLogger.StepTracking("Bank", string.Format("OnPurchaseCancel msg {0}", cancelMessage));
        Debug.Log("purchase canceled. ");
    }

    /// <summary>
    /// Обработчик успешной покупки
    /// </summary>
    /// <param name="productStoreSpecificId">Строковый id из стора.</param>
    protected void OnPurchaseSuccesful(string productStoreSpecificId) {
        DebugLogger.StepTracking("Bank", string.Format("OnPurchaseSuccesful product {0}", productStoreSpecificId));
        
        // Credits the hard currency and saves before looking up the store product, so a missing
        // product only skips the revenue report below.
        int amount = BankLibrary.instance.GetByIdentifier(productStoreSpecificId).amount;
        UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem((int)Currency.Hard).name, amount);
        UserData.instance.Save();

        Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);

        if(product == null) {
            return;
        }

        Debug.Log(string.Format("Purchased: prId = {0}, price = {1}, currency = {2}"
            , productStoreSpecificId, product.metadata.localizedPrice.ToString(), product.metadata.isoCurrencyCode));

        // Sent only when the store still has the product, using the same localized price that
        // appears in the item text.
        AppsFlyerHelper.SendRevenue(product.metadata.localizedPrice.ToString(), productStoreSpecificId);
    }

    protected void CloseWithAlert(string tileId, string descId)
    {
        DebugLogger.StepTracking("Bank", string.Format("CloseWithAlert tile {0} desc {1}", tileId, descId));
        // Used on the failed-start paths. The title and description ids are resolved through
        // LocaleManager.
        WindowsManager.instance.HideLoading(true);
        Close();
        WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem(tileId),LocaleManager.instance.GetItem(descId));
    }

    protected override void OnClosed()
    {
        // Unity's overloaded null check is true for a destroyed component, so base.OnClosed is
        // skipped if the object is already gone.
        if (this == null) return;
        base.OnClosed();     
    }
	protected void OnDestroy() {
        // The null check skips the removal when nothing is subscribed to onMoneyChange.
        if (UserData.instance.money.onMoneyChange != null)
        {
            UserData.instance.money.onMoneyChange -= OnMoneyChange;
        }

		IAPManager.Instance.OnPurchaseProcessed -= OnProductPurchaseRequestDone;
        // Ends the "Bank" tracking that Start began, including after an early return.
        DebugLogger.FinishTracking("Bank");
	}
}

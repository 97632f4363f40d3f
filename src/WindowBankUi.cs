/*
 * Holds one orientation's bank layout: the item grid, the balance label and the buttons. It builds
 * each item from a prefab and forwards close and item clicks to actions that WindowBankController
 * assigns, doing nothing when an action is null. It also contains a rewarded-video flow that
 * applies the ad's reward and saves user data.
 */
using System;
using ZalmeNex;
using UnityEngine;

public class WindowBankUi : MonoBehaviour
{
    [SerializeField]
    GameObject closeBtn;
    [SerializeField]
    GameObject authBtn;
    [SerializeField]
    public UIGrid itemsGrid;
    [SerializeField]
    public UILabel moneyCount;

    [SerializeField]
    GameObject content;

    public Action onCloseClickAction;
    public Action onAuthClickAction;
    public Action<GameObject> onBankItemClickAction;

    void Start()
    {
        UIEventListener.Get(closeBtn).onClick += OnCloseClickHandler;
        TryShowAdv();
    }

    private void TryShowAdv()
    {
        // Only hides the auth button; ShowAuthorizeButton is what shows it when settings are not
        // synchronized.
        authBtn.SetActive(false);
    }

    void OnVideoClick(GameObject btn, bool isPressed)
    {
        if (!isPressed)
            return;
        NetworkChecker.CheckConnection(() =>
        {
            // Both callbacks are set before the ad starts, so a reward or failure is handled by
            // this panel.
            AdvertisementManager.Instance.OnReward = OnReward;
            AdvertisementManager.Instance.OnFiled = VideoFiled;
            AdvertisementManager.Instance.ShowAdvertisement(AdvTypes.RewardedVideo);
        });
    }

    private void VideoFiled()
    {
        WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("error-unity-ads-title"),
            LocaleManager.instance.GetItem("error-unity-ads"));
    }

    private void OnReward()
    {
        UserData.instance.ApplyDrops(AdvertisementManager.Instance.CurrentAdvertisementInfo.Reward);
        // Records the time of this reward and saves it together with the applied drops.
        UserData.instance.advRevardLastTakeTime = DorbeVan.GetTimestamp();
        UserData.instance.Save();
        authBtn.SetActive(false);
    }

    private void ShowAuthorizeButton()
    {
        if (content == null || authBtn == null)
            return;
        if (!SettingsManager.IsSynchronized)
        {
            authBtn.SetActive(true);
        }
    }

    public void AddItem(WindowBankItem item)
    {
        string prefabPath = "Windows/WindowBank/WindowBankItem";

        GameObject parent = itemsGrid.gameObject;
        GameObject prefab = PrefabHelper.GetPrefab(prefabPath);
        BankItemController bankItemController = prefab.GetComponent<BankItemController>();
        // Load is called on the prefab before AddChild. OnBankItemClick later reads identifier
        // from the added object's BankItemController, so the click path depends on this order.
        bankItemController.Load(item.amount, item.price, item.identifier, item.libID);

        // The click handler is attached to the added child, and that child is the object the
        // action receives.
        GameObject itemObj = NGUITools.AddChild(parent, prefab);

        //Вставим обработчик события нажатия на окно
        UIEventListener.Get(itemObj).onClick += OnBankItemClickHandler;
    }

    private void OnCloseClickHandler(GameObject button)
    {
        if (onCloseClickAction != null)
        {
            onCloseClickAction.Invoke();
        }
    }

    private void OnBankItemClickHandler(GameObject button)
    {
        if (onBankItemClickAction != null)
        {
            onBankItemClickAction.Invoke(button);
        }
    }
}

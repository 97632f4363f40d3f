/*
 * Shows the user's amount of currency item 2 and opens the bank when the money button is pressed.
 * It subscribes to onMoneyChange to keep the label current and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class MoneyPanelController : MonoBehaviour
{
    [SerializeField]
    private GameObject moneyBtn;

    [SerializeField]
    private UILabel moneyCountLabel;

    private void Start()
    {
        UserData.instance.money.onMoneyChange += OnMoneyChange;
        // Called once directly so the label is filled before the first money change arrives.
        OnMoneyChange();
        UIEventListener.Get(moneyBtn).onPress += OnMoneyClick;
    }

    private void OnMoneyClick(GameObject btn, bool isPressed)
    {
        // onPress also fires on release; only the press-down opens the bank, and only after the
        // connection check passes.
        if (isPressed) 
            NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank);            
    }

    private void OnMoneyChange()
    {
        CurrencyLibItem money = CurrencyLibrary.instance.GetItem(2);
        moneyCountLabel.text = UserData.instance.money.GetCount(money).ToString(); 
    }

    private void OnDestroy()
    {
        // Removes the handler so later money changes do not reach this destroyed panel.
        UserData.instance.money.onMoneyChange -= OnMoneyChange;       
    }
}

/*
 * Shows the player's count of the currency with library id 2 in a label, refreshing it on each
 * money change and unsubscribing in OnDestroy so no stale handler remains.
 */
using UnityEngine;

public class MoneyCountController : MonoBehaviour
{
    [SerializeField]
    private UILabel moneyCount;

    private void Start()
    {
        UserData.instance.money.onMoneyChange += RefreshMoneyCountLabel;
        RefreshMoneyCountLabel();
    }

    private void RefreshMoneyCountLabel()
    {
        CurrencyLibItem currency = CurrencyLibrary.instance.GetItem(2);
        int bucks = UserData.instance.money.GetCount(currency);
        moneyCount.text = bucks.ToString();
    }

    private void OnDestroy()
    {
        UserData.instance.money.onMoneyChange -= RefreshMoneyCountLabel;
    }
}

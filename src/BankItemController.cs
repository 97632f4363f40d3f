/*
 * Fills one shop entry from the values passed to Load. It stores them, shows the price and amount
 * texts, picks an icon by library id and computes a comparison amount from the library's cheapest
 * bundle. The comparison label is shown only when that figure differs from the real amount.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class BankItemController : MonoBehaviour {
    [SerializeField]
    private UILabel priceLabel;
    [SerializeField]
    private UILabel ammount;
    [SerializeField]
    private UILabel hackAmmount;
    [SerializeField]
    private UISprite icon;

    public int amount;
    public string price;
    public string identifier;
    public int libID;
    // Use this for initialization
    public void Load(int amount, string price, string identifier, int libID) {
        this.amount = amount;
        this.price = price;
        this.identifier = identifier;
        this.libID = libID;

        priceLabel.text = price;
        ammount.text = amount.ToString();
        LoadIcon();
        LoadDiscount();

    }
    private void LoadIcon() {
        // Ids outside the five listed cases leave the current sprite unchanged.
        switch (libID) {
            case (int)BankIds.good:
                icon.spriteName = "ico_bank_02_102x102";
                break;
            case (int)BankIds.better:
                icon.spriteName = "ico_bank_03_102x102";
                break;
            case (int)BankIds.best:
                icon.spriteName = "ico_bank_04_102x102";
                break;
            case (int)BankIds.premium:
                icon.spriteName = "ico_bank_05_102x102";
                break;
            case (int)BankIds.cheat:
                icon.spriteName = "ico_bank_06_102x102";
                break;
        }
    }

    private void LoadDiscount() {
        // The label is re-enabled first so that a previous Load that hid it does not keep it
        // hidden.
        hackAmmount.gameObject.SetActive(true);
        BankLibItem baseUnit = BankLibrary.instance.GetMinimal();
        BankLibItem item = BankLibrary.instance.GetItem(libID);
        // Integer math, multiplying before dividing: base amount 10, base price 1 and item price 5
        // give 10 * 5 / 1 = 50, the amount this price would buy at the base rate.
        int discount = baseUnit.amount * Mathf.RoundToInt(item.price) / Mathf.RoundToInt(baseUnit.price);
        // Compared as text with the amount label, so the label hides when the bundle gives exactly
        // the base-rate amount.
        if (discount.ToString() == ammount.text) {
            hackAmmount.gameObject.SetActive(false);
        } else {
            hackAmmount.text = discount.ToString();
        }
    }
}

/*
 * Shows one bank item's icon, amount and price from a WindowBankItem and keeps its identifier.
 * Initialize must run before that identifier is read.
 */
using UnityEngine;
using System;

public class WindowBankItemController : MonoBehaviour {
    [SerializeField]
    private UISprite icon;
    [SerializeField]
    private UILabel labelAmmount;
    [SerializeField]
    private UILabel labelPrice;

    public string identifier;

    //Инициализация данных окна
    public void Initialize(WindowBankItem item) {
        identifier = item.identifier;
        UpdateIcon(item.identifier);
        UpdateAmmount(item.amount);
        UpdatePrice(item.price);
    }
    
    //Обновление иконки лута
    private void UpdateIcon(string productIdentifier) {
        // Each pack accepts two identifier forms; for example, "bowpack3" or "bp3" both select
        // "03_106x106". An identifier that matches none of the six keeps the current sprite.
        if (productIdentifier == "bowpack1"
            || productIdentifier == "bp1") {
            icon.spriteName = "01_106x106";
        }

        if (productIdentifier == "bowpack2"
            || productIdentifier == "bp2") {
            icon.spriteName = "02_106x106";
        }
        if (productIdentifier == "bowpack3"
            || productIdentifier == "bp3") {
            icon.spriteName = "03_106x106";
        }
        if (productIdentifier == "bowpack4"
            || productIdentifier == "bp4") {
            icon.spriteName = "04_106x106";
        }
        if (productIdentifier == "bowpack5"
            || productIdentifier == "bp5") {
            icon.spriteName = "05_106x106";
        }
        if (productIdentifier == "bowpack6"
            || productIdentifier == "bp6") {
            icon.spriteName = "06_106x106";
        }
    }

    //Обновление числа одного хард буста
    private void UpdateAmmount(int ammount) {
        // An int converts to its plain digits with no separators, so 1500 shows as "1500".
        labelAmmount.text = Convert.ToString(ammount);
    }

    //Обновление цены на итеме
    private void UpdatePrice(string price) {
        labelPrice.text = price;
    }  
}

/*
 * Shows a confirmation window for buying a boost. Load stores the callbacks and boost id, picks
 * the portrait or landscape layout from Screen.orientation, and fills title, icon, description,
 * price and the player's balance from BoostLibrary. Start wires the cancel button and both
 * layouts' buy buttons to run the matching callback and then close, and opens the window. Update
 * calls Load again when the chosen layout stops being active, so the content follows orientation
 * changes.
 */
using UnityEngine;
using System;

public class LevelBuyBoostController : WindowController
{
    [SerializeField]
    GameObject cancelBtn;
    GameObject current;
    Action cancelCallback;
    Action confirmCallback;

    int boostID;

    protected override void Start()
    {
        showHider = true;

        base.Start();

        UIEventListener.Get(cancelBtn).onClick += delegate (GameObject GameObject)
        {
            if (cancelCallback != null)
            {
                cancelCallback();
            }
            Close(false);
        };

        // Each layout has its own buy button, and either may be the one showing, so both get the
        // same handler.
        UIEventListener.Get(uiLandscape.GetComponent<LevelBuyBoostWindow>().btnBuy).onClick += delegate (GameObject GameObject)
        {
            if (confirmCallback != null)
            {
                confirmCallback();
            }
            Close(false);
        };


        UIEventListener.Get(uiPortrait.GetComponent<LevelBuyBoostWindow>().btnBuy).onClick += delegate (GameObject GameObject)
        {
            if (confirmCallback != null)
            {
                confirmCallback();
            }
            Close(false);
        };

        Open (true);
    }

    public void Load(int boostID, Action confirmCallback, Action cancelCallback)
    {
       
        {
            this.cancelCallback = cancelCallback;
            this.confirmCallback = confirmCallback;
            this.boostID = boostID;

            // Portrait and upside-down portrait use the portrait layout; every other orientation
            // uses landscape.
            orientationCurrent = Screen.orientation;

            if (orientationCurrent == ScreenOrientation.Portrait || orientationCurrent == ScreenOrientation.PortraitUpsideDown)
            {
                current = uiPortrait;
                uiPortrait.SetActive(true);
                uiLandscape.SetActive(false);
            }
            else
            {
                current = uiLandscape;
                uiPortrait.SetActive(false);
                uiLandscape.SetActive(true);
            }

            Reposition();


            // Find returns null when no item has this id, and the lines below then throw a
            // NullReferenceException.
            BoostLibItem boostItem = BoostLibrary.instance.items.Find(i => i.id == boostID);

            LevelBuyBoostWindow window = current.GetComponent<LevelBuyBoostWindow>();
            window.title.text = LocaleManager.instance.GetItem(boostItem.title);
            // Icon name is built from the id, e.g. id 3 gives "item_market_3".
            window.iconBoost.spriteName = "item_market_" + boostItem.id;
            window.desc.text = LocaleManager.instance.GetItem(boostItem.description);
            window.btnBuy.transform.Find("Price").GetComponent<UILabel>().text = boostItem.price.count.ToString();
            // Balance is read for the currency item fetched with id 2.
            window.moneyProfile.text = UserData.instance.money.GetCount(CurrencyLibrary.instance.GetItem(2)).ToString();
        }
    }

    protected override void Update()
    {
        base.Update();

        // Triggers when the layout chosen by Load is not active in the hierarchy; Load then picks
        // the layout again from Screen.orientation and refills all texts with the stored id and
        // callbacks.
        if ((current == uiLandscape && !uiLandscape.activeInHierarchy) || (current == uiPortrait && !uiPortrait.activeInHierarchy))
        {
            current = uiLandscape.activeInHierarchy ? uiLandscape : uiPortrait;
            Load (boostID,confirmCallback,cancelCallback);
        }
    }
}

/*
 * Drives one market window, which either sells a single boost in bundles of 1, 5 or 10 or sells a
 * pack of several drops. Load must run before any click, because it stores the library item and
 * the refresh callback that every buy handler uses. Each purchase first compares the balance of
 * the first currency against the price. If the balance is short, it opens the bank through a
 * connection check. Otherwise it logs the transaction, deducts the money, applies the drops, adds
 * to LevelScene.LevelSpent, plays a sound and invokes the callback. Start and OnDestroy bracket a
 * "Market" tracking session.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WindowMarketController : MonoBehaviour
{
    [SerializeField]
    public GameObject packPanel;

    [SerializeField]
    public GameObject boostPanel;

    [SerializeField]
    public UISprite iconBoost;

    [SerializeField]
    public UISprite iconPack;

    [SerializeField]
    public UILabel marketWindowTitle;

    [SerializeField]
    public UILabel yourItems;

    [SerializeField]
    public UILabel descItems;

    [SerializeField]
    public GameObject buyPack;

    [SerializeField]
    public UILabel packPrice;


    [SerializeField]
    public UISprite iconX1;

    [SerializeField]
    public UILabel boostCountX1;

    [SerializeField]
    public GameObject buyBtnX1;

    [SerializeField]
    public UILabel priceX1;


    [SerializeField]
    public UISprite iconX5;

    [SerializeField]
    public UILabel boostCountX5;

    [SerializeField]
    public GameObject buyBtnX5;

    [SerializeField]
    public UILabel priceX5;

    [SerializeField]
    public UILabel discountX5;

    
    [SerializeField]
    public UISprite iconX10;

    [SerializeField]
    public UILabel boostCountX10;

    [SerializeField]
    public GameObject buyBtnX10;

    [SerializeField]
    public UILabel priceX10;

    [SerializeField]
    public UILabel discountX10;

    [SerializeField]
    public GameObject packItem;

    [SerializeField]
    public GameObject pack;

    [SerializeField]
    public GameObject gridPack;

    MarketLibItem market;

    /// <summary>
    /// Callback that Load receives and that runs after every successful purchase, for example to
    /// refresh owned counts.
    /// </summary>
    Action userBoost;

    void Start()
    {
        DebugLogger.StartTracking("Market");
    }

    public void Load(MarketLibItem item, Action userBoost)
    {
        market = item;
        this.userBoost = userBoost;

        this.marketWindowTitle.text = LocaleManager.instance.GetItem(item.title);       

        //boost or pack
        List<BoostDropItem> boosts = item.drops.GetBoostItems();

        // A non-empty description selects the boost layout. That branch reads boosts[0], so it
        // expects at least one boost drop.
        if (item.description != string.Empty)
        {
            boostPanel.SetActive(true);
            packPanel.SetActive(false);

            this.descItems.text = LocaleManager.instance.GetItem(item.description);
            this.iconBoost.spriteName = "item_market_" + boosts[0].libItem;

            //1 item
            UIEventListener.Get(buyBtnX1).onClick += OnClickBuyX1;
            priceX1.text = item.price.count.ToString();
            this.iconX1.spriteName = "item_market_" + boosts[0].libItem;
            this.boostCountX1.text = item.drops.GetBoostItems()[0].count.ToString();

            //5items
            UIEventListener.Get(buyBtnX5).onClick += OnClickBuyX5;
            // The bundle price uses actionPrice and the discount label shows the full price. With
            // actionPrice 8 and price 10, the labels show 40 and 50.
            this.priceX5.text = (item.actionPrice.count * 5).ToString();
            this.discountX5.text = (item.price.count * 5).ToString();
            this.iconX5.spriteName = "item_market_" + boosts[0].libItem;
            this.boostCountX5.text = (item.drops.GetBoostItems()[0].count * 5).ToString();

            //10items
            UIEventListener.Get(buyBtnX10).onClick += OnClickBuyX10;
            this.priceX10.text = (item.actionPrice.count * 10).ToString();
            this.discountX10.text = (item.price.count * 10).ToString();
            this.iconX10.spriteName = "item_market_" + boosts[0].libItem;
            this.boostCountX10.text = (item.drops.GetBoostItems()[0].count * 10).ToString();

            // The label shows the user's current stock of this boost, or "0" when the user has no
            // entry for it.
            if (UserData.instance.boosts.ContainsKey(item.drops.GetBoostItems()[0].libItem))
            {
                this.yourItems.text = UserData.instance.boosts[item.drops.GetBoostItems()[0].libItem].ToString();
            }
            else
            {
                this.yourItems.text = "0";
            }

        }
        else
        {
            boostPanel.SetActive(false);
            packPanel.SetActive(true);

            UIEventListener.Get(buyPack).onClick += OnClickBuyPack;
            // The pack icon name inserts a 0 before the id, so id 3 gives "item_market_03".
            this.iconPack.spriteName = "item_market_0" + item.id;
            this.packPrice.text = item.price.count.ToString();

            if (boosts.Count != 0)
            {

                // A fresh grid clone is parented under pack and holds two rows, line1 and line2.
                var go = (GameObject)Instantiate(this.gridPack);
                pack.SetActive(true);
                go.transform.parent = this.pack.transform;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;

                var line1 = go.transform.Find("line1").GetComponent<UIGrid>();
                var line2 = go.transform.Find("line2").GetComponent<UIGrid>();

                for (int i = 0; i < boosts.Count; i++)
                {
                    // Magic wave drops are not shown in the pack grid, though the purchase still
                    // applies the full drop set.
                    if (boosts[i].libItem == BoostLibrary.ID_MAGIC_WAVE)
                        continue;
                    
                    var goItem = (GameObject)Instantiate(this.packItem);
                    goItem.transform.Find("icon").GetComponent<UISprite>().spriteName = "item_market_" + boosts[i].libItem;
                    goItem.transform.Find("count").GetComponent<UILabel>().text = boosts[i].count.ToString();

                    // line1 fills up to 4 icons before line2 takes the next 4. A ninth icon onward
                    // is instantiated but placed in neither row.
                    if (line1.transform.childCount < 4)
                    {
                        goItem.transform.parent = line1.transform;
                        goItem.transform.localScale = Vector3.one;
                        goItem.gameObject.SetActive(true);
                        line1.AddChild(goItem.transform);
                    }
                    else
                        if (line2.transform.childCount < 4)
                        {
                            goItem.transform.parent = line2.transform;
                            goItem.transform.localScale = Vector3.one;
                            goItem.gameObject.SetActive(true);
                            line2.AddChild(goItem.transform);
                        }
                }
            }
        }
    }

    void OnClickBuyPack(GameObject btn)
    {
        DebugLogger.StepTracking("Market", "OnClickBuyPack");

        // The pack price is checked against the first currency in CurrencyLibrary. When the
        // balance is short, the bank is offered and nothing is charged.
        if (UserData.instance.money.GetCount(CurrencyLibrary.instance.items[0]) < market.price.count)
        {
            NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank, null);

            return;
        }

        LogTable.AddTransactionBuy(
            UserData.instance.levelStatistics.currentLevel,
            LogTable.TransactionType.MARKET,
            this.market.id,
            this.market.price.count
        );

        FacebookEventManager.LogMoneySpent(
            LogTable.TransactionType.MARKET,
            this.market.id,
            this.market.price.count
        );

        // The money is deducted only after both logging calls have recorded the price.
        UserData.instance.money.SubtractMoney(this.market.price);

        UserData.instance.ApplyDrops(this.market.drops);

        // The purchase price is added to the running spend total for the level.
        LevelScene.LevelSpent += this.market.price.count;

        AudioManager.instance.Play("buy", false, null);
        // Notifies the owner, such as MarketPanel.UpdateInfo, so that counts shown in other
        // windows update.
        userBoost();
    }

    void OnClickBuyX1(GameObject btn)
    {
        DebugLogger.StepTracking("Market", "OnClickBuyX1");

        // Single purchase compares against price.count, not actionPrice.
        if (UserData.instance.money.GetCount(CurrencyLibrary.instance.items[0]) < market.price.count)
        {
            NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank, null);
            return;
        }

        LogTable.AddTransactionBuy(
           UserData.instance.levelStatistics.currentLevel,
           LogTable.TransactionType.MARKET,
           this.market.id,
           this.market.price.count
       );

        FacebookEventManager.LogMoneySpent(
            LogTable.TransactionType.MARKET,
            this.market.id,
            this.market.price.count
        );


        UserData.instance.money.SubtractMoney(this.market.price);

        UserData.instance.ApplyDrops(this.market.drops);

        LevelScene.LevelSpent += this.market.price.count;

        AudioManager.instance.Play("buy", false, null);

        userBoost();
    }

    void OnClickBuyX5(GameObject btn)
    {
        DebugLogger.StepTracking("Market", "OnClickBuyX5");

        // The charged amount is parsed back from the label that Load filled, which is actionPrice
        // × 5.
        int price = Convert.ToInt32(priceX5.text);
        if (UserData.instance.money.GetCount(CurrencyLibrary.instance.items[0]) < price)
        {
            NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank, null);

            return;
        }

        LogTable.AddTransactionBuy(
           UserData.instance.levelStatistics.currentLevel,
           LogTable.TransactionType.MARKET,
           this.market.id,
           price
       );

        FacebookEventManager.LogMoneySpent(
           LogTable.TransactionType.MARKET,
           this.market.id,
           price
       );

        // Deducts by adding a negative count to the first currency by name, rather than through
        // SubtractMoney.
        UserData.instance.money.AddCount(CurrencyLibrary.instance.items[0].name, -price);

        // The drop set is applied once per unit bought, so five times here.
        for (int i = 0; i < 5; i++)
        {
            UserData.instance.ApplyDrops(this.market.drops);
        }

        LevelScene.LevelSpent += price;  

        AudioManager.instance.Play("buy", false, null);
        userBoost();
    }

    void OnClickBuyX10(GameObject btn)
    {
        DebugLogger.StepTracking("Market", "OnClickBuyX10");
      
        // Same flow as the five-unit purchase, with the price read from the ten-unit label and
        // drops applied ten times.
        int price = Convert.ToInt32(priceX10.text);
        if (UserData.instance.money.GetCount(CurrencyLibrary.instance.items[0]) < price)
        {
            NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank, null);
            
            return;
        }

        LogTable.AddTransactionBuy(
           UserData.instance.levelStatistics.currentLevel,
           LogTable.TransactionType.MARKET,
           this.market.id,
           price
       );

        FacebookEventManager.LogMoneySpent(
           LogTable.TransactionType.MARKET,
           this.market.id,
           price
       );

        UserData.instance.money.AddCount(CurrencyLibrary.instance.items[0].name, -price);

        for (int i = 0; i < 10; i++)
        {
            UserData.instance.ApplyDrops(this.market.drops);
        }


        LevelScene.LevelSpent += price;    
        
        AudioManager.instance.Play("buy", false, null);

        userBoost();
    }

    void OnDestroy()
    {
        // Closes the tracking session that Start opened.
        DebugLogger.FinishTracking("Market");
    }
}

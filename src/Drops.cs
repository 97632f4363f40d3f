/*
 * Reward bundle parsed from a JSON token into money, boost and life lists plus a fortune turn
 * count. Money entries come from each CurrencyLibrary.CURRENCY key present on the token, boosts
 * from both the "boost" and "boost_list" arrays, and one life entry from "living". The items
 * property merges the lists, while the getters feed reward grants and icon display.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class Drops {

    [SerializeField] private List<MoneyDropItem> _money;
    [SerializeField] private List<BoostDropItem> _boosts;
    [SerializeField] private List<LifeDropItem> _lifes;
    [SerializeField] private int fortuneTurn; 

    public Drops(JToken source) {
        _money = new List<MoneyDropItem>();
        _boosts = new List<BoostDropItem>();
        _lifes = new List<LifeDropItem>();
        CreateAndLoadItems(source);
    }

    /// <summary>
    /// Builds a new list on each read, in money, boost, life order; editing it leaves the stored
    /// lists unchanged.
    /// </summary>
    public List<BaseDropItem> items {
        get {
            var items = new List<BaseDropItem>();
            items.AddRange(_money.ToArray());
            items.AddRange(_boosts.ToArray());
            items.AddRange(_lifes.ToArray());
            return items;
        }
    }

    private void CreateAndLoadItems(JToken source) {
        foreach (string key in CurrencyLibrary.CURRENCY) {
            if (source.SelectToken(key) != null) {
                _money.Add(new MoneyDropItem(source, key));
            }
        }

        if (source.SelectToken("boost") != null) {
            // Both arrays feed one list, so a token with both keys keeps the "boost" entries
            // first.
            foreach (JToken elem in source["boost"]) {
                _boosts.Add(new BoostDropItem(elem));
            }
        }

        if (source.SelectToken("boost_list") != null) {
            foreach (JToken elem in source["boost_list"]) {
                _boosts.Add(new BoostDropItem(elem));
            }
        }

        if (source.SelectToken("living") != null) {
            _lifes.Add(new LifeDropItem(source));
        }

        if (source.SelectToken("fortune_turn") != null) {
            // Stays 0 when the key is absent.
            fortuneTurn = (int)source["fortune_turn"];
        }

    }

    /// <summary>
    /// Returns the internal list itself, so callers that add or remove entries change this bundle.
    /// </summary>
    public List<BoostDropItem> GetBoostItems()
    {
        return _boosts;
    }

    /// <summary>
    /// Returns the first life entry or null; at most one is ever added.
    /// </summary>
    public LifeDropItem GetLivesItem()
    {
        foreach (LifeDropItem life in _lifes)
        {
            return life;
        }
        return null;
    }

    /// <summary>
    /// Counts only the money entry whose key is exactly "currency", returning its count or 0.
    /// </summary>
    public int GetCurrency2Count()
    {
        foreach (MoneyDropItem moneyItem in _money)
        {
            if (moneyItem.currency == "currency")
            {
                return moneyItem.count;
            }
        }
        return 0;
    }
    public int GetFortuneTune()
    {
        return fortuneTurn;
    }

    /// <summary>
    /// Currency wins first, then a shared icon for several boosts, then an icon per boost id;
    /// unknown ids and empty bundles give an empty string.
    /// </summary>
    public string GetIcon()
    {
        if (GetCurrency2Count() > 0)
        {
            return "ico_currency_144x144";
        }
        if (GetBoostItems().Count > 0)
        {
            if (GetBoostItems().Count > 1)
            {
                return "item_17_75x75";
            }
            else
            {

                    List<BoostDropItem> list = GetBoostItems();

                    BoostLibItem item = BoostLibrary.instance.GetItem(list[0].libItem);
                    int id = item.id;
                    Debug.Log(id);
                    switch (id)
                    {
                        case 1:
                            return "item_04_100x100";
                        case 7:
                            return "item_09_100x100";
                        case 8:
                            return "item_08_100x100";
                        case 9:
                            return "item_03_100x100";
                        case 10:
                            return "item_06_100x100";
                        case 11:
                            return "item_10_100x100";
                    }
             
            }
        }
        return string.Empty;
    }
}

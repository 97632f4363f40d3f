/*
 * Holds the player's balance per currency name, starting with a zero "currency" entry. Load reads
 * only the names listed in CurrencyLibrary.CURRENCY. LoadFromSave takes every key from the saved
 * object that ToJson wrote. Each AddCount fires onMoneyChange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class PlayerMoneyData
{
    public PlayerMoneyData()
    {
        counts.Add("currency", 0);
    }

    public delegate void MoneyChangeDelegate();
    public MoneyChangeDelegate onMoneyChange;

    Dictionary<string, int> counts = new Dictionary<string, int>();

    public void Load(JToken source)
    {
        foreach (var item in CurrencyLibrary.CURRENCY)
        {
            if (source[item] == null)
                continue;
            
            counts[item] = (int)source[item];
        }
    }

    /// <summary>
    /// Accepts the string values that ToJson writes as well as numbers, because Convert.ToInt32
    /// parses either.
    /// </summary>
    public void LoadFromSave(JToken source)
    {
        var data = Newtonsoft.Json.Linq.JObject.Parse(source.ToString());

        foreach(var item in data)
        {
            int key = Convert.ToInt32(item.Value);

            counts[item.Key] = key;
        }
    }

    public int GetCount(CurrencyLibItem currency)
    {
        if (!counts.ContainsKey(currency.name)) return 0;

        return counts[currency.name];
    }

    public int GetCount(string currencyName)
    {
        if (!counts.ContainsKey(currencyName)) return 0;

        return counts[currencyName];
    }

    /// <summary>
    /// An unknown currency starts from 0, so a negative delta can create a negative balance.
    /// </summary>
    public void AddCount(string currency, int delta)
    {
        counts[currency] = GetCount(currency) + delta;
        if (onMoneyChange != null) onMoneyChange();
    }

    public bool TestCovers(Price price)
    {
        foreach (var currency in price.counts.Keys)
        {
            if (GetCount(currency) < price.GetCount(currency))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Makes no coverage check and fires onMoneyChange once per currency in the price; TestCovers
    /// is the matching check.
    /// </summary>
    public void SubtractMoney(Price price)
    {
        foreach (var currency in price.counts.Keys)
        {
            AddCount(currency, -price.GetCount(currency));
        }
    }

    public JObject ToJson()
    {
        JObject data = new JObject();

        foreach (var item in counts)
        {
            var key = item.Key.ToString();
            var value = item.Value.ToString();

            data.Add(key, value);
        }

        return data;
    }

}

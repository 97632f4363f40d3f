/*
 * Holds a price as a serializable currency-to-amount dictionary built from a JSON object. Only
 * currencies listed in CurrencyLibrary.CURRENCY with a positive amount are stored. The last one
 * stored becomes the default currency that count reports.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using PriceDict;

[Serializable]
public class Price
{
    [SerializeField] string defaultCurrency;

    [SerializeField] public PriceDict.StringIntDict counts;

    public Price(JToken source = null)
    {
        counts = new StringIntDict();

        // A null source or an empty JSON array leaves the price empty.
        if (source == null || source.ToString() == "[]") return;

        foreach (var item in CurrencyLibrary.CURRENCY)
        {
            if (source[item] == null)
                continue;

            SetManual(item, (int)source[item]);
        }
    }

    /// <summary>
    /// Zero or negative amounts are ignored and do not change the default currency.
    /// </summary>
    public void SetManual(string currency, int count)
    {
        if (count > 0)
        {
            counts.Set(currency, count);
            defaultCurrency = currency;
        }
    }

    public int count
    {
        get
        {
            return counts.GetValue(defaultCurrency) != 0 ? counts.GetValue(defaultCurrency) : 0;
        }
    }

    public int GetCount(string currency) { return counts.GetValue(currency) != 0 ? counts.GetValue(currency) : 0; }
}

namespace PriceDict
{
    [System.Serializable]
    public class StringIntDict : SerializeDictionary<string, int, StringIntPair>
    {
        public StringIntDict()
        {
        }

        public void Set(string key, int value)
        {
            Set(new StringIntPair(key, value));
        }
    }

    [Serializable]
    public class StringIntPair : SerializeKeyAndValue<string, int>
    {
        public StringIntPair(string key, int value) : base(key, value) { }
    }
}

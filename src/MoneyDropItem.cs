/*
 * Currency reward whose count is read from the token field named by the given currency key; only a
 * zero count is empty.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class MoneyDropItem : BaseDropItem {
    [SerializeField] public string currency;
    [SerializeField] public int count;

    public MoneyDropItem(JToken source, string currency) : base(source) {
        this.currency = currency;
        count = (int)source[currency];
    }

    public override bool isEmpty
    {
        get {
            return count == 0;
        }
    }
}

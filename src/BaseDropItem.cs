/*
 * Abstract base for JSON-built drop items; subclasses decide when empty.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

[System.Serializable]
public abstract class BaseDropItem {
    public BaseDropItem(JToken source) {
        
    }

    public abstract bool isEmpty { get; }
}

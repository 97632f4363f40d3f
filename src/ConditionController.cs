/*
 * Displays one goal counter as an icon plus either a single label or a current/total pair under
 * the ItemsCount child; SetCurrentValue and SetTotalValue each rewrite the pair from both stored
 * values, so they can be called in either order.
 */
using UnityEngine;

public class ConditionController : MonoBehaviour {
    [SerializeField]
    private UISprite icon;

    [SerializeField]
    private UILabel label;

    private int currentValue;
    private int totalValue;
	
    public void SetIcon( string iconName ) {
        icon.spriteName = iconName;
    }
	
    public void SetCurrentValue( int value, bool withTotalValue = true ) {
        currentValue = value;

        label.text = currentValue.ToString();
		
        // With the total shown, the single label is hidden and ItemsCount shows, for example, "7"
        // and "/12".
        if (withTotalValue) {
            GameObject itemsCount = transform.Find("ItemsCount").gameObject;
            itemsCount.SetActive(true);
            itemsCount.GetComponent<UILabel>().text = label.text;
            itemsCount.transform.Find("TotalCount").GetComponent<UILabel>().text = "/" + totalValue;
            label.gameObject.SetActive(false);
        }
    }

    public void SetTotalValue( int value) {
        totalValue = value;
        GameObject itemsCount = transform.Find("ItemsCount").gameObject;
        itemsCount.SetActive(true);
        itemsCount.GetComponent<UILabel>().text = currentValue.ToString();
        itemsCount.transform.Find("TotalCount").GetComponent<UILabel>().text = "/" + totalValue;
        label.gameObject.SetActive(false);
    }

    /// <summary>
    /// Passing false refreshes only the single label, leaving ItemsCount as it was.
    /// </summary>
    public void UpdateCount() {
        SetCurrentValue(currentValue, false);
    }
}

/*
 * Widens the title background sprite on this object at Start so it is 100 units wider than the
 * child label named TitleLabel. For example, a label 240 wide gives a background 340 wide.
 */
using UnityEngine;

public class WindowTitle : MonoBehaviour
{
    private void Start()
    {
        AdjustBackgroundSize();
    }

    private UILabel GetLabel()
    {
        // transform.Find returns null when there is no child with this name, and the next line
        // would then throw.
        Transform label = transform.Find("TitleLabel");
        GameObject labelObject = label.gameObject;
        UILabel uiLabel = labelObject.GetComponent<UILabel>();
        return uiLabel;
    }

    private int GetLabelWidth()
    {
        UILabel label = GetLabel();
        int width = label.width;
        return width;
    }

    private UISprite GetSprite()
    {
        GameObject background = this.gameObject;
        UISprite sprite = background.GetComponent<UISprite>();
        return sprite;
    }

    private void AdjustBackgroundSize()
    {
        int paddings = 100;
        int labelWidth = GetLabelWidth();
        UISprite background = GetSprite();

        background.width = paddings + labelWidth;
    }
}

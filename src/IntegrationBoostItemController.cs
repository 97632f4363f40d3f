/*
 * Shows one boost reward as its library sprite plus a count label; calling Load again replaces
 * both.
 */
using UnityEngine;

public class IntegrationBoostItemController : MonoBehaviour
{
    [SerializeField]
    private UISprite _icon;
    [SerializeField]
    private UILabel _boostCount;

    public void Load(BoostLibItem libItem, int boostCount)
    {
        _icon.spriteName = libItem.getSpriteName();
        _boostCount.text = boostCount.ToString();
    }
}

/*
 * View half of the ask-boost window. It exposes the buy panel, ask panel and close button to the
 * controller. It fills in the boost's localized title and description, its icon and the number of
 * boosts the market item grants.
 */
using UnityEngine;

using Assets.Game.Scripts.SocialNetworking;
using Garmerel.Native.Crossplatform;

public class AskBoostWindowView : MonoBehaviour {
    [SerializeField]
    private WindowPanelView buyPanel;
    [SerializeField]
    private WindowSocialPanelView askPanel;
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private UILabel boostDescription;
    [SerializeField]
    private UISprite boostIcon;
    [SerializeField]
    private UILabel boostTitle;
    [SerializeField]
    private UILabel boostCount;

    public WindowPanelView BuyPanel
    {
        get
        {
            return this.buyPanel;
        }
    }

    public WindowSocialPanelView AskPanel
    {
        get
        {
            return this.askPanel;
        }
    }

    public GameObject CloseBtn
    {
        get
        {
            return this.closeBtn;
        }
    }

    public void LoadBoostInfo(BoostLibItem boostLibItem, MarketLibItem marketLib)
    {
        // Title and description are locale keys looked up through LocaleManager.
        this.boostDescription.text = LocaleManager.instance.GetItem(boostLibItem.description);
        this.boostTitle.text = LocaleManager.instance.GetItem(boostLibItem.title);
        this.boostIcon.spriteName = boostLibItem.getSpriteName();

        // Sums the count of every boost drop in the market item; drops of 2 and 3 show 5.
        int count = 0;
        foreach (BoostDropItem drop in marketLib.drops.GetBoostItems())
        {
            count += drop.count;
        }
        this.boostCount.text = count.ToString();
    }

}

/*
 * Offers the player more lives. Start prices a bundle covering the missing lives, shows the
 * current count out of five, and, when no ad is ready, hides the Ask group and shifts the Buy
 * group left. Buying spends money and applies the bundle's drops, or closes and opens the bank
 * when money falls short. Watching an ad grants the one-life bundle's drops, and a failed ad shows
 * an alert that reopens this window. OnDestroy ends debug tracking and detaches the ad callbacks.
 */
using System;
using UnityEngine;

public class NoLivesWindowController : WindowController 
{
    [SerializeField]
	private GameObject closeBtn;
    [SerializeField]
	private GameObject buyBtn;
    [SerializeField]
	private GameObject askBtn;

	[SerializeField]
	private UILabel buyLabel;

    [SerializeField]
	private UILabel buyCountLabel;


	[SerializeField]
	private UILabel livesCountLabel;
	
	private BoostLibItem boostItem;

    private GameObject askLifeGroup;
    private GameObject buyLifeGroup;

	protected override void Start()
	{
        DebugLogger.StartTracking("Lives");
		base.Start();

		// Must run before any purchase: OnBuyClick reads boostItem, which stays null when lives
		// are already full, so buying then does nothing.
		LoadMarketItem ();

		UIEventListener.Get(closeBtn).onPress += OnCloseClick;
		UIEventListener.Get(buyBtn).onPress += OnBuyClick;
		UIEventListener.Get(askBtn).onPress += OnVideoClick;
		livesCountLabel.text = UserData.instance.life.count + "/5";
        bool adReady = AdvertisementManager.Instance.CheckReadyFlag();
        if (!adReady)
        {
            Debug.Log("Advertisement not available");
            // GameObject.Find searches the whole scene by name, so this takes the first active
            // objects named Ask and Buy.
            askLifeGroup = GameObject.Find("Ask");
            askLifeGroup.SetActive(false);
            buyLifeGroup = GameObject.Find("Buy");
            buyLifeGroup.transform.localPosition += new Vector3(-130f, 0f, 0f);
        }
    }

    public void Load() 
    {
        Open();
    }

    private void OnCloseClick(GameObject btn, bool isPressed) 
    {
        if(isPressed) 
        {
            Close();
        }
    }
    
    private void OnBuyClick(GameObject btn, bool isPressed) 
    {
        DebugLogger.StepTracking("Lives", string.Format("OnBuyClick btn {0} press {1}", btn, isPressed));
        if (!isPressed)
        {
            return;
        }
        if (boostItem == null)
        {
            return;
        }
        // TestCovers checks the balance against the price; the purchase is logged before the money
        // is subtracted and the drops are applied.
        if (UserData.instance.money.TestCovers(boostItem.price))
        {
            LogTable.AddTransactionBuy(UserData.instance.levelStatistics.currentLevel, LogTable.TransactionType.MARKET, boostItem.id, boostItem.price.count);
            FacebookEventManager.LogMoneySpent(LogTable.TransactionType.MARKET, boostItem.id, boostItem.price.count);
            UserData.instance.money.SubtractMoney(boostItem.price);
            OnReward();
        } else
        {
            Close();
            // The bank is shown only once the connection check passes; null is given as the other
            // callback.
            NetworkChecker.CheckConnection(new Action(WindowsManager.instance.ShowBank), null);
        }
        
    }

    private void OnAskClick(GameObject btn, bool isPressed) 
    {
        DebugLogger.StepTracking("Lives", string.Format("OnAskClick btn {0} press {1}", btn, isPressed));
        if (!isPressed)
        {
            return;
        }
		if (!SettingsManager.IsSynchronized)
		{
			WindowsManager.instance.ShowAuth();
		} else
		{
			SceneManager.instance.ShowFriends();
		}
		Close();
    }

    private void OnVideoClick(GameObject btn, bool isPressed)
    {
        DebugLogger.StepTracking("Lives", string.Format("OnVideoClick btn {0} press {1}", btn, isPressed));
        if (!isPressed)
        {
            return;
        }
        bool adReady = AdvertisementManager.Instance.CheckReadyFlag();
        if (adReady)
        {
            // The reward and failure callbacks are assigned rather than added, replacing whatever
            // the ad manager held, just before the ad is shown.
            NetworkChecker.CheckConnection(delegate ()
            {
                AdvertisementManager.Instance.OnReward = new Action(OnAdvReward);
                AdvertisementManager.Instance.OnFiled = new Action(OnAdFailed);
                AdvertisementManager.Instance.ShowAdvertisement();
            }, null);
        }
        else
        {
            Debug.Log("#@ShowAdvertisement fail");
        }
    }

    void OnReward()
    {
        UserData.instance.ApplyDrops(boostItem.drops);
        Close();
    }

    void OnAdvReward()
    {
        // An ad always rewards the one-life bundle, however many lives are missing.
        BoostLibItem BoostItem = BoostLibrary.instance.GetLivePurchase(1);
        UserData.instance.ApplyDrops(BoostItem.drops);
        Close();

    }
    void OnAdFailed()
    {
        // The alert's callback reopens the no-lives window when it is dismissed, while this
        // instance closes right away.
        WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("error-unity-ads-title"), LocaleManager.instance.GetItem("error-unity-ads"), false, delegate() {
            WindowsManager.instance.ShowNoLives();
        });
        Close();
    }

	private void LoadMarketItem(){
        DebugLogger.StepTracking("Lives", "LoadMarketItem");
        // Example: with maxCount 5 and count 2, lives is 3, so the three-life bundle is loaded,
        // its price fills {num} and 3 fills {n}; at full lives neither label nor boostItem is set.
        int lives = UserData.instance.life.maxCount - UserData.instance.life.count;

		if (lives > 0)
        {
            boostItem = BoostLibrary.instance.GetLivePurchase(lives);
            buyCountLabel.text = LocaleManager.instance.GetItem("window-no-lives-buy").Replace("{num}", boostItem.price.count.ToString());
			buyLabel.text = LocaleManager.instance.GetItem("window-no-lives-plus", "{n}", lives);
		}
	}

    private void OnDestroy()
    {
        DebugLogger.FinishTracking("Lives");
        // Removing the handlers stops the ad manager from calling back into this destroyed window.
        AdvertisementManager.Instance.OnReward -= OnAdvReward;
        AdvertisementManager.Instance.OnFiled -= OnAdFailed;
    }
}

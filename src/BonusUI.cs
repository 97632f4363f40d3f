/*
 * Drives the bonus scene's header: the settings, back, bank and lives buttons, and money and life
 * labels that Start subscribes to UserData change events and OnDestroy unsubscribes. An
 * orientation change swaps the portrait and landscape roots and, in portrait, lines the button
 * group up horizontally with the object named "Owl". Back runs the static onCloseAction when it is
 * set, otherwise it shows the map.
 */
using System;
using UnityEngine;

public class BonusUI : BaseUI
{
    [SerializeField] UITexture back;
    [SerializeField] GameObject settingsBtn;
    [SerializeField] GameObject backBtn;
    [SerializeField] GameObject moneyBtn;
    [SerializeField] GameObject livesBtn;
    [SerializeField] UILabel moneyCountLabel;
    [SerializeField] UILabel lifeCountLabel;
    [SerializeField] UILabel lifeTimeLabel;
    [SerializeField] Transform buttons;
    [SerializeField] GameObject uiLandscape;
    [SerializeField] GameObject uiPortait;
    /// <summary>
    /// Being static, it is shared by all instances and lasts beyond this object, so whatever sets
    /// it decides where Back leads.
    /// </summary>
    public static System.Action onCloseAction;

    protected override void Awake()
    {
        base.Awake();
        UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
        UIEventListener.Get(backBtn).onClick += OnBackClick;
        UIEventListener.Get(moneyBtn).onClick += OnMoneyClick;
        UIEventListener.Get(livesBtn).onClick += OnLivesClick;

    }

    protected override void Start()
    {
        base.Start();

        UserData.instance.money.onMoneyChange += OnMoneyChange;
        // Called once right away so the label shows the current value before any change event
        // fires.
        OnMoneyChange();

        UserData.instance.life.onLifesChange += OnLifesChange;
        OnLifesChange();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing stops the events from calling into this destroyed component.
        UserData.instance.money.onMoneyChange -= OnMoneyChange;
        UserData.instance.life.onLifesChange -= OnLifesChange;
    }

    protected override void UpdateOrientation(ScreenOrientation newOrientation)
    {
        base.UpdateOrientation(newOrientation);
        if (newOrientation == ScreenOrientation.Portrait  ||  newOrientation == ScreenOrientation.PortraitUpsideDown)
        {
            uiPortait.SetActive(true);
            uiLandscape.SetActive(false);
            // Needs a scene object named "Owl"; GameObject.Find returns null otherwise, and
            // .transform would throw.
            var owl = GameObject.Find("Owl").transform;
            buttons.transform.localPosition = Vector3.zero;
            // Takes the Owl's world x while keeping the buttons' current world y and this object's
            // z, then shifts them by (-220, -200) in local space.
            buttons.transform.position = new Vector3(owl.position.x,buttons.transform.position.y,transform.position.z);
            buttons.localPosition += new Vector3(-220, -200, 0);
        }
        else
        {
            uiPortait.SetActive(false);
            uiLandscape.SetActive(true);
            var owl = GameObject.Find("Owl").transform;
            buttons.transform.localPosition = Vector3.zero;
        }
    }


    void Resize()
    {
        FitBack();
    }

    void FitBack()
    {
        // Scales uniformly by the larger axis ratio so that the image covers the screen on both
        // axes. Example: with ratio 1, a 1920x1080 screen and a 1024x1024 texture, scaleX is 1.875
        // and scaleY about 1.05, so the scale is 1.875.
        float scaleX = (float)Screen.width * ratio / (float) back.width;
        float scaleY = (float)Screen.height * ratio / (float) back.height;

        back.transform.localScale = Vector3.one;
        back.transform.localScale *= Math.Max(scaleX, scaleY);
    }

    void OnSettingsClick(GameObject btn)
    {
        WindowsManager.instance.ShowSettings();
    }

    void OnBackClick(GameObject btn)
    {
        if (onCloseAction != null)
        {
            onCloseAction();
        }else
        {
            SceneManager.instance.ShowMap();
        }
    }

    void OnMoneyClick(GameObject btn)
    {
        // The bank opens only if the connection check invokes the callback.
        NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank);
    }

    void OnLivesClick(GameObject btn)
    {
        WindowsManager.instance.ShowNoLives();
    }

    void OnLifesChange()
    {
        // Shown as count over maximum, for example "3/5".
        lifeCountLabel.text = UserData.instance.life.count + "/" + UserData.instance.life.maxCount;
    }

    void OnMoneyChange()
    {
        var currencyLibItem = CurrencyLibrary.instance.GetItem(2);
        moneyCountLabel.text = UserData.instance.money.GetCount(currencyLibItem).ToString();
    }

    void UpdateLifeTime()
    {
        // Repeats itself through this.Invoke only while lives are not full.
        if (!UserData.instance.life.isFull)
            this.Invoke(1, UpdateLifeTime);
    }
}

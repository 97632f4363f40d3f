/*
 * A supersale window that shows reward text and either a store link or a claim-reward button,
 * depending on whether the advertised app is installed. Show stores the close callback, fills the
 * labels by putting the reward value into localized templates, picks the view, wires the buttons
 * and then opens the window. Every button ends in CloseWindow, which runs the callback if one was
 * given and then closes. The reward button grants the reward first, and the store buttons open the
 * app URL first.
 */
using System;

using UnityEngine;

public class WindowSupersaleOfferController : WindowController
{
    /// <summary>
    /// Placeholder replaced by the reward value in both the title and the description templates.
    /// </summary>
    private const string MONEY_TEMPLATE = "{count}";

    [SerializeField] private UILabel _titleLabel;
    [SerializeField] private UILabel _descriptionLabel;
    [SerializeField] private UILabel _moneyCountOnButtonLabel;
    [SerializeField] private GameObject _closeButton;
    [SerializeField] private GameObject _rewardButton;
    [SerializeField] private GameObject _playStoreButton;
    [SerializeField] private GameObject _appStoreButton;

    private Action _onClose;

    public void Show(Action onClose)
    {
        _onClose = onClose;

        ShowView();
        Open(true);
    }

    private void ShowView()
    {
        string tmpString = LocaleManager.instance.GetItem("supersale_conditions_text");
        // For example, a template "Get {count} coins" with a RewardValue of 50 becomes "Get 50
        // coins".
        tmpString = tmpString.Replace(MONEY_TEMPLATE, SupersaleManager.Instance.RewardValue.ToString());
        _descriptionLabel.text = tmpString;
        tmpString = LocaleManager.instance.GetItem("supersale_offer_text");
        tmpString = tmpString.Replace(MONEY_TEMPLATE, SupersaleManager.Instance.RewardValue.ToString());
        _titleLabel.text = tmpString;
        // The button label shows the bare number, with no template.
        _moneyCountOnButtonLabel.text = SupersaleManager.Instance.RewardValue.ToString();
        SetView();
        InitializeButtonsEvents();
    }

    private void SetView()
    {
        // Installed app: the reward button shows and both store buttons are hidden. Otherwise the
        // platform's store button shows and the reward button is hidden.
        if (SupersaleManager.Instance.IsAppInstalled)
        {
            ShowAppInstalledView();
        }
        else
        {
            ShowDefaultView();
        }
    }

    private void ShowDefaultView()
    {
        ShowStoreButton(true);
        _rewardButton.SetActive(false);
    }

    /// <summary>
    /// Toggles the store button for the current platform; the other store button is hidden.
    /// </summary>
    private void ShowStoreButton(bool isActive)
    {
        // Only the iPhone player counts as App Store; every other platform, the editor included,
        // gets the Play Store button.
        bool isAppStore = Application.platform == RuntimePlatform.IPhonePlayer;
        _playStoreButton.SetActive(isActive && !isAppStore);
        // The App Store button may be absent; the Play Store button is used without a null check.
        if (_appStoreButton != null)
        {
            _appStoreButton.SetActive(isActive && isAppStore);
        }
    }

    private void ShowAppInstalledView()
    {
        ShowStoreButton(false);
        _rewardButton.SetActive(true);
    }

    /// <summary>
    /// Handlers are removed before being added, so each Show call on the same instance keeps one
    /// handler per button.
    /// </summary>
    private void InitializeButtonsEvents()
    {
        if (_closeButton != null)
        {
            UIEventListener.Get(_closeButton).onClick -= OnCloseButtonClick;
            UIEventListener.Get(_closeButton).onClick += OnCloseButtonClick;
        }
        if (_rewardButton != null)
        {
            UIEventListener.Get(_rewardButton).onClick -= OnRewardButtonClick;
            UIEventListener.Get(_rewardButton).onClick += OnRewardButtonClick;
        }
        if (_playStoreButton != null)
        {
            UIEventListener.Get(_playStoreButton).onClick -= OnStoreButtonClick;
            UIEventListener.Get(_playStoreButton).onClick += OnStoreButtonClick;
        }
        if (_appStoreButton != null)
        {
            UIEventListener.Get(_appStoreButton).onClick -= OnStoreButtonClick;
            UIEventListener.Get(_appStoreButton).onClick += OnStoreButtonClick;
        }
    }

    private void OnCloseButtonClick(GameObject btn)
    {
        CloseWindow();
    }

    private void OnRewardButtonClick(GameObject btn)
    {
        SupersaleManager.Instance.GiveReward();
        CloseWindow();
    }

    private void OnStoreButtonClick(GameObject btn)
    {
        Application.OpenURL(SupersaleManager.Instance.AppUrl);
        CloseWindow();
    }

    private void CloseWindow()
    {
        if (_onClose != null)
        {
            // The callback runs before Close, while the window is still open.
            _onClose();
        }
        Close(false);
    }
}

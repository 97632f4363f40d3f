/*
 * Runs the settings window: sound and music toggles, account panel, sync, logout, leaderboard and
 * achievement screens, and the social group button. Start sets panel visibility by scene and sync
 * state, wires every button, labels the group button and draws both toggles. It then calls
 * UpdateUserPanel, whose choices override the earlier panel settings, and opens the window. Most
 * handlers close this window before showing another. Group membership is queried again when the
 * app resumes, and its answer can arrive after the window is gone, which CheckTick guards against.
 */
using System;
using static TALTETRA.Request;
using ZalmeNex;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using Garmerel.Native.Crossplatform;
using UnityEngine.SceneManagement;
using UnityEngine;
using Newtonsoft.Json.Linq;
using TALTETRA;


public class SettingsWindowController : WindowController
{
    /// <summary>
    /// The FB and OK ids are passed to the membership query in IsMemberGroup.
    /// </summary>
    [Serializable]
    private struct SocialGroupId
    {
        public string FbSocialGroup;
        public string VkSocialGroup;
        public string OkSocialGroup;
    }

    /// <summary>
    /// Links opened by OnJoinGroupClick; the FB link is the default.
    /// </summary>
    [Serializable]
    private struct SocialGroupUrl
    {
        public string FbSocialGroupUrl;

        public string VkSocialGroupUrl;

        public string OkSocialGroupUrl;
    }

    private static Action _loginSuccessCallback;

    private static Action _loginErrorCallback;

    private static Action _connectionFailedCallback;
    
    private static Action<bool, string> _onProfileChange;

    private static Action<bool> _onErrorCallback;

    private static Action _onConnectionFailed;

    [SerializeField]
    private UISprite _soundIcon;
    [SerializeField]
    private GameObject _soundTriger;
    [SerializeField]
    private UILabel _soundTrigerLabel;
    [SerializeField]
    private UISprite _soundBk;
    [SerializeField]
    private UISprite _musicIcon;
    [SerializeField]
    private GameObject _musicTriger;
    [SerializeField]
    private UILabel _musicTrigerLabel;
    [SerializeField]
    private UISprite _musicBk;
    
    [SerializeField]
    private GameObject _saveBtn;
    [SerializeField]
    private GameObject _panelNoAuth;
    [SerializeField]
    private GameObject _panelAuth;
    [SerializeField]
    private GameObject _loginBtn;
    [SerializeField]
    private GameObject _changeProfile;
    [SerializeField]
    private GameObject _notificationBtn;
    [SerializeField]
    private GameObject _topBtn;
    [SerializeField]
    private GameObject _honorsBtn;
    [SerializeField]
    private GameObject _exitBtn;
    [SerializeField]
    private GameObject _closeBtn;
    [SerializeField]
    private GameObject _joinGroupBtn;
    [SerializeField]
    private UILabel _userName;
    [SerializeField]
    private DownloadTexture _userAvatar;
    [SerializeField]
    private GameObject _helpBtn;
    [SerializeField]
    private UILabel _version;
    [SerializeField]
    private UILabel _uid;
    [SerializeField]
    private GameObject _joinGroupAuth;
    [SerializeField]
    private GameObject _joinGroupNoAuth;
    [SerializeField]
    private GameObject _privatePlicyBtn;

    [SerializeField]
    private SocialGroupId _socialGroupId;

    [SerializeField]
    private SocialGroupUrl _socialGroupUrl;

    protected override void Start()
    {
        showHider = true;

        base.Start();

        _version.text = "v " + DeviceInfo.BundleVersion;
        // Replaces the {uid} placeholder in the localized template with the user's uid.
        _uid.text = LocaleManager.instance.GetItem("window-settings-uid").Replace("{uid}", UserData.instance.uid);

        // Sets the first panel choice by scene; UpdateUserPanel at the end of Start sets these
        // panels again.
        _panelAuth.SetActive(false);

        if (SceneManager.instance.IsLevelScene())
        {
            _panelNoAuth.SetActive(true);
        }
        else
        {
            _panelNoAuth.SetActive(false);
            _panelAuth.SetActive(true);
        }

        // The toggles, exit, save, close and notification buttons act through onPress; the rest
        // use onClick.
        UIEventListener.Get(_soundTriger.gameObject).onPress += OnSoundClick;
        UIEventListener.Get(_musicTriger.gameObject).onPress += OnMusicClick;
        UIEventListener.Get(_loginBtn).onClick += OnLoginClick;
        UIEventListener.Get(_exitBtn).onPress += OnExitClick;
        UIEventListener.Get(_saveBtn).onPress += OnSaveClick;
        UIEventListener.Get(_changeProfile).onClick += OnChangeProfileClick;
        UIEventListener.Get(_closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(_helpBtn).onClick += OnHelpShow;
        UIEventListener.Get(_notificationBtn).onPress += OnNotificationShow;
        UIEventListener.Get(_topBtn).onClick += OnTopClick;
        UIEventListener.Get(_honorsBtn).onClick += OnHonorsClick;
        UIEventListener.Get(_privatePlicyBtn).onClick += OnPrivatePolicyClick;
        UIEventListener.Get(_joinGroupBtn).onClick += OnJoinGroupClick;

        // Exactly one of the two group variants is shown, chosen by sync state.
        _joinGroupAuth.SetActive(SettingsManager.IsSynchronized);
        _joinGroupNoAuth.SetActive(!SettingsManager.IsSynchronized);

        if (SettingsManager.IsSynchronized)
        {
            // Only the icon of the current platform stays visible; none shows if the platform is
            // not fb, vk or ok.
            _joinGroupAuth.transform.Find("fb").gameObject.SetActive(SettingsManager.IsPlatform(PlatformFB.name));
            _joinGroupAuth.transform.Find("vk").gameObject.SetActive(SettingsManager.IsPlatform("vk"));
            _joinGroupAuth.transform.Find("ok").gameObject.SetActive(SettingsManager.IsPlatform("ok"));

        }

        // Runs whether or not the user is synchronized, and always against the authorized variant.
        IsMemberGroup(_joinGroupAuth);

        UpdateTriger(AudioManager.instance.GetMusicEnabled(), _musicTriger, _musicBk, _musicIcon, _musicTrigerLabel);
        UpdateTriger(AudioManager.instance.GetSoundEnabled(), _soundTriger, _soundBk, _soundIcon, _soundTrigerLabel);

        UpdateUserPanel();
        Open();
    }

    private void OnPrivatePolicyClick(GameObject go)
    {
        if (DeviceInfo.IsNetworkAvailable())
        {
            Application.OpenURL("https://studio.example/privacy_policy");
        }
        else
        {
            WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("window-error-internet-alert-title"),
                   LocaleManager.instance.GetItem("window-error-internet-alert"));
        }
    }

    private void OnNotificationShow(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Close(false);
            WindowsManager.instance.ShowNotification();
        }
    }

    /// <summary>
    /// Without network nothing happens and the callback never runs; a failed authentication only
    /// writes a log line.
    /// </summary>
    private void AuthInGooglePlayServices(Action successCallBack)
    {
        if (DeviceInfo.IsNetworkAvailable())
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    successCallBack();
                }
                else
                {
                    Debug.Log("Social error");
                }
            });
        }
    }

    /// <summary>
    /// Unauthenticated users are signed in first, and the leaderboard opens only if that succeeds.
    /// </summary>
    private void OnTopClick(GameObject btn)
    {
        if(!Social.localUser.authenticated)
        {
            AuthInGooglePlayServices(Social.ShowLeaderboardUI);
            return;
        }        
        Social.ShowLeaderboardUI();
    }

    /// <summary>
    /// Same pattern as OnTopClick, for the achievements screen.
    /// </summary>
    private void OnHonorsClick(GameObject btn)
    {
        if (!Social.localUser.authenticated)
        {
            AuthInGooglePlayServices(Social.ShowAchievementsUI);
            return;
        }       
        Social.ShowAchievementsUI();
    }

    private void OnExitClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Close(false);
            WindowsManager.instance.ShowAbortLevel();
        }
    }

    private void OnSoundClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            // The switch is redrawn from the state read back after toggling, not from a local
            // flip.
            AudioManager.instance.ToggleSound();
            UpdateTriger(AudioManager.instance.GetSoundEnabled(), _soundTriger, _soundBk, _soundIcon, _soundTrigerLabel);
        }
    }

    private void OnMusicClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            AudioManager.instance.ToggleMusic();
            UpdateTriger(AudioManager.instance.GetMusicEnabled(), _musicTriger, _musicBk, _musicIcon, _musicTrigerLabel);
        }
    }

    private void OnChangeProfileClick(GameObject btn)
    {
        // Runs only from the confirm dialog shown to synchronized users. It saves, clears friends,
        // logs out, resets the last tale and the cloud flags, then returns to the start scene.
        Action onOk = () =>
        {
            // The save happens before the resets below, so the reset values are not part of this
            // save.
            UserData.instance.Save();
            FriendsManager.Clear();

            PlatformCurrent.LogOut();

            UserData.instance.lastTale = 0;
            UserData.instance.IsCloudChainInited = false;
            UserData.instance.isCloudAuthSynced = false;
            Debug.Log($"=== isCloudChainInited set to {UserData.instance.IsCloudChainInited}");
            SceneManager.instance.ShowStart();

        };

        if (SettingsManager.IsSynchronized)
        {

            WindowsManager.instance.ShowConfirm(LocaleManager.instance.GetItem("window-settings-logout"),
                                                LocaleManager.instance.GetItem("window-exit-game"),
                                                onOk);
        } else
        {
            // Unsynchronized users go straight to the start scene with no logout.
            SceneManager.instance.ShowStart();
        }          
        // Closes at once in both branches, before the user answers any confirm.
        Close(false);
    }

    private void OnSaveClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            // With no network an error is shown and the window stays open.
            if (!DeviceInfo.IsNetworkAvailable())
            {
                WindowsManager.instance.ShowError(LocaleManager.instance.GetItem("window-error-internet-alert-title"),
                                                  LocaleManager.instance.GetItem("window-error-internet-alert"));
                return;
            }

            // The loading indicator is shown and the window closed before the sync starts; both
            // sync callbacks hide the indicator again.
            WindowsManager.instance.ShowLoading();
            Close(false);

            PlatformCurrent.Sync(
                (profileChange, platform) =>
                {
                    WindowsManager.instance.HideLoading();
                    WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("window-sync-title"), LocaleManager.instance.GetItem("window-sync-success"), false, () =>
                    {
                        // In the success alert's callback, the map is reloaded only when the map
                        // scene is current.
                        if (SceneManager.instance.IsMapScene())
                        {
                            SceneManager.instance.ShowMap();
                        }
                    });
                },
                (isSyncError) =>
                {
                    WindowsManager.instance.HideLoading();
                    WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("window-sync-title"), LocaleManager.instance.GetItem("window-sync-error"));
                });
        }
    }

    private void OnLoginClick(GameObject btn)
    {
        // SocialLogin runs when the connection check passes; null is passed for the other handler.
        NetworkChecker.CheckConnection(SocialLogin, null);
    }

    private void SocialLogin()
    {
        WindowsManager.instance.ShowAuth3(OnSignInSuccess);
    }

    private void OnSignInSuccess(bool profileChange, string platform)
    {
        // Both arguments are ignored; a successful sign-in always reloads the map.
        SceneManager.instance.ShowMap();
    }

    private void OnJoinGroupClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(

            () =>
            {
            
                // Checked in order: unsynchronized users get the login flow, vk users the in-game
                // join window, and others a browser link.
                if (!SettingsManager.IsSynchronized)
                {
                    SocialLogin();
                }
                else if(SettingsManager.IsPlatform("vk"))
                {
                    WindowsManager.instance.ShowJoinGroup();
                }
                else
                {
                    // Starts from the FB link and switches to the OK link for ok users.
                    string groupUrl = _socialGroupUrl.FbSocialGroupUrl;
                    if (SettingsManager.IsPlatform("vk"))
                    {
                        groupUrl = _socialGroupUrl.VkSocialGroupUrl;
                    }
                    else if (SettingsManager.IsPlatform("ok"))
                    {
                        groupUrl = _socialGroupUrl.OkSocialGroupUrl;
                    }
                    Application.OpenURL(groupUrl);
                }

            }, null);
    }

    private void OnApplicationPause(bool pause)
    {
        // Runs on resume only, when pause is false; vk is skipped because IsMemberGroup sends no
        // query for vk.
        if (!pause && gameObject != null && !SettingsManager.IsPlatform("vk"))
        {
            IsMemberGroup(_joinGroupAuth);
        }
    }

    private void IsMemberGroup(GameObject btn)
    {
        // For vk only the label changes, to groups when synchronized and join-group otherwise,
        // with no membership query.
        if (SettingsManager.IsPlatform("vk"))
        {
            UILabel label = btn.transform.Find("Label").GetComponent<UILabel>();
            label.text = LocaleManager.instance.GetItem(SettingsManager.IsSynchronized ? "groups" : "join-group");
        }
        else
        {
            // On other platforms a label is set at once and then replaced when the asynchronous
            // membership answer arrives.
            UILabel label = btn.transform.Find("Label").GetComponent<UILabel>();
            label.text = LocaleManager.instance.GetItem(SettingsManager.IsPlatform(PlatformFB.name) ? "like-page" : "join-group");


            // Any platform other than FB uses the OK group id.
            string social_group =
                SettingsManager.IsPlatform(PlatformFB.name) ? _socialGroupId.FbSocialGroup : _socialGroupId.OkSocialGroup;

            PlatformCurrent.IsMemberGroup(social_group, SettingsManager.GetId(), (join) =>
            {
                // Members get go-group and a tick. Non-members keep the label they already had and
                // lose the tick.
                label.text = LocaleManager.instance.GetItem(join ? "go-group" :
                    SettingsManager.IsPlatform(PlatformFB.name)
                        ? "like-page"
                        : "join-group");
                CheckTick(btn, join);
            });
        }
    }

    private void CheckTick(GameObject btn, bool check)
    {
        // The answer can come after this window is destroyed. Unity's overloaded equality makes
        // destroyed objects compare equal to null, so these checks stop the update.
        if (this == null) return;
        if (btn == null) return;

        Transform tick = btn.transform.Find("Tick");
        // The Tick child is optional.
        if (tick == null) return;

        tick.gameObject.SetActive(check);
    }

    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            // In a level scene the play panel is resumed before closing.
            if (SceneManager.instance.IsLevelScene())
            {
                PlayPanel.instance.Resume();
            }
            Close(false);
        }
    }

    private void OnHelpShow(GameObject btn)
    {
        Main.OpenSupportWebView();
    }

    /// <summary>
    /// Draws a two-state switch. With triger true, the knob gets sprite btn01_01 at x 35, the label
    /// reads on at x -15, and the back gets btn02_01; false mirrors all of these. The icon name
    /// swaps its off part for on, so sound_off becomes sound_on.
    /// </summary>
    private void UpdateTriger(bool triger, GameObject trigerBtn, UISprite back, UISprite icon, UILabel label)
    {
        trigerBtn.GetComponent<UISprite>().spriteName = triger ? "btn01_01" : "btn01_02";
        label.text = LocaleManager.instance.GetItem(triger ? "on" : "off");

        back.spriteName = triger ? "btn02_01" : "btn02_02";
        icon.spriteName = icon.spriteName.Replace(triger ? "off" : "on", triger ? "on" : "off");

        label.transform.localPosition = new Vector3(triger ? -15 : 15, 0);
        trigerBtn.transform.localPosition = new Vector3(triger ? 35 : -35, 0);
    }

    private void UpdateUserPanel()
    {
        // Three layouts. A level scene with no help shown gets only the exit button. A
        // synchronized user gets the auth panel with name and avatar. Everyone else gets the
        // no-auth panel.
        if (SceneManager.instance.IsLevelScene()  && !HelpUI.isShowHelp)
        {
            _exitBtn.SetActive(true);
            _joinGroupBtn.SetActive(false);
            _privatePlicyBtn.SetActive(false);
            _panelAuth.SetActive(false);
            _panelNoAuth.SetActive(false);
        }
        else if (SettingsManager.IsSynchronized)
        {
            _privatePlicyBtn.SetActive(true);
            _joinGroupBtn.SetActive(true);
            _userAvatar.gameObject.SetActive(false);
            _panelNoAuth.SetActive(false);
            _exitBtn.SetActive(false);

            _panelAuth.SetActive(true);
            // First and last name on two lines.
            _userName.text = UserData.instance.firstName + "\n" + UserData.instance.lastName;

            // A label narrower than 7 is taken as no name and replaced with the localized
            // label_you.
            if (_userName.width < 7)
            {
                _userName.text = LocaleManager.instance.GetItem("label_you");
            }

            // The avatar object was hidden above while its url is set, and is shown again here.
            _userAvatar.url = UserData.instance.avatar;
            _userAvatar.gameObject.SetActive(true);
        }
        else
        {
            _privatePlicyBtn.SetActive(true);
            _joinGroupBtn.SetActive(true);
            _panelNoAuth.SetActive(true);
            _panelAuth.SetActive(false);
            _exitBtn.SetActive(false);
        }
    }
}

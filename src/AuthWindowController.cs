/*
 * Sign-in window with a general social button and Facebook, VK and OK buttons. Each button is
 * wired only if assigned in the scene. A network button initializes that platform, then checks the
 * connection, then shows loading and signs in. On success, cloud data may be loaded first, then
 * friends are fetched, and finally the window closes and the caller is told. On failure, loading
 * is hidden and saveBlock cleared, the fail callback runs and the window stays open.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

using Assets.Game.Scripts.SocialNetworking.VK;
using Assets.Game.Scripts.SocialNetworking.OK;
using Assets.Game.Scripts.SocialNetworking;
using Garmerel.Native.Crossplatform.Cloud;
using Garmerel.Native.Crossplatform;

public class AuthWindowController : WindowController
{
    [SerializeField] 
    GameObject cancelButton;
    [SerializeField] 
    GameObject socialAuth;

    [SerializeField]
    GameObject fbButton;
    [SerializeField]
    GameObject vkButton;
    [SerializeField]
    GameObject okButton;

    private System.Action cancelCallback;
    private Action<bool, string> successCallback;
    private Action<bool> failCallback;

    protected override void Start()
    {
        // Tracking starts here and finishes in OnDestroy, so each window instance has one tracking
        // span.
        DebugLogger.StartTracking("Authorization");
        base.Start();

        

        UIEventListener.Get(cancelButton).onClick += OnCancel;
        // Reset on each start; OnSignSuccess sets it back to true.
        UserData.instance.IsCloudChainInited = false;
        
        if (socialAuth != null)
        {
            UIEventListener.Get(socialAuth).onClick += OnSocialAuth;
        }


        if (fbButton != null)
        {
            UIEventListener.Get(fbButton).onClick += OnFbLogin;
        }
        


        if (vkButton != null)
        {
            UIEventListener.Get(vkButton).onClick += OnVkLogin;
        }

        if (okButton != null)
        {
            UIEventListener.Get(okButton).onClick += OnOkLogin;
        }
    }

    // Event handlers

    private void OnCancel(GameObject go)
    {
        DebugLogger.StepTracking("Authorization", $"OnCancel {go}");
        if (cancelCallback != null)
        {
            cancelCallback();
        }
        Close();
    }
    private void OnSocialAuth(GameObject go)
    {
        DebugLogger.StepTracking("Authorization", $"OnSocialAuth {go}");
        // Hands the stored callbacks on to the Auth3 window, then clears saveBlock straight away.
        WindowsManager.instance.ShowAuth3(this.successCallback, this.failCallback, this.cancelCallback);
        Main.instance.saveBlock = false;
    }
    private void OnFbLogin(GameObject go)
    {
        DebugLogger.StepTracking("Authorization", $"OnFbLogin {go}");
        // Order: platform Init, then in its callback the connection check, then in that callback
        // SignIn. The VK and OK handlers follow the same chain.
        Action init = delegate
        {
            Action facebook = delegate
            {
                SocialFBLogin();
            };

            NetworkChecker.CheckConnection(facebook);
        };

        PlatformFB.instance.Init(init);
    }
    private void OnVkLogin(GameObject go)
    {
        DebugLogger.StepTracking("Authorization", $"OnVkLogin {go}");
        Action init = delegate
        {
            Action vkontakte = delegate
            {
                SocialVKLogin();
            };

            NetworkChecker.CheckConnection(vkontakte);
        };

        PlatformVK.Instance.Init(init);
    }
    private void OnOkLogin(GameObject go)
    {
        DebugLogger.StepTracking("Authorization", $"OnOkLogin {go}");
        Action init = delegate
        {
            Action odnoklassniki = delegate
            {
                SocialOKLogin();
            };

            NetworkChecker.CheckConnection(odnoklassniki);
        };

        PlatformOK.Instance.Init(init);
    }

    public void Load(System.Action<bool, string> success = null, System.Action<bool> fail = null, System.Action cancel = null)
    {
        this.successCallback = success;
        this.failCallback = fail;
        this.cancelCallback = cancel;
    }

    private void SocialFBLogin()
    {
        WindowsManager.instance.ShowLoading();

        PlatformFB.instance.SignIn(this.OnSignSuccess, this.OnSignFail);
    }

    private void SocialVKLogin()
    {
        WindowsManager.instance.ShowLoading();

        PlatformVK.Instance.SignIn(this.OnSignSuccess, this.OnSignFail);
    }

    private void SocialOKLogin()
    {
        WindowsManager.instance.ShowLoading();

        PlatformOK.Instance.SignIn(this.OnSignSuccess, this.OnSignFail);
    }

    private void OnSignSuccess(bool profileChange, string platform)
    {
        DebugLogger.StepTracking("Authorization", $"OnSignSuccess {profileChange} platform {platform}");
        // The cloud status code is ignored. Friends are fetched either way, and the success
        // callback runs only after that fetch finishes.
        var synced = new Action<CloudDelegate.ECloudStatusCode>((CloudDelegate.ECloudStatusCode code) =>
        {
            var onSuccessDelegate = new System.Action(() =>
            {
                WindowsManager.instance.HideLoading();
                Main.instance.saveBlock = false;
                Close();
                if (successCallback != null)
                {
                    successCallback(profileChange, platform);
                }
            });

            FriendsManager.Get(true, onSuccessDelegate);
        });

        var log = $"=== OnSignInSuccess. Platform: {UserDataManager.GetCurrentUserDataPlatform()}; authSynced: {UserData.instance.isCloudAuthSynced}";
        Debug.Log(log);

        // The cloud load is skipped on the local platform or when cloud auth is already synced. In
        // both cases the chain continues at once with status None.
        if (!SettingsManager.IsPlatform(PlatformLocal.name) && !UserData.instance.isCloudAuthSynced)
        {
            // The handler removes itself from the event once the cloud load finishes.
            void OnCloudFinish(CloudDelegate.ECloudStatusCode code)
            {
                CloudDelegate.OnFinish -= OnCloudFinish;
                synced(code);
            }
            CloudDelegate.OnFinish += OnCloudFinish;
            // The cloud key is the fixed prefix plus the player's social id, loaded through the
            // first CloudDelegate found in the scene.
            FindObjectOfType<CloudDelegate>().LoadFromCloud("fairytale" + UserData.instance.socialID);
        }
        else
        {
            synced(CloudDelegate.ECloudStatusCode.None);
        }
        // Set as soon as the chain starts, without waiting for the cloud load or friend fetch to
        // finish.
        UserData.instance.IsCloudChainInited = true;
        Debug.Log("=== isCloudChainInited set to " + UserData.instance.IsCloudChainInited);
    }

    private void OnSignFail(bool isSyncError)
    {
        DebugLogger.StepTracking("Authorization", $"OnSignFail {isSyncError}");
        Debug.Log("Failure to sign in");
        
        WindowsManager.instance.HideLoading();
        // Failure clears saveBlock but leaves the window open for another attempt.
        Main.instance.saveBlock = false;
        if (failCallback != null)
        {
            failCallback(isSyncError);
        }
    }

    private void OnDestroy()
    {
        DebugLogger.FinishTracking("Authorization");
    }
}

/*
 * Prompts the player to sign in. Cancel runs the cancel callback and closes. Confirm checks the
 * connection, sets Main's saveBlock, and opens the Auth3 window with this window's handlers. On
 * success the map is shown, the window closes and the success callback runs. On failure only the
 * fail callback runs, and the window stays open.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

using Assets.Game.Scripts.SocialNetworking;

public class Auth2WindowController : WindowController
{
    [SerializeField]
    private UILabel title;

    [SerializeField]
    private GameObject cancelButton;
    [SerializeField]
    private GameObject confirmButton;
    [SerializeField]
    private UILabel primaryDescription;
    [SerializeField]
    private UILabel secondaryDescription;

    private System.Action cancelCallback;
    private System.Action successCallback;
    private System.Action failCallback;

    protected override void Start()
    {
        base.Start();
        UIEventListener.Get(cancelButton).onClick += delegate (GameObject GameObject)
        {
            if (cancelCallback != null)
            {
                cancelCallback();
            }
            Close();
        };
        UIEventListener.Get(confirmButton).onClick += delegate (GameObject GameObject)
        {
            Action check = delegate
            {
                SocialAuth();
            };
            NetworkChecker.CheckConnection(check);
        };
        // Descriptions come from locale keys each time the window starts, not from Load.
        primaryDescription.text = LocaleManager.instance.GetItem("window-all-networks-auth2-primary-description");
        secondaryDescription.text = LocaleManager.instance.GetItem("window-all-networks-auth2-secondary-description");
    }

    public void Load(System.Action success = null, System.Action fail = null, System.Action cancel = null)
    {
        this.successCallback = success;
        this.failCallback = fail;
        this.cancelCallback = cancel;
    }

    private void SocialAuth()
    {
        // saveBlock is set before the sign-in window opens; no code in this class clears it.
        Main.instance.saveBlock = true;
        WindowsManager.instance.ShowAuth3(this.OnSignInSuccess, this.OnSignInFail);
        }

    private void OnSignInSuccess(bool profileChange, string platform)
    {
        // The map is shown and the window closed before the caller's success callback runs.
        SceneManager.instance.ShowMap();
        Close();

        if (successCallback != null)
        {
            successCallback();
        }
    }

    private void OnSignInFail(bool isSyncError)
    {
        if (failCallback != null)
        {
            failCallback();
        }
    }
}

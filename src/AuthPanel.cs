/*
 * Embedded sign-in button. Only a press, not a release, starts a connection check; the Auth3
 * window opens afterwards. On success, profileChange is forwarded to the callback from Load.
 */
using Assets.Game.Scripts.SocialNetworking;
using Garmerel.Native.Crossplatform;
using System;
using UnityEngine;

public class AuthPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject _authButton;
    private Action<bool> _successCallback;

    void Start()
    {
        UIEventListener.Get(_authButton).onPress += OnAuthClick;
    }
    public void Load(Action<bool> successCallback = null)
    {
        _successCallback = successCallback;
    }

    protected void OnAuthClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Auth();
        }
    }
    private void Auth()
    {
        Action facebook = delegate
        {
            SocialFBLogin();
        };

        NetworkChecker.CheckConnection(facebook);
    }

    private void SocialFBLogin()
    {
        WindowsManager.instance.ShowAuth3(OnSignInSuccess);
    }

    /// <summary>
    /// The platform name is dropped; only profileChange reaches the callback, and failures are not
    /// forwarded.
    /// </summary>
    private void OnSignInSuccess(bool profileChange, string platform)
    {
        if (_successCallback != null)
        {
            _successCallback.Invoke(profileChange);
        }
    }
}

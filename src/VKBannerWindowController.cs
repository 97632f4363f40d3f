/*
 * Banner window that opens itself on Start and offers a sign-in or a close. A press on the sign-in
 * button checks the connection and closes the window if that check fails. Otherwise it switches to
 * portrait, shows the loading screen, sets the save block and, after a 1.5 second delay, opens the
 * auth window. A successful sign-in goes to the map, and a failure closes the banner.
 */
using UnityEngine;

public class VKBannerWindowController : WindowController {

    [SerializeField]
    private GameObject _vkBtn;
    [SerializeField]
    private GameObject _closeBtn;

    protected override void Start() {
        base.Start();
        UIEventListener.Get(_vkBtn).onPress += OnVKClick;
        UIEventListener.Get(_closeBtn).onPress += OnCloseClick;
        // Passing true registers the window with WindowsManager as opened.
        Open(true);
    }

    private void OnVKClick(GameObject btn, bool isPressed) {
        if(isPressed) {
            NetworkChecker.CheckConnection(VKLogin, () => Close());
        }
    }

    private void VKLogin() {
        Screen.orientation = ScreenOrientation.Portrait;
        WindowsManager.instance.ShowLoading();
        Main.instance.saveBlock = true;
        this.Invoke(1.5f, InvokeSignIn);
    }

    private void InvokeSignIn() {
        WindowsManager.instance.ShowAuth3(OnSignInSuccess, OnSignInFail, null);
    }

    private void OnSignInSuccess(bool profileChange, string platform) {
        SceneManager.instance.ShowMap();
    }

    private void OnSignInFail(bool isSyncError) {
        Close();
    }

    private void OnCloseClick(GameObject btn, bool isPressed) {
        if(isPressed) {
			Close();
        }
    }
}

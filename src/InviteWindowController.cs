/*
 * Window with cancel and invite buttons, and both end in Close(false). Cancel first runs the
 * optional cancel callback that Load stored; Load also stores success and fail callbacks.
 */
using UnityEngine;

public class InviteWindowController : WindowController
{

    [SerializeField]
    private GameObject cancelButton;

    [SerializeField]
    private GameObject inviteButton;

    System.Action successCallback;
    System.Action failCallback;
    System.Action cancelCallback;

    protected override void Start()
    {
        base.Start();

        UIEventListener.Get(cancelButton).onClick += (GameObject) =>
        {
            if (cancelCallback != null)
                cancelCallback();

            Close(false);
        };

        // The invite click shows an alert and then closes the window.
        UIEventListener.Get(inviteButton).onClick += (GameObject) =>
        {

            var viralityItem = ViralityLibrary.instance.GetByType(11);
            WindowsManager.instance.ShowAlert("Error", "Error");

            Close(false);
        };
    }

    public void Load(System.Action successCallback = null, System.Action failCallback = null, System.Action cancelCallback = null)
    {
        this.successCallback = successCallback;
        this.failCallback = failCallback;
        this.cancelCallback = cancelCallback;
    }
}

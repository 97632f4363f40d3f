/*
 * A confirm/cancel dialog: Load stores up to two optional callbacks, and each button, wired in
 * Start, runs its callback if set and then closes the window. Callbacks stay until the next Load,
 * and unset ones remain null and are skipped.
 */
using UnityEngine;

public class PurchaseWindowController : WindowController
{
    [SerializeField]
    private GameObject cancelButton;

	[SerializeField]
    private GameObject confirmButton;

    private System.Action cancelCallback;
    private System.Action confirmCallback;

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
            if (confirmCallback != null)
            {
                confirmCallback();
            }
            Close();
        };
    }

    public void Load(System.Action confirmCallback = null, System.Action cancelCallback = null)
    {
        this.cancelCallback = cancelCallback;
        this.confirmCallback = confirmCallback;
    }
}

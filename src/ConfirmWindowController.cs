/*
 * Modal with a title, a text and two buttons; each button runs its optional callback and then
 * closes with Close(false). Load sets the labels and the callbacks. The handlers read the callback
 * fields at click time, so Load only needs to run before a click.
 */
using UnityEngine;
   
public class ConfirmWindowController : WindowController {

	[SerializeField]
	UILabel titleLabel;

	[SerializeField]
	UILabel textLabel;

	[SerializeField]
	GameObject cancelButton;

	[SerializeField]
	GameObject confirmButton;

	System.Action cancelCallback;
	System.Action confirmCallback;

	protected override void Start()
	{
		base.Start();

		UIEventListener.Get(cancelButton).onClick += (GameObject) => {
			if (cancelCallback != null)
			{
				cancelCallback();
			}

			Close(false);
		};

		UIEventListener.Get(confirmButton).onClick += (GameObject) => {
			if (confirmCallback != null)
			{
				confirmCallback();
			}
			Close(false);
		};
	}

	public void Load(string title, string text, System.Action confirmCallback = null, System.Action cancelCallback = null)
	{
		titleLabel.text = title;
		textLabel.text = text;
		this.cancelCallback = cancelCallback;
		this.confirmCallback = confirmCallback;
	}
}

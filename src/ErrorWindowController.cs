/*
 * Modal with a title, a text and one button that runs an optional callback and closes. Load sets
 * the labels and the callback, which is read at click time.
 */
using UnityEngine;
   
public class ErrorWindowController : WindowController {

	[SerializeField]
	UILabel titleLabel;

	[SerializeField]
	UILabel textLabel;

	[SerializeField]
	GameObject confirmButton;

	System.Action confirmCallback;

	protected override void Start()
	{
		base.Start();

		UIEventListener.Get(confirmButton).onClick += (GameObject) => {
			if (confirmCallback != null)
			{
				confirmCallback();
			}
			Close(false);
		};
	}

	public void Load(string title, string text, System.Action confirmCallback = null)
	{
		titleLabel.text = title;
		textLabel.text = text;
		this.confirmCallback = confirmCallback;
	}
}

/*
 * Shows a boost's localized title and icon. When the confirm button is clicked, it runs the
 * callback passed to Load, if there is one, and then closes the window.
 */
using System;
using UnityEngine;

public class SpellWindowController : WindowController {
	[SerializeField] private UILabel titleLabel;
	[SerializeField] private UISprite boostIcon;
	[SerializeField] private GameObject confirmButton;

	private Action confirmCallback;

	protected override void Start() {
		base.Start();
		UIEventListener.Get(confirmButton).onClick += delegate(GameObject GameObject) {
			if (confirmCallback != null) {
				confirmCallback();
			}
			Close();
		};
	}

	public void Load(BoostLibItem boost, Action callback = null) {
		titleLabel.text = LocaleManager.instance.GetItem(boost.title);
		boostIcon.spriteName = boost.getSpriteName();
		// Each Load replaces the earlier callback; leaving it null makes confirm only close the
		// window.
		this.confirmCallback = callback; 
	}
}

/*
 * Mirrors the UIToggle's state on a child sprite named "Icon". Start hooks UpdateIcon to the
 * toggle's onChange and calls it once, and each call picks the active or non-active sprite name
 * from the toggle's value.
 */
using UnityEngine;

public class ToggleSwitcher : MonoBehaviour 
{

	public string activeSpriteName = "switch_active";
	public string nonactiveSpriteName = "switch_nonactive";

	private UIToggle toggle;
	private UISprite icon;

	void Start () {
		toggle = GetComponent<UIToggle>();
		icon = gameObject.transform.Find("Icon").GetComponent<UISprite>();

		EventDelegate.Add(toggle.onChange, UpdateIcon);

		UpdateIcon();
	}

	private void UpdateIcon()
	{
		string spriteName;
		if (toggle.value) 
		{
			spriteName = activeSpriteName;
		}
		else
		{
			spriteName = nonactiveSpriteName;
		}

		icon.spriteName = spriteName;
	}
}

/*
 * Short message popup: Load sets the text, opens without the hider and closes itself after two
 * seconds, or earlier on click.
 */
using System.Collections;
using UnityEngine;

public class WindowPopupController : WindowController
{
	public override void Awake()
	{
		this.showHider = false;
	}

	public void Load(string text)
	{
		this.text.text = text;
		this.Open(false);
		base.StartCoroutine(this.BlockWait());
	}

	private IEnumerator BlockWait()
	{
		yield return new WaitForSeconds(2f);
		this.Close(false);
		yield break;
	}

	private void OnClick()
	{
		this.Close(false);
	}

	[SerializeField]
	private UILabel text;
}

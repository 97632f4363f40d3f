/*
 * Serializable group of a panel, its label, a button and the button's label: Load sets the button
 * text and TurnOn shows the panel, which nothing here hides again.
 */
using System;
using UnityEngine;

[Serializable]
public class WindowPanelView
{
	public GameObject ButtonObject
	{
		get
		{
			return this.buttonObject;
		}
	}

	public UILabel PanelLabel
	{
		get
		{
			return this.panelLabel;
		}
	}

	public void Load(string buttonText)
	{
		this.buttonLabel.text = buttonText;
	}

	public void TurnOn()
	{
		this.panelObject.SetActive(true);
	}

	[SerializeField]
	private GameObject panelObject;

	[SerializeField]
	private UILabel panelLabel;

	[SerializeField]
	private UILabel buttonLabel;

	[SerializeField]
	private GameObject buttonObject;
}

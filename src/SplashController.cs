/*
 * Keeps a splash screen alive across scene loads and scales its background to cover the screen in
 * any orientation. Awake registers the singleton, marks the object persistent, sets the localized
 * label, subscribes to SceneManager's orientation callback and applies the current orientation
 * once. OnDestroy detaches the callback, and SceneManager.instance must already exist when this
 * Awake runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Garmerel;
using Garmerel.Log;

public class SplashController : MonoBehaviour
{
	public static SplashController instance { get; private set; }

	[SerializeField] private GameObject texture;
	[SerializeField] private UILabel label;

	private void Awake()
	{
		instance = this;
		
		DontDestroyOnLoad(this.gameObject);
		label.text = LocaleManager.instance.GetItem("splash-label");
		
		SceneManager.instance.onScreenOrientationChange += UpdateOrientation;
		UpdateOrientation(Screen.orientation);
	}
	
	private void OnDestroy()
	{
		SceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
	}
	
	/// <summary>
	/// In landscape the Back texture is rotated 90 degrees, so its width and height are swapped
	/// before measuring. The scale is the larger of the width and height ratios, times 2.
	/// </summary>
	private void UpdateOrientation(ScreenOrientation newOrientation)
	{	
		float backWidth = 0;
		float backHeight = 0;
	
		if (newOrientation == ScreenOrientation.Portrait || newOrientation == ScreenOrientation.PortraitUpsideDown)
		{
			backWidth = texture.transform.Find("Back").GetComponent<UITexture>().width;
			backHeight = texture.transform.Find("Back").GetComponent<UITexture>().height;
			
			texture.transform.Find("Back").localEulerAngles = Vector3.zero;
		}
		else
		{
			backWidth = texture.transform.Find("Back").GetComponent<UITexture>().height;
			backHeight = texture.transform.Find("Back").GetComponent<UITexture>().width;
			
			texture.transform.Find("Back").localEulerAngles = new Vector3(0, 0, 90);
		}
		
		// Worked example: an activeHeight of 960 on a 1920-pixel-high screen gives ratio 0.5. A
		// 1080-pixel width then maps to 540 units, and over a 540-wide back that is 1. The larger
		// of the two ratios is 1, so the scale becomes 2.
		float ratioW = Screen.width * ratio / backWidth;
		float ratioH = Screen.height * ratio / backHeight;
		float mR = Math.Max(ratioW, ratioH) * 2;
	
		texture.transform.localScale = Vector3.one * mR;
	}
		
	/// <summary>
	/// Converts screen pixels into the virtual units of the NGUI UIRoot.
	/// </summary>
	private float ratio { get { return (float)GetComponent<UIRoot>().activeHeight / (float)Screen.height; } }
}

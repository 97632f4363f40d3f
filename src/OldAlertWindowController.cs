/*
 * An alert with a description, an OK button and an optional cancel button, whose choice reaches a
 * callback as true or false. Load stores the callback, sets the text and shows cancel only when
 * asked, then a coroutine waits some frames before sizing the label and background and opening.
 * Orientation changes, subscribed in Start and removed in OnDestroy, repeat the button layout and
 * sizing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

public class OldAlertWindowController : WindowController
{
    private const int labelAlignmentLimit = 400;

	[SerializeField]
	private GameObject okBtn;
	[SerializeField]
	private GameObject cancelBtn;
	[SerializeField]
	private UILabel descriptionLabel;

    [SerializeField]
    private UITexture catBackground;
    [SerializeField]
    private UISprite okBtnBG;

    private Action<bool> callback;
	private bool needCancel = false;
    private Vector2 catBGDimension = Vector2.zero;
    private tk2dCamera tk2dCam;

    
    protected override void Start()
    {
        base.Start();
		SceneManager.instance.onScreenOrientationChange += UpdateOrientation;

		UIEventListener.Get(okBtn).onPress += OnOKClick;
		UIEventListener.Get(cancelBtn).onPress += OnCancelClick;

        // The cat background's starting size is saved so the landscape layout can restore it after
        // portrait shrinks it to zero.
        catBGDimension.x = catBackground.width;
        catBGDimension.y = catBackground.height;
        // Found by object name; ResizeDescription reads its native width.
        tk2dCam = GameObject.Find("tk2dCamera").GetComponent<tk2dCamera>();

    }

	protected void OnDestroy()
	{
		SceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
	}
    
    public void Load(string description, Action<bool> callback = null, bool needCancel = false) {
        this.callback = callback;
		this.needCancel = needCancel;

        SetDescription(description);
		CheckCancelBtn(needCancel);
		if (needCancel)
        {
            RepositionButtons(Screen.orientation);
        }

        StartCoroutine(LoadCoroutine());
    }

	private IEnumerator LoadCoroutine()
	{
		// The waits let the new text settle before its bounds are measured, and one more frame
		// passes before Open, so the window appears already sized.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		ResizeDescription();
        ResizeBackground();
		yield return new WaitForEndOfFrame();
        Open();
	}

	private void SetDescription(string description)
	{
		descriptionLabel.text = description;
	}


	private void CheckCancelBtn(bool needCancelBtn)
	{
		NGUITools.SetActive(cancelBtn, needCancelBtn);
	}

	private void RepositionButtons(ScreenOrientation orientation)
	{
		UIAnchor alert = okBtn.transform.parent.GetComponent<UIAnchor>();
		bool isAndroid = false;
		// Portrait anchors the buttons to the top with OK above cancel and narrows the label to
		// 190 at font size 30; landscape anchors them left with cancel 80 units below OK.
		if ((orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown) && !isAndroid)
		{
			alert.side = UIAnchor.Side.Top;
			okBtn.transform.localPosition = new Vector3(0, 40, 0);
			cancelBtn.transform.localPosition = new Vector3(-100, -40, 0);
			
			descriptionLabel.fontSize = 30;
			descriptionLabel.SetDimensions(190, descriptionLabel.height);
		}
		else
		{
			alert.side = UIAnchor.Side.Left;
			okBtn.transform.localPosition = new Vector3(-100, 0, 0);
			cancelBtn.transform.localPosition = new Vector3(-100, -80, 0);
		}
	}

	private void UpdateOrientation(ScreenOrientation newOrientation)
	{
		if (needCancel)
		{
			RepositionButtons(newOrientation);
		}
		ResizeDescription();
		ResizeBackground();
	}


	private void ResizeDescription()
	{
       bool isAndroid = false;

        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight || isAndroid)
        {
			catBackground.SetDimensions((int)catBGDimension.x, (int)catBGDimension.y);
            descriptionLabel.rightAnchor.absolute = -200;            
        } else if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
                      
            // Example: with a native width of 1080 and an OK background 200 wide, the label gets
            // 340, which is below the 400 limit, so the cat image is hidden and the label's right
            // anchor moves to -85.
            descriptionLabel.width = (tk2dCam.nativeResolutionWidth / 2) - okBtnBG.width;
            if (descriptionLabel.width < labelAlignmentLimit)
            {
                catBackground.SetDimensions(0, 0);
                descriptionLabel.rightAnchor.absolute = -85;
            }
        }
	}
    
	private void ResizeBackground()
	{
		Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(descriptionLabel.transform).size;
		Vector3 rightSize = NGUIMath.CalculateRelativeWidgetBounds(GetBody().transform.Find("Right - Anchor")).size;

		// The background fits the taller of the label and the right anchor group plus 50 units,
		// divided by the y scale. Example: heights 120 and 200 at scale 0.5 give (200 + 50) / 0.5
		// = 500.
		int maxHeight = (int)Math.Max(size.y, rightSize.y);
        background.height = (int)((maxHeight + 50) / background.transform.localScale.y);
	}

    private void OnOKClick(GameObject btn, bool isPressed) 
    {
        if(isPressed) 
        {
            // The window starts closing before the callback runs, so a callback that opens another
            // window does so after this one has begun to close.
            Close(true);
			if (callback != null)
			{
				callback(true);
			}
        }
    }
    
    private void OnCancelClick(GameObject btn, bool isPressed) 
    {
        if (isPressed)
        {
            Close(true);
			if (callback != null)
			{
				callback(false);
			}
        }
    }
}

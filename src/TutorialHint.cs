/*
 * Shows a tutorial hint made of a speech bubble prefab chosen by screen side, a dimming blind, and
 * for field steps highlighted cells and a jumping arrow, then fades and destroys it all. Each
 * static Show overload force-hides the current instance and stores the step in the static _step.
 * It then creates a bubble through ShowBubble, whose Awake makes it the new instance, and adds the
 * blind and the other parts. Hiding runs through HideCoroutine, started by Hide or by a tap in
 * Update, or at once through ForceHide; both put cells back, unsubscribe from orientation events
 * and destroy the blind and the hint. The static ignoreTouch, hideTime and
 * decrementAlphaCoeficient are shared by every hint and are set by tutorial levels.
 */
using UnityEngine;
using System.Collections;
using System;

public class TutorialHint : MonoBehaviour
{
    /// <summary>
    /// When true, Update ignores taps, so only code can hide the hint.
    /// </summary>
    public static bool ignoreTouch = false;
    public static float hideTime = 0f;
    /// <summary>
    /// Taken off the panel and blind alpha on each 0.05 s fade tick. At 0.1 the fade takes about
    /// ten ticks, half a second; at 1000 it ends in one tick.
    /// </summary>
    public static float decrementAlphaCoeficient = 0.1f;

    private const float TUTORIAL_ARROW_SPEED = 1.2f;
    private const float DECREMENT_ALPHA_TIME = 0.05f;

    public static TutorialHint instance;
    /// <summary>
    /// Static, so the step of the latest Show is what every hint method and TutorialCells read.
    /// </summary>
    private static TutorialStep _step;
    private static TutorialBubbleData _bubbleData;

    private GameObject arrow;
    private GameObject blind;
    private tk2dSprite blindSprite;
    private UISprite blindSpriteNGUI;

    #region Public properties

    [SerializeField]
    public UILabel bubbleLabel;

    [SerializeField]
    private UISprite bubbleTexture;

    [SerializeField]
    private UITexture wizardSprite;

    public GameObject Blind
    {
        get
        {
            return blind;
        }
    }

    /// <summary>
    /// Delay in HideCoroutine between destroying the blind and destroying the hint; it is skipped
    /// when the map is shown.
    /// </summary>
    public static float TimeToWaitAfterHide { get; set; }

    #endregion

    #region Monobehaviour functions

    private void Awake()
    {
        // Each newly created hint replaces the static instance, which Show uses to find the one to
        // force-hide.
        instance = this;
    }

    private void Start()
    {
        BubbleReposition(Screen.orientation);
    }
    public void Hide()
    {
        // Unity's overloaded equality makes this true once the component has been destroyed, so a
        // late call does nothing.
        if (this == null) return;
        if (this.gameObject == null)
        {
            return;
        }
        // Setting hideStarted stops a tap in Update from starting a second fade.
        hideStarted = true;
        StartCoroutine(HideCoroutine(0.3f,false));

        if (arrow != null)
        {
            Destroy(arrow);
        }
    }
    #endregion

    #region Public functions

    /// <summary>
    /// Variant for highlighting a UI object, with the blind parented to highlightObject and no
    /// cells or arrow. StartShow is not called, so hintUiPanel stays null and a later HideCoroutine
    /// skips the fade loop and goes straight to cleanup.
    /// </summary>
    public static void Show(TutorialStep step,GameObject highlightObject)
    {
        if (instance!=null)
        {
            instance.StopAllCoroutines();
            instance.ForceHide();  
        }

        _step = step;

        TutorialHint tutorialHint = ShowBubble(_step.bubbleData);
        tutorialHint.parentSetIsDone = true;     
        tutorialHint.ShowBlind(_step.isNgui, highlightObject);

        // Only the bubble with this text key follows orientation changes. It moves its Content
        // child to (80, 210) in portrait and (80, 80) in landscape.
        if (step.bubbleData.textKey == "tutorial-first-tale")
        {
            tutorialHint.StartListenOrientationForTale();
            tutorialHint.OrientationChangerForTale(Screen.orientation);

        }
    }
    public void StartListenOrientationForTale()
    {
        if (SceneManager.instance != null)
            SceneManager.instance.onScreenOrientationChange += OrientationChangerForTale;
    }
    public void OrientationChangerForTale(ScreenOrientation orientation)
    {

        GameObject contentHand = gameObject.transform.Find("Content").gameObject;

        if (orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown)
        {
            contentHand.transform.localPosition = new Vector3(80f, 210f, 0f);
        }
        else
        {
            contentHand.transform.localPosition = new Vector3(80f, 80f, 0f);
        }
    }

	/// <summary>
	/// Variant for field steps. The old instance's HighlightCells handler is detached from
	/// onFieldCalmed before that instance is force-hidden. The new hint then highlights cells,
	/// listens for rotation through StartShow, places the arrow and adds the blind, in that order.
	/// </summary>
	public static void Show(TutorialStep step)
	{
        if (instance != null)
        {
            PlayPanel.instance.onFieldCalmed -= instance.HighlightCells;

			instance.StopAllCoroutines();
			instance.ForceHide();
		}

		_step = step;

		TutorialHint tutorialHint = ShowBubble(_step.bubbleData);
		// Reset so that HighlightCells runs for this step.
		tutorialHint.isHighlited = false;
		tutorialHint.HighlightCells();

		tutorialHint.StartShow();
		tutorialHint.ShowArrowOnCells();
		tutorialHint.ShowBlind(_step.isNgui);
	}

    public static TutorialHint ShowBubble(TutorialBubbleData data)
    {
        _bubbleData = data;
        // The prefab path is Tutorial/TutorialHint_ followed by screenSide. Instantiate runs the
        // new hint's Awake, which sets instance.
        GameObject go = Instantiate(Resources.Load("Tutorial/TutorialHint_" + data.screenSide), Vector3.zero, Quaternion.identity) as GameObject;
        TutorialHint result = go.GetComponent<TutorialHint>();

        if (!string.IsNullOrEmpty(data.textKey))
        {
            string text = LocaleManager.instance.GetItem(data.textKey);
            result.SetText(text);
        }

        GameObject panel = GameObject.Find("Panel");
        if (panel != null)
        {
            // With worldPositionStays false the prefab keeps its local layout under Panel; the
            // scale is then forced to one.
            result.transform.SetParent(panel.transform, false);
            result.transform.localScale = Vector3.one;
        }

        return result;
    }

    /// <summary>
    /// Also fetches the UIPanel that HideCoroutine fades. mapShow becomes loadMapByTouch, so a tap
    /// hides the hint without waits and opens the map.
    /// </summary>
    public void StartShow(bool mapShow = false, float TIME_TO_START_HIDE = 5f)
    {
        if (SceneManager.instance != null)
            SceneManager.instance.onScreenOrientationChange += OrientationChanged;

        loadMapByTouch = mapShow;

        hintUiPanel = gameObject.GetComponent<UIPanel>();

        // Outside a level scene the hint is put under a new parent scaled 1.25 on x and y.
        if (!SceneManager.instance.IsLevelScene()){
            var panel = new GameObject();

            transform.parent = panel.transform;
            panel.transform.localScale = new Vector3(1.25f, 1.25f, 1f);
        }
    }

    /// <summary>
    /// Any previous blind is destroyed first, and the prefab is picked by _step.isNgui. The NGUI
    /// blind goes under the hint at (600, 300) with depth 2. The tk2d blind goes under PlayPanel at
    /// z -18 when that object exists.
    /// </summary>
    public void ShowBlind(bool isNGUITutorial)
    {
        var parent = GameObject.Find("PlayPanel");
		if (blind != null)
			Destroy(blind);

        if (_step.isNgui)
        {
            blind = Instantiate(Resources.Load("Tutorial/BlindNGUI"), Vector3.zero, Quaternion.identity) as GameObject;
			blind.transform.parent = transform;
			blind.transform.localPosition = new Vector3(600f, 300f, 0f);
            blind.GetComponent<UISprite>().depth = 2;

			var tmpSprite = blind.GetComponent<UISprite>();
			if (tmpSprite != null)
			{
				blindSpriteNGUI = tmpSprite;
			}
        }
        else
        {
			blind = Instantiate(Resources.Load("Tutorial/Blind"), Vector3.zero, Quaternion.identity) as GameObject;
            if (parent != null)
            {
                blind.transform.parent = parent.transform;
                blind.transform.localPosition = new Vector3(0f, 0f, -18f);
            }

			var tmpSprite = blind.GetComponent<tk2dSprite>();
			if (tmpSprite != null)
			{
				blindSprite = tmpSprite;
			}
        }
    }

    /// <summary>
    /// Here the prefab follows the argument. The NGUI blind sits at the world origin under
    /// highlightObject with depth 6, and field dragging and zooming are switched off.
    /// </summary>
    public void ShowBlind(bool isNGUITutorial , GameObject highlightObject)
    {
        var parent = GameObject.Find("PlayPanel");
		if (blind != null)
			Destroy(blind);

        if (isNGUITutorial)
        {
            blind = Instantiate(Resources.Load("Tutorial/BlindNGUI"), Vector3.zero, Quaternion.identity) as GameObject;
			blind.transform.parent = highlightObject.transform;
			blind.transform.position = new Vector3(0f, 0f, 0f);
			blind.transform.localScale = Vector3.one;
			blind.GetComponent<UISprite>().depth = 6;
			blindSpriteNGUI = blind.GetComponent<UISprite>();

			TouchMove.touchAvailable = false;
			TouchZoom.touchAvailable = false;

        }
        else
        {
			blind = Instantiate(Resources.Load("Tutorial/Blind"), Vector3.zero, Quaternion.identity) as GameObject;
            if (parent != null)
            {
                blind.transform.parent = parent.transform;
                blind.transform.localPosition = new Vector3(0f, 0f, -18f);
            }
        }

		// The NGUI sprite is stored in its branch above; here only a tk2d sprite is stored, so
		// both blinds are faded and destroyed through their sprite fields.
		var tmpSprite = blind.GetComponent<tk2dSprite>();
		if (tmpSprite != null)
		{
			blindSprite = tmpSprite;
		}
	}

    /// <summary>
    /// Rebuilds the arrow for the current step, destroying any old arrow first; no arrow is made
    /// when the direction is unknown.
    /// </summary>
    public void ShowArrowOnCells()
    {
        if (_step == null)
        {
            return;
        }

        if (arrow != null)
        {
            Destroy(arrow);
        }

        if (_step.arrow.Direction == TutorialArrowDirection.unknown)
        {
            return;
        }

        // Down keeps 0°, up turns 180°, right 90° and left -90°.
        float rotationAngle = 0f;
        switch (_step.arrow.Direction)
        {
            case TutorialArrowDirection.up:
                rotationAngle = 180f;
                break;

            case TutorialArrowDirection.right:
                rotationAngle = 90f;
                break;

            case TutorialArrowDirection.left:
                rotationAngle = -90f;
                break;
        }

        // The matrix is indexed row first, so originCell.y picks the row and originCell.x the
        // column.
        CellData cellData = LevelScene.levelData.cells.matrix[(int)_step.arrow.originCell.y][(int)_step.arrow.originCell.x ];
        CellView originCell = PlayPanel.instance.cellsLayer.cellViews[cellData];

        arrow = Instantiate(Resources.Load("Tutorial/Arrow"), originCell.transform.position, Quaternion.Euler(0f, 0f, rotationAngle)) as GameObject;
        if (!_step.arrow.stationary)
        {
            StartCoroutine(Jumping(arrow,_step.arrow.Direction));
        }
    }

    /// <summary>
    /// Every 0.02 s the arrow moves 1.2 units in its direction and loses 0.02 alpha. After about 50
    /// ticks (about 60 units, roughly one second) alpha reaches zero and the arrow snaps back to
    /// its start. The loop ends once the arrow object is destroyed.
    /// </summary>
    private IEnumerator Jumping(GameObject go, TutorialArrowDirection direction)
    {
        var startPos = new Vector3(go.transform.position.x,go.transform.position.y, go.transform.position.z);
        var alpha = 1f;

        var sprite = go.GetComponent<tk2dSprite>();

        while (true)
        {
            if (go == null)
            {
                yield break;
            }
            if (alpha <= 0f)
            {
                alpha = 1f;
                go.transform.position = startPos;
            }

            yield return new WaitForSeconds(0.02f);

            // Checked again after the wait, since Hide or ShowArrowOnCells may have destroyed the
            // arrow meanwhile.
            if (go == null)
            {
                yield break;
            }

            Vector3 positionDelta;
            switch (direction)
            {
                case TutorialArrowDirection.up:
                    positionDelta = upPositionDelta;
                    break;

                case TutorialArrowDirection.right:
                    positionDelta = rightPositionDelta;
                    break;

                case TutorialArrowDirection.left:
                    positionDelta = leftPositionDelta;
                    break;

                default:
                    positionDelta = downPositionDelta;
                    break;
            }
            go.transform.position += positionDelta;
            alpha -= 0.02f;
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
        }
    }

    /// <summary>
    /// Per-tick offsets, each TUTORIAL_ARROW_SPEED long along one axis.
    /// </summary>
    private Vector3 upPositionDelta = new Vector3(0f, TUTORIAL_ARROW_SPEED, 0f);
    private Vector3 rightPositionDelta = new Vector3(TUTORIAL_ARROW_SPEED, 0f, 0f);
    private Vector3 downPositionDelta = new Vector3(0f, -TUTORIAL_ARROW_SPEED, 0f);
    private Vector3 leftPositionDelta = new Vector3(-TUTORIAL_ARROW_SPEED, 0f, 0f);

    #endregion

    #region Private functions

    private bool hintWasLeft;
    private bool hideStarted;
    public bool isHighlited = false;
    private int lines = 0;

    public Action onDestroy;

    public bool parentSetIsDone = false;

    private System.Action nextDialog;
    public Action onStartFadeOut;
    private UIPanel hintUiPanel;
    public bool loadMapByTouch = false;
    /// <summary>
    /// Moves each listed cell's cell view, gem view (when the cell has a gem) and field background
    /// by -21 on local z. isHighlited limits this to once per step, so repeated calls don't push
    /// them further.
    /// </summary>
    public void HighlightCells()
    {
        if (_step == null)
        {
            return;
        }

        if (_step.highlightCells == null)
        {
            return;
        }

        if (isHighlited)
            return;

        isHighlited = true;

        foreach (Vector2 cellCoord in _step.highlightCells)
        {
            CellData cellData = LevelScene.levelData.cells.matrix[(int)cellCoord.y][(int)cellCoord.x];
            CellView cellView = PlayPanel.instance.cellsLayer.cellViews[cellData];

            GemData gemData = cellData.gem;
            GemView gemView = null;
            if (gemData != null)
                gemView = PlayPanel.instance.gemsLayer.gemViews[gemData];

            Transform[] tr = { cellView.transform, 
								gemView!= null ? gemView.transform : null,
								PlayPanel.instance.fieldLayer.fieldBgTransforms[(int)cellCoord.y,(int)cellCoord.x].transform
			};
            
            foreach (var item in tr)
            {
                if (item != null)
                    item.localPosition -= new Vector3(0f, 0f, 21f);
            }
        }
    }
    /// <summary>
    /// Undoes HighlightCells by writing fixed z values rather than adding 21 back: 2 for the cell,
    /// or -2 when it has a fetter, 0 for the gem and -1 for the background.
    /// </summary>
    public void CellsReturn()
    {
        if (_step.highlightCells == null)
        {
            return;
        }

        foreach (Vector2 cellCoord in _step.highlightCells)
        {
            CellData cellData = LevelScene.levelData.cells.matrix[(int)cellCoord.y][(int)cellCoord.x];
            CellView cellView = PlayPanel.instance.cellsLayer.cellViews[cellData];

            GemData gemData = cellData.gem;
            GemView gemView = null;
            if (gemData != null)
                gemView = PlayPanel.instance.gemsLayer.gemViews[gemData];
            
            Transform[] tr = { cellView.transform, 
								gemView!= null ? gemView.transform : null,
								PlayPanel.instance.fieldLayer.fieldBgTransforms[(int)cellCoord.y,(int)cellCoord.x].transform    
			};

			tr[0].localPosition = new Vector3(tr[0].localPosition.x, tr[0].localPosition.y, 2f);
            if (cellView.cell.hasFetter)
            {
				tr[0].localPosition = new Vector3(tr[0].localPosition.x, tr[0].localPosition.y, -2f);
			}
			if (tr[1] != null)
			{
				tr[1].localPosition = new Vector3(tr[1].localPosition.x, tr[1].localPosition.y, 0f);
			}
			tr[2].localPosition = new Vector3(tr[2].localPosition.x, tr[2].localPosition.y, -1f);
        }
    }

    /// <summary>
    /// Taps end only non-important steps, or a hint with no step; important steps need Hide or
    /// ForceHide.
    /// </summary>
    private void Update()
    {
        if (ignoreTouch)
            return;

        if (_step == null || !_step.important)
        {
            if (Input.GetMouseButtonUp(0) && !hideStarted)
            {
                hideStarted = true;
                // When loadMapByTouch is set, HideCoroutine skips its waits and opens the map at
                // the end.
                StartCoroutine(HideCoroutine(0f, loadMapByTouch));
                if (arrow != null)
                    Destroy(arrow);
            }
        }
    }

    /// <summary>
    /// Cell positions change on rotation, so the arrow is rebuilt at the new position before the
    /// bubble is rescaled and re-anchored.
    /// </summary>
    public void OrientationChanged(ScreenOrientation orientation)
    {
        ShowArrowOnCells();

        BubbleReposition(orientation);
    }

    /// <summary>
    /// Scale comes from the bubble data for the orientation and keeps the sign of x, so a mirrored
    /// bubble stays mirrored. In a level scene the bubble is also anchored to the first child of a
    /// named side panel.
    /// </summary>
    private void BubbleReposition(ScreenOrientation orientation)
    {
        if (_bubbleData == null)
        {
            return;
        }

        if (orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown)
        {
            transform.localScale = new Vector3(_bubbleData.portraitScale * Mathf.Sign(transform.localScale.x), _bubbleData.portraitScale, 1f);
        }
        else
        {
            transform.localScale = new Vector3(_bubbleData.landscapeScale * Mathf.Sign(transform.localScale.x), _bubbleData.landscapeScale, 1f);
        }

        if (!SceneManager.instance.IsLevelScene())
            return;

        UIAnchor anchor = GetComponent<UIAnchor>();

        if (orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown)
        {
            string name = "TopPanelAnchor";
            // For example, a lower-left bubble in portrait is anchored to BottomPanelAnchor at
            // TopLeft, and an upper-left one to TopPanelAnchor at BottomLeft.
            if (_bubbleData.LowerLeftSided || _bubbleData.LowerRightSided)
            {
                name = "BottomPanelAnchor";
            }

            GameObject parent = GameObject.Find(name).transform.GetChild(0).gameObject;
            anchor.container = parent;
            if(_bubbleData.UpperLeftSided)
            {
                anchor.side = UIAnchor.Side.BottomLeft;
            }
            else
            {
                anchor.side = (_bubbleData.LowerLeftSided) ? UIAnchor.Side.TopLeft : UIAnchor.Side.TopRight;
            }
            transform.localScale = new Vector3(_bubbleData.portraitScale * Mathf.Sign(transform.localScale.x), _bubbleData.portraitScale, 1f);
        }
        else
        {
            string name = "RightPanelAnchor";
            // In landscape a left-sided bubble takes BottomRight when it is also lower-left and
            // TopRight otherwise. A step highlighting ScoreTitleTF always uses Right.
            if (_bubbleData.LeftSided)
            {
                name = "LeftPanelAnchor";
            }

            GameObject parent = GameObject.Find(name).transform.GetChild(0).gameObject;
            anchor.container = parent;
            if (_bubbleData.LeftSided)
            {
                anchor.side = (_bubbleData.LowerLeftSided) ? UIAnchor.Side.BottomRight : UIAnchor.Side.TopRight;
            }
            else
            {
                anchor.side = UIAnchor.Side.BottomLeft;
            }
            if (_step.highlightGui == "ScoreTitleTF")
            {
                anchor.side = UIAnchor.Side.Right;
            }

            transform.localScale = new Vector3(_bubbleData.landscapeScale * Mathf.Sign(transform.localScale.x), _bubbleData.landscapeScale, 1f);
        }

        // Toggling the anchor makes it apply the new container and side.
        anchor.enabled = false;
        anchor.enabled = true;
    }

    public void SetText(string text)
    {
        bubbleLabel.text = text;
    }

    /// <summary>
    /// Important steps put their cells back before the wait and others after it. With a UIPanel,
    /// each 0.05 s tick lowers panel and blind alpha, fires onStartFadeOut once on the first tick,
    /// and fires nextDialog once when alpha drops below 0.2. Afterwards the handlers are removed,
    /// the blind and then the hint are destroyed, and pending notifications are shown. mapShow
    /// skips both waits and opens the map last.
    /// </summary>
    private IEnumerator HideCoroutine(float timer,bool mapShow = false)
    {
        if (_step != null)
        {
            if (_step.important)
            {
                CellsReturn();
            }
        }

        if(!mapShow)
            yield return new WaitForSeconds(timer);
        

        if (_step != null)
        {
            if (!_step.important)
            {
                CellsReturn();
            }
        }

        if (hintUiPanel != null)
        {
            while (hintUiPanel.alpha > 0f)
            {
                yield return new WaitForSeconds(DECREMENT_ALPHA_TIME);
                hintUiPanel.alpha -= decrementAlphaCoeficient;

                // The faded sprite follows _step.isNgui, matching the blind that ShowBlind
                // created.
                if (_step != null && _step.isNgui)
                {
                    blindSpriteNGUI.color = new Color(blindSpriteNGUI.color.r, blindSpriteNGUI.color.g, blindSpriteNGUI.color.b, blindSpriteNGUI.color.a - decrementAlphaCoeficient);
                }
                else
                {
                    blindSprite.color = new Color(blindSprite.color.r, blindSprite.color.g, blindSprite.color.b, blindSprite.color.a - decrementAlphaCoeficient);
                }

                if (onStartFadeOut != null)
                {
                    onStartFadeOut();
                    onStartFadeOut = null;
                }

                if (hintUiPanel.alpha < 0.2f && nextDialog != null)
                {
                    nextDialog();
                    nextDialog = null;

                }
            }
        }

		if (SceneManager.instance!=null)
			SceneManager.instance.onScreenOrientationChange -= OrientationChanged;

        if (SceneManager.instance != null)
            SceneManager.instance.onScreenOrientationChange -= OrientationChangerForTale;

        TouchMove.touchAvailable = false;
        TouchZoom.touchAvailable = false;

        if (blindSprite != null)
        {
            Destroy(blindSprite.gameObject);
        }
        if (blindSpriteNGUI != null)
        {
            Destroy(blindSpriteNGUI.gameObject);
        }

        // Waits TimeToWaitAfterHide before onDestroy and the hint's own destruction.
        if(!mapShow)
            yield return new WaitForSeconds(TimeToWaitAfterHide);

        if (onDestroy != null)
            onDestroy();

		var msgData = MessageWindow.GetNotificationData();
		if (msgData != null && msgData.Count > 0)
        {
			MessageWindow.notificationData = msgData;
			MessageWindow.NotificationShow();
		}

        // Destroy is deferred to the end of the frame, so the map can still be opened below.
        Destroy(gameObject);

        if (mapShow)
        {
            SceneManager.instance.ShowMap();
        }
    }

    /// <summary>
    /// Does the same cleanup as HideCoroutine but at once. Blind and panel alpha go straight to
    /// zero, and onStartFadeOut and nextDialog fire regardless of alpha. No notifications or map
    /// are shown. Show calls it on the old instance.
    /// </summary>
    public void ForceHide()
    {
        if (_step != null)
            CellsReturn();

        if (arrow != null)
            Destroy(arrow);

        if (_step != null && _step.isNgui)
        {
            if (blindSpriteNGUI!= null)
                blindSpriteNGUI.color = new Color(blindSpriteNGUI.color.r, blindSpriteNGUI.color.g, blindSpriteNGUI.color.b, 0f);
        }
        else
        {
            if (blindSprite!=null)
                blindSprite.color = new Color(blindSprite.color.r, blindSprite.color.g, blindSprite.color.b, 0f);
        }
        if (onStartFadeOut != null)
        {
            onStartFadeOut();
            onStartFadeOut = null;
        }

        if (hintUiPanel!=null)
            hintUiPanel.alpha = 0;

        if (nextDialog != null)
        {
            nextDialog();
            nextDialog = null;

        }

        if (SceneManager.instance != null)
            SceneManager.instance.onScreenOrientationChange -= OrientationChanged;

		if (SceneManager.instance != null)
			SceneManager.instance.onScreenOrientationChange -= OrientationChangerForTale;

        TouchMove.touchAvailable = false;
        TouchZoom.touchAvailable = false;

        if (blindSprite!=null)
        {
            Destroy(blindSprite.gameObject);
        }

        if (blindSpriteNGUI!=null)
        {
            Destroy(blindSpriteNGUI.gameObject);
        }

        if (onDestroy != null)
            onDestroy();

		Destroy(gameObject);
    }

    #endregion

    #region Static getters
    /// <summary>
    /// Active cells of the current step, or null when no step or no list is set.
    /// </summary>
    public static Vector2[] TutorialCells
    {
        get
        {
            if (_step == null)
            {
                return null;
            }

            if (_step.activeCells == null)
            {
                return null;
            }

            return _step.activeCells;
        }
    }


    #endregion

    /// <summary>
    /// Removes both orientation handlers so SceneManager no longer calls a disabled or destroyed
    /// hint.
    /// </summary>
    void OnDisable()
    {
        
        if (SceneManager.instance != null)
            SceneManager.instance.onScreenOrientationChange -= OrientationChanged;

		if (SceneManager.instance != null)
			SceneManager.instance.onScreenOrientationChange -= OrientationChangerForTale;
    }
}

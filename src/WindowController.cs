/*
 * Base for windows with optional landscape and portrait layouts. Awake builds the open and close
 * delegates, and Start closes the curtain and either marks the window as dual-layout or activates
 * its single layout. Update swaps the layouts when the screen orientation changes. Open registers
 * the window and blocks map touch, while Close reverses that and destroys the object, either at
 * once or after the close animation, then calls OnClosed. Reposition centres the window a frame
 * later from its widget bounds.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Класс контроллера окон
/// </summary>
public class WindowController : MonoBehaviour {

    [SerializeField]
    protected UISprite background;

    [SerializeField]
    protected GameObject header;

    [SerializeField]
    protected GameObject body;

    [SerializeField]
    protected GameObject uiLandscape;

    [SerializeField]
    protected GameObject uiPortrait;

    protected EventDelegate openDelegate;
    protected EventDelegate closeDelegate;

    /// <summary>
    /// Set in Start when both layouts are assigned. It controls layout switching in Update and the
    /// orientation suffix in GetName.
    /// </summary>
    protected bool zt = false;
    protected ScreenOrientation orientationCurrent;
    /// <summary>
    /// When true, Reposition does nothing.
    /// </summary>
    protected bool isCenter;
    protected bool isOpened;
    /// <summary>
    /// showHider ties the window to the curtain, which is closed on Start and opened on Close;
    /// needHide makes Close remove the window from the opened list.
    /// </summary>
    protected bool showHider = true;
    protected bool needHide = true;

    protected virtual void Update() {
        //помечаем изменённую ориентацию диспозитива
        if (orientationCurrent == Screen.orientation) {
            return;
        }

        // Stored before any work so that each orientation change is handled only once.
        orientationCurrent = Screen.orientation;

        //пересчитываем данные
        if (!zt) {
            // A single-layout window only needs re-centering.
            Reposition();
            return;
        }

        //прерываем инициализацию окна
        SceneManager.instance.ShowSplash();

        if (uiLandscape == null && uiPortrait == null) {
            Debug.Log("uiLandscape или uiPortrait равны null");
            return;
        }

        // Unknown and AutoRotation count as landscape. The splash shown above covers the swap and
        // is hidden after Reposition.
        switch (Screen.orientation) {
            case ScreenOrientation.Unknown:
            case ScreenOrientation.LandscapeLeft:
            case ScreenOrientation.LandscapeRight:
            case ScreenOrientation.AutoRotation:
                {
                    uiLandscape.SetActive(true);
                    uiPortrait.SetActive(false);
                    break;
                }
            case ScreenOrientation.PortraitUpsideDown:
            case ScreenOrientation.Portrait:
                {
                    uiLandscape.SetActive(false);
                    uiPortrait.SetActive(true);
                    break;
                }
        }

        Reposition();

        //активируем отрисовку окна
        SceneManager.instance.HideSplash();
    }

    public string GetName() {
        string name = GetType().ToString();
        // VKBannerWindowController gives "VKBanner". WindowBankController contains no
        // "WindowController" substring, so it keeps its full name, with "Portrait" added in
        // portrait when zt is set.
        string str = name.Replace("WindowController", string.Empty);

        if (zt) {
            string sideAdd = string.Empty;

            switch (Screen.orientation) {
                case ScreenOrientation.Unknown:
                case ScreenOrientation.LandscapeLeft:
                case ScreenOrientation.LandscapeRight:
                case ScreenOrientation.AutoRotation:
                    {
                        sideAdd = "Landscape";
                        break;
                    }
                case ScreenOrientation.PortraitUpsideDown:
                case ScreenOrientation.Portrait:
                    {
                        sideAdd = "Portrait";
                        break;
                    }
            }

            str += sideAdd;
        }
        return str;
    }

    public void Open(bool needHide = true) {
        // This parameter hides the field of the same name; only Close reads the field.
        if (needHide) {
            WindowsManager.instance.AddOpenedWindow(this);
        }

        if (GetComponent<WindowAnimation>()) {
            GetComponent<WindowAnimation>().Open(openDelegate);
        }
        AudioManager.instance.Play("window_open");
        isOpened = true;

        // Map touch stays off while a window is open. Close turns it back on only in the map scene
        // with a curtain count below 2.
        TouchZoom.touchAvailable = false;
        TouchMove.touchAvailable = false;
    }

    public void Close(bool forced = false) {
        if (SceneManager.instance.IsMapScene() && WindowsManager.instance.curtainCounter < 2) {
            TouchMove.touchAvailable = true;
            TouchZoom.touchAvailable = true;
        }
        if (needHide) {
            WindowsManager.instance.RemoveOpenedWindow(this);
        }

        if (showHider) { 
            WindowsManager.instance.OpenTheCurtain();
        }

        // closeDelegate is created in Awake, so this path is normally taken only when forced;
        // otherwise OnFadeOutComplete is left to the close animation through closeDelegate.
        if (closeDelegate == null || forced) {
            OnFadeOutComplete();
        }

		if (this != null && this.gameObject != null) {
			var animation = GetComponent<WindowAnimation> ();
			if (animation != null) {
				animation.Close (closeDelegate);
			}
		}
        AudioManager.instance.Play("window_close");
        isOpened = false;
    }

    public virtual void CloseViaBackButton(bool forced = false) {
        Close(forced);
    }

    protected virtual void OnClosed() {

    }

    public bool IsOpened() {
        return isOpened;
    }

    public GameObject GetBody() {
        var body = transform.Find("Body").gameObject;

        if (body == null) {
            throw new System.NullReferenceException();
        }
        return body;
    }

    public GameObject GetHeader() {
        var header = transform.Find("Header").gameObject;
        if (header == null) {
            throw new System.NullReferenceException();
        }
        return header;
    }

    /// <summary>
    /// The delegates name OnOpened and OnFadeOutComplete by string, so renaming those methods stops
    /// the open and close callbacks from running.
    /// </summary>
    public virtual void Awake() {
        InstantiateOpenDelegate();
        InstantiateCloseDelegate();
    }

    protected virtual void Start() {
        if (showHider) {
            WindowsManager.instance.CloseTheCurtain(transform.parent.gameObject);
        }

        orientationCurrent = Screen.orientation;

        // With both layouts set, nothing is activated here. A subclass must activate one, because
        // Update acts only on a later orientation change.
        if (uiLandscape && uiPortrait) {
            zt = true;
        } else {
            if (uiLandscape != null) {
                uiLandscape.SetActive(true);
            } else if (uiPortrait != null) {
                uiPortrait.SetActive(true);
            }
            Reposition();
        }
    }

    protected virtual void OnOpened() {

    }

    protected void OnFadeOutComplete() {
        if (gameObject != null) {
            // Destroy is deferred to the end of the frame, so OnClosed below still runs on a live
            // object.
            Destroy(gameObject);
        }
        OnClosed();
    }

    protected void InstantiateOpenDelegate() {
        openDelegate = new EventDelegate(this, "OnOpened");
        openDelegate.oneShot = true;
    }

    protected void InstantiateCloseDelegate() {
        closeDelegate = new EventDelegate(this, "OnFadeOutComplete");
        closeDelegate.oneShot = true;
    }

    protected void Reposition() {
        if (!isCenter) {
            StartCoroutine(RepositionCoroutine());
        }
    }

    protected IEnumerator RepositionCoroutine() {
        yield return new WaitForEndOfFrame();

        // Waiting until the end of the frame lets the widget bounds include layout changes made
        // during this frame.
        Vector3 windowDimensions = NGUIMath.CalculateRelativeWidgetBounds(transform).size;

        Vector3 windowPosition = new Vector3 {
            x = -1 * windowDimensions.x / 2,
            y = windowDimensions.y / 2
        };

        // A 600 by 400 window gets the local position (-300, 200), with z at 0.
        transform.localPosition = windowPosition;
    }

    protected void ResizeBack() {
        StartCoroutine(ResizeBackCoroutine());
    }

    protected IEnumerator ResizeBackCoroutine() {
        yield return new WaitForEndOfFrame();


        if (header == null) {
            header = GetHeader();
        }
        Vector3 headerDimensions = NGUIMath.CalculateRelativeWidgetBounds(header.transform).size;


        if (body == null) {
            body = GetBody();
        }
        Vector3 bodyDimensions = NGUIMath.CalculateRelativeWidgetBounds(body.transform).size;


        if (background == null) {
            // Missing references are looked up lazily by the child names Header, Body and
            // Background.
            background = transform.Find("Background").GetComponent<UISprite>();
        }

        // A header of 100, a body of 300, the extra 35 and a y scale of 1 give a height of 435; a
        // y scale of 0.5 doubles it to 870.
        background.height = (int)((headerDimensions.y + bodyDimensions.y + 35) / background.transform.localScale.y);
    }


    public virtual void Hide() {
        // Changes only the alpha; the object stays active.
        GetComponent<UIPanel>().alpha = 0;
    }

    public virtual void Show() {
        GetComponent<UIPanel>().alpha = 1;
    }
}

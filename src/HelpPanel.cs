/*
 * Builds a horizontal pager of help pages. Awake fills the windowHelp template with the texts and
 * picture for pages 2 to 5 and clones it each time, placing each copy distanceWindow further
 * right. It then refills the template itself as page 1. Dragging the back texture moves
 * contentWindows along x. While no touch is active, Update eases the content toward the nearest
 * page, and the snapped x is stored statically so a re-created panel reopens on the same page.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HelpPanel : MonoBehaviour {

    [SerializeField] public UITexture back;
    [SerializeField] Text textHelp;
    [SerializeField] Text helpWindowTitle;
    [SerializeField] GameObject windowHelp;
    [SerializeField] GameObject contentWindows;
    [SerializeField] UnityEngine.UI.Image picture;
    [SerializeField] Font font;

    /// <summary>
    /// Spacing between pages: page n sits 500·(n−1) to the right of the template, so a content x of
    /// −500·(n−1) brings it to the template's place.
    /// </summary>
    float distanceWindow = 500;
    /// <summary>
    /// Static, so the last snapped page survives re-creation of the panel and is shared by the
    /// portrait and landscape panels; UpdateOrientation applies it.
    /// </summary>
    static float contentPositionX = 0;


    void Awake()
    {
        UIEventListener.Get(back.gameObject).onDrag += ScrollerWindows;

        UpdateOrientation();

        // Captured before the loop so that every created sprite reuses the template's rect,
        // pixels-per-unit and border.
        Sprite pic = picture.sprite;
        // создаем окна Помощи
        for (int i = 0; i < 4; i++)
        {
            // i runs from 0 to 3, giving pages 2 to 5 and keys "help_2_title" to "help_5_title".
            helpWindowTitle.text = (i + 2).ToString() + ". " + LocaleManager.instance.GetItem("help_" + (i + 2).ToString() + "_title");
            helpWindowTitle.font = font;
            textHelp.text = LocaleManager.instance.GetItem("help_" + (i + 2).ToString() + "_description");
            textHelp.font = font;
            picture.overrideSprite = Sprite.Create(Resources.Load("Tutorial/pic_help_0" + (i + 2).ToString()) as Texture2D, 
                                               pic.rect,
                                               new Vector2(0.5f, 0.5f), 
                                               pic.pixelsPerUnit, 
                                               0, 
                                               SpriteMeshType.FullRect, 
                                               pic.border
            );
            picture.sprite = picture.overrideSprite;

            // The clone is made after the labels and picture are filled, so each copy keeps its
            // own page's content.
            GameObject newWindow = Instantiate(windowHelp);
            newWindow.name = "help_" + (i+2).ToString();
            newWindow.transform.parent = contentWindows.transform;
            // Offsets run from 500 (i = 0) to 2000 (i = 3) to the right of the template.
            newWindow.transform.localPosition = windowHelp.transform.localPosition + new Vector3(distanceWindow * (i+1), 0, 0);
            newWindow.transform.localScale = Vector3.one;
        }

        // создаем первое окно    
        windowHelp.name = "help_1";
        // The template is refilled last, after all clones exist, so page 1's content does not leak
        // into them.
        helpWindowTitle.text = "1. " + LocaleManager.instance.GetItem("help_1_title");
        textHelp.text = LocaleManager.instance.GetItem("help_1_description");
        picture.overrideSprite = Sprite.Create(Resources.Load("Tutorial/pic_help_01") as Texture2D, 
                                               pic.rect,
                                               new Vector2(0.5f, 0.5f), 
                                               pic.pixelsPerUnit, 
                                               0, 
                                               SpriteMeshType.FullRect, 
                                               pic.border
        );
    }


    //***свайп***
    void Update()
    {
        if (Input.touchCount == 0)
        {
            // Example: x = −730 gives 730 % 500 = 230, and roundPos = round(1.46) = 1, so the
            // pager eases toward −500.
            if (Mathf.Abs(Mathf.RoundToInt(contentWindows.transform.localPosition.x)) % distanceWindow != 0)
            {
                int roundPos = Mathf.RoundToInt(Mathf.Abs(contentWindows.transform.localPosition.x) / distanceWindow);
                WindowMovedCentr(roundPos);
                return;
            }
        }

        //проверка на то, чтобы нельзя было выходить за пределы окон
        if (Mathf.Abs(contentWindows.transform.localPosition.x) % distanceWindow != 0)
        {
            // This test uses the unrounded x, so a fractional offset such as −500.3, which the
            // rounded test above lets through, is still snapped (roundPos 1).
            int roundPos = Mathf.RoundToInt(Mathf.Abs(contentWindows.transform.localPosition.x)/distanceWindow);
            if (Input.touchCount == 0)
            {
                WindowMovedCentr(roundPos);
            }
        }
    }


    //*** update window ***
    public void UpdateOrientation()
    {
        // Restores the saved page x and keeps y; z becomes 0.
        contentWindows.transform.localPosition = new Vector3(contentPositionX, contentWindows.transform.localPosition.y);
    }


    //***сами свайпы окон***
    void ScrollerWindows(GameObject back, Vector2 delta)
    {
        // The bounds are checked before the move, so one drag can push past them (−2150 plus a
        // delta of −100 gives −2250); the snapping then pulls the content back.
        if (contentWindows.transform.localPosition.x < 200 && contentWindows.transform.localPosition.x > -2200)
        {
            contentWindows.transform.localPosition = contentWindows.transform.localPosition + new Vector3(delta.x, 0, 0);
        }
    }


    //***проверка, чтобы окна всегда были посередине***
    void WindowMovedCentr(int roundPos)
    {
        // This evaluates as (rounded |x| % 500) × roundPos. Example: x = −730 with roundPos 1
        // gives 230, so x lerps 30% toward −500, reaching −661 this frame.
        if (Mathf.RoundToInt(Mathf.Abs(contentWindows.transform.localPosition.x)) % Mathf.Abs(distanceWindow) * roundPos != 0)
        {
            // Beyond −2200 the content eases 10% per frame toward −2000, the last page's position.
            if (contentWindows.transform.localPosition.x < -2200)
                contentWindows.transform.localPosition = Vector3.Lerp(contentWindows.transform.localPosition, new Vector3(-2000, contentWindows.transform.localPosition.y), 0.1f);
            else
                contentWindows.transform.localPosition = Vector3.Lerp(contentWindows.transform.localPosition, new Vector3(-distanceWindow * roundPos, contentWindows.transform.localPosition.y), 0.3f);
        }
        else
        {
            // Once aligned, x is set exactly and stored so the page persists.
            contentWindows.transform.localPosition = new Vector3(-distanceWindow * roundPos, contentWindows.transform.localPosition.y);
            contentPositionX = contentWindows.transform.localPosition.x;
        }
    }
}

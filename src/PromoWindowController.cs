/*
 * A promo window with separate landscape and portrait UIs: Awake caches each PromoWindowUI and
 * points both confirm events at Close, and Load writes the same title and text into both, so
 * either orientation shows them.
 */
using UnityEngine;

public class PromoWindowController : WindowController
{
    private PromoWindowUI uiLandscapeController;
    private PromoWindowUI uiPortraitController;

    public void Load(string title, string text)
    {
        uiLandscapeController.SetText(text);
        uiPortraitController.SetText(text);

        uiLandscapeController.SetTitle(title);
        uiPortraitController.SetTitle(title);
    }

    public override void Awake()
    {
        uiLandscapeController = uiLandscape.GetComponent<PromoWindowUI>();
        uiPortraitController = uiPortrait.GetComponent<PromoWindowUI>();

        uiLandscapeController.onConfirmClickEvent = OnConfirmClick;
        uiPortraitController.onConfirmClickEvent = OnConfirmClick;
    }

    protected override void Start()
    {
        base.Start();
    }

    private void OnConfirmClick()
    {
        Close();
    }
}

/*
 * Shows a boost stick view for some boost ids, fades it in, then moves it onto a chosen cell and
 * fades it out. Load must run first: it sets needShow and activates the matching child view.
 * TryShow and AnimateToCell do nothing while needShow is false.
 */
using UnityEngine;
using System;

public class BoostStickController : MonoBehaviour
{
    private const string VIEW_BASE_NAME = "Stick_";
    private readonly Vector3 VIEW_POSITION_LANDSCAPE = new Vector3(100f, 10f);
    private readonly Vector3 VIEW_POSITION_PORTAIT = new Vector3(0f, -100f);

    [SerializeField] private TweenPosition positionAnimator;
    [SerializeField] private TweenAlpha alphaAnimator;

    private bool needShow;

    private void Start()
    {
       // The object stays hidden and the position tween idle until TryShow.
       gameObject.SetActive(false);
       positionAnimator.enabled = false;
    }

    public void Load(int id)
    {
        SetNeedShow(id);
        if (!needShow) return;
        SetView(id);
    }

    public void TryShow()
    {
        if (!needShow) return;
        gameObject.SetActive(true);
        transform.localPosition = Vector3.zero;
        AnimateAlphaForward();
    }

    public void AnimateToCell(CellView cellView, Action callback)
    {
        if (!needShow) return;
        positionAnimator.SetStartToCurrentValue();
        positionAnimator.ResetToBeginning();
        // The target is the cell's offset in this transform's local space, plus a nudge that grows
        // with the cell's distance from the field centre, minus the orientation offset SetView
        // gave the child view. Example: colCount 8 and col 6 give (4-6)*-20 = 40 on x; rowCount 8
        // and row 1 give (4-1)*20 = 60 on y. Integer division means colCount 9 also gives 4.
        positionAnimator.to = transform.InverseTransformPoint(transform.TransformPoint(cellView.transform.position) - transform.TransformPoint(transform.position)) + new Vector3((LevelScene.levelData.cells.colCount/2 - cellView.cell.col) * -20, (LevelScene.levelData.cells.rowCount/2 - cellView.cell.row) * 20) - (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown ? VIEW_POSITION_PORTAIT : VIEW_POSITION_LANDSCAPE);
        positionAnimator.PlayForward();
        // The fade-out starts when the move ends, and the callback waits for both durations; when
        // needShow is false the callback is never called.
        this.Invoke(positionAnimator.duration, AnimateAlphaReverse);
        this.Invoke(positionAnimator.duration + alphaAnimator.duration, callback);
    }

    public void Hide()
    {
        positionAnimator.enabled = false;
        alphaAnimator.enabled = false;
        gameObject.SetActive(false);
    }

    private void SetNeedShow(int boostId)
    {
        needShow = boostId == BoostLibrary.ID_GHOST_FIRE ||
                   boostId == BoostLibrary.ID_MAGIC_WAND ||
                   boostId == BoostLibrary.ID_MOVING_GEMS ||
                   boostId == BoostLibrary.ID_MAGIC_CROSS ||
                   boostId == BoostLibrary.ID_COLOR_BOMB;
    }

    private void SetView(int boostId)
    {
        // Requires a child named Stick_<boostId>, so each id accepted by SetNeedShow needs one.
        var viewPrefab = transform.Find(VIEW_BASE_NAME + boostId).gameObject;
        viewPrefab.transform.localPosition = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown ? VIEW_POSITION_PORTAIT : VIEW_POSITION_LANDSCAPE;
        viewPrefab.SetActive(true);
    }

    private void AnimateAlphaForward()
    {
        alphaAnimator.ResetToBeginning();
        alphaAnimator.PlayForward();
        alphaAnimator.enabled = true;
    }

    private void AnimateAlphaReverse()
    {
        alphaAnimator.PlayReverse();
        alphaAnimator.enabled = true;
    }
}

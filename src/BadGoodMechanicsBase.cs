/*
 * A 3 by 3 block of board cells is taken over by a creature sprite whose animation advances as the
 * linked condition's collected count grows. Load subscribes to count changes and marks the nine
 * cells unusable. One frame later it places the sprite at the centre cell's view and starts a
 * five-second replay timer for the current clip. Each time the collected count passes the next
 * quarter threshold, the phase index rises and the clip steps forward, once at once and again
 * after the length of the clip that was playing. Subclasses supply the prefab path, clip prefix
 * and condition data.
 */
using UnityEngine;

public abstract class BadGoodMechanicsBase : MonoBehaviour, IMechanics
{
    /// <summary>
    /// Seconds between StartAnimation calls, which begin with no delay.
    /// </summary>
    private const float ANIMATION_INTERVAL = 5;
    protected const int PHASE_COUNT = 5;
    /// <summary>
    /// Upper bound for animationIndex, so clip names requested by SwitchToNextAnimator stop at
    /// suffix 9.
    /// </summary>
    protected const int ANIMATIONS_COUNT = 9;

    protected virtual string BadGoodSpritePrefabName { get; set; }
    protected virtual MechanicsConditionData ConditionData { get; set; }
    protected virtual string AnimationName { get; set; }

    /// <summary>
    /// Read on every access, so it only works after CreateSpriteObject has run in the delayed step
    /// of Load.
    /// </summary>
    private GameObject FirstChildObject
    { get { return badGoodSpriteObject.transform.GetChild(0).gameObject; } }
    public int count = 0;
    /// <summary>
    /// Starts at 1, so the first threshold is a quarter of GoalCount minus one.
    /// </summary>
    public int currentPhaseIndex = 1;
    private int animationIndex = 1;
    		
    /// <summary>
    /// World position of the sprite: first the centre cell view's position, then re-read from the
    /// sprite after orientation changes.
    /// </summary>
    public Vector3 pointForEating;

    protected GameObject badGoodSpriteObject;

    #region Load

    protected void Load(CellData mainCell)
    {
        ConditionData.onCollectedCountChange += OnCollectedCountChange;
        SetupCells(mainCell);

        // Sprite creation and the cell view lookup run one frame after the cells are set up.
        this.InvokeAfterWaitFrame(() =>
        {
            CalculatePointForEating(mainCell);
            CreateSpriteObject();
            InvokeRepeating("StartAnimation", 0, ANIMATION_INTERVAL);
        }, 1);
        SceneManager.instance.onScreenOrientationChange += OnScreenOrientationChange;
    }

    private void OnScreenOrientationChange(ScreenOrientation orientation)
    {
        this.InvokeAfterWaitFrame(() =>
        {
            // The sprite is parented to the play panel, so its world position can move on
            // rotation; reading it one frame later picks up where it ended up.
            pointForEating = badGoodSpriteObject.transform.position;
        }, 1);
    }

    private void StartAnimation()
    {
        tk2dSpriteAnimator sprite = FirstChildObject.GetComponent<tk2dSpriteAnimator>();
        // Replays the current clip only when it has stopped, so a finished clip restarts within
        // five seconds.
        if (!sprite.IsPlaying(sprite.CurrentClip.name))
        {
            FirstChildObject.GetComponent<tk2dSpriteAnimator>().Play();
        }
    }

    #region SetupCells

    /// <summary>
    /// mainCell is the top-left corner; the square is walked through right and bottom neighbours,
    /// so it needs two cells to the right and two below.
    /// </summary>
    private void SetupCells(CellData mainCell)
    {
        SetupCell(mainCell);
        SetupCell(mainCell.rightCell);
        SetupCell(mainCell.rightCell.rightCell);
        SetupCell(mainCell.bottomCell);
        SetupCell(mainCell.bottomCell.rightCell);
        SetupCell(mainCell.bottomCell.rightCell.rightCell);
        SetupCell(mainCell.bottomCell.bottomCell);
        SetupCell(mainCell.bottomCell.bottomCell.rightCell);
        SetupCell(mainCell.bottomCell.bottomCell.rightCell.rightCell);
    }

    private void SetupCell(CellData cell)
    {
        cell.enabled = false;
        cell.isNoExist = cell.isUntouchable = cell.hasFetter = cell.isMechanicsBody = true;
        cell.gem = null;
    }

    #endregion

    #region CreateSpriteObject

    private void CalculatePointForEating(CellData mainCell)
    {
        // The bottom neighbour's right neighbour is the middle of the 3 by 3 square.
        pointForEating = PlayPanel.instance.cellsLayer.cellViews[mainCell.bottomCell.rightCell].transform.position;
    }

    private void CreateSpriteObject()
    {
        badGoodSpriteObject = Instantiate(Resources.Load(BadGoodSpritePrefabName)) as GameObject;
        badGoodSpriteObject.transform.position = pointForEating;
        badGoodSpriteObject.transform.parent = PlayPanel.instance.transform;
    }

    #endregion

    #region AnimateMechanics

    /// <summary>
    /// Advances at most one phase per event, even if the count jumps past several thresholds.
    /// </summary>
    protected void OnCollectedCountChange(int collectedCount)
    {
        if (!CheckReachNextPhase())
            return;

        currentPhaseIndex++;
        tk2dSpriteAnimator animator = FirstChildObject.GetComponent<tk2dSpriteAnimator>();
        // The clip length is read before switching, so the second switch waits for the clip that
        // was playing.
        float timeOfPlaying = animator.ClipTimeSeconds;
        SwitchToNextAnimator();

        if (PlayPanel.instance.gameObject.activeInHierarchy)
            this.Invoke(timeOfPlaying, SwitchToNextAnimator);
    }

    private bool CheckReachNextPhase()
    {
        // With GoalCount 9 the step is (9-1)/4 = 2: phase 1 needs CollectedCount above 2, phase 2
        // above 4, and so on.
        return ConditionData.CollectedCount > ((ConditionData.GoalCount - 1f) / 4f * currentPhaseIndex);
    }

    #region MechanicAnimation
    private void SwitchToNextAnimator()
    {
        // Stays at ANIMATIONS_COUNT once reached, so later switches replay the last clip.
        if (animationIndex < ANIMATIONS_COUNT)
            animationIndex++;

        FirstChildObject.GetComponent<tk2dSpriteAnimator>().Play(AnimationName + animationIndex.ToString());
    }

    #endregion

    #endregion

    #endregion

    private void OnDestroy()
    {
        SceneManager.instance.onScreenOrientationChange -= OnScreenOrientationChange;
    }
}

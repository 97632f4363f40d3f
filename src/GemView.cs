/*
 * MonoBehaviour for one gem on the board. Load asks GemViewStateFactory for a state matching the
 * gem's library item and hands showing, hinting, blowing, transforming and cleanup to it;
 * ShowTransformation replaces it with the result of TransformOut. Before blowing, transforming,
 * reloading or cleanup it removes the extra-time effect and any timer_bomb child and calls
 * TryForceTransformIn on the state. Movement is either a TweenPosition swap from AnimatePosition
 * or a spiral stepped in FixedUpdate, and both end by calling the stored animationCallback.
 */
using System;
using UnityEngine;

using System.Linq;

public class GemView : MonoBehaviour
{
    public static float SCALE = 0.4f; 
    public static Vector3 SCALE_VECTOR = new Vector3(SCALE, SCALE);
    public const float SWAP_TIME = 0.2f;
    /// <summary>
    /// Angle step taken off time on each FixedUpdate of a spiral. A positive value winds inward
    /// toward t = 0, and a negative value winds outward until t passes 4π. At about 0.279, a full
    /// 4π sweep takes about 45 ticks.
    /// </summary>
    public static double stepFor = 0.2792526803190927; 

    public GemData gem;
    
	private BaseGemViewState state;
    private GameObject extraTime;
	
	private Action animationCallback;
	
	private GemBounceProcessor bounceProcessor;

    public float Step;
    public bool spiralPlay = false;
    public double time;
    public Vector2 centr;
    public float angle;

    public bool isSphere = false;
    public bool isCrystall = false;

    private Animator gemAnimator;

    public int CurrentCol
    {
        get
        {
            // Cells are 70 units apart and x is cast to int before dividing: x = 140 gives column
            // 2, and x = 139.9 gives 139 / 70 = 1.
            return (int)transform.localPosition.x / 70;
        } 
    }

    void Awake()
    {
        ShowSelection(false);
    }

    void Start()
    {
        gemAnimator = transform.Find("gem").GetComponent<Animator>();
    }

    void OnEnable()
    {
    }

    void FixedUpdate()
    {
        // Runs the bounce each physics tick while it reports active, and drops it once it stops.
        if (bounceProcessor != null)
        {
            if (bounceProcessor.isActive)
            {
                bounceProcessor.Update();
            }
            else
            {
                bounceProcessor = null;
            }
        }
        if (spiralPlay)
        {
            time = time - stepFor;
            SpiralShuffle(time);
            if (time < 0 || time > 4 * Math.PI)
            {
                spiralPlay = false;
                // Winding outward ends by snapping the gem to its cell at (col × 70, -row × 70),
                // so the truncation in SpiralShuffle leaves no offset.
                if (stepFor < 0)
                {
                    this.gameObject.transform.localPosition = new Vector3(gem.cell.col * 70, -gem.cell.row * 70, -1);                    
                }
                OnFinish();
            }
        }
    }

    private TweenPosition tween;
    private Vector3 from;
    public Vector3 tempToPos;

    public void SpiralShuffle(double t)
    {
        // Archimedean spiral: the radius grows linearly with t, reaching Step at t = 2π and 2 ×
        // Step at t = 4π. angle shifts the phase, centr is the center, and both coordinates are
        // truncated to whole units.
        double r = ((Step * t) / (2 * Math.PI));
        float x = (int)(r * Math.Cos((t - angle))) + centr.x;
        float y = (int)(r * Math.Sin((t - angle))) + centr.y;
        this.gameObject.transform.localPosition = new Vector3((float)x, (float)y, -1);
    }

    public void Load(GemData gem)
    {
        this.gem = gem;

        state = GemViewStateFactory.CreateState(gem);
		state.Load(gem, this);

        if (gem.containsExtraTime)
        {
            LoadExtraTime();
        }
    }

    private void LoadExtraTime()
    {
        extraTime = GameObject.Instantiate(ContentHelper.instance.specialEffect.extraTime) as GameObject;
        extraTime.transform.parent = transform;
        extraTime.transform.localPosition = new Vector3(0, 0, -1);
    }

    private void CleanExtraTime()
    {
        if (extraTime != null)
        {
            GameObject.Destroy(extraTime);
            extraTime = null;
        }
    }

    private void CleanTimerBomb()
    {
        if (transform.Find ("timer_bomb") != null)
            Destroy (transform.Find ("timer_bomb").gameObject);

    }
    
	public void ShowSelection(bool visible)
    {
        GetSelectionTransform().gameObject.SetActive(visible);
    }

    public Transform GetSelectionTransform()
    {
        return transform.Find("Selection");
    }

    private bool inMove;
    private int moveId;

	public void AnimatePosition(int dx, int dy, bool backMode, float timeAdjustment, Action callback)
    {
        // A move still running is finished first, so its callback fires before being replaced.
        if (inMove)
        {
            OnFinished();
        }
        
        inMove = true;
        animationCallback = callback;

        tween = gameObject.GetComponent<TweenPosition>();
        from = gameObject.transform.localPosition;
        tween.ResetToBeginning();
        tween.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        tween.style = UITweener.Style.Once;
        tween.from = from;
        // Rows go downward, so dy is negated on y.
        tween.to = tween.from + new Vector3(dx, -dy);

        tempToPos = tween.to;
        tween.duration = SWAP_TIME + timeAdjustment;
        tween.PlayForward();
        
        // Each call gets a new id, and the delayed finish acts only if no newer move has started,
        // so a stale timer cannot end a later move. Duration is SWAP_TIME plus timeAdjustment,
        // e.g. 0.2 + 0.1 = 0.3 s.
        int id = ++moveId;
        this.Invoke(tween.duration, () => { if (id == moveId) OnFinished(); });
    }

    public void AnimateSpiral(Action callback)
    {
        
        // Only records the target and callback. The motion is stepped in FixedUpdate while
        // spiralPlay is true, which this method does not set.
        inMove = true;
        if (stepFor > 0)
        {
            tempToPos = transform.localPosition;
        }
        animationCallback = callback;
    }

    private void OnFinish()
    {
        inMove = false;
        if (animationCallback != null)
        {
            animationCallback();
        }
    }

	private void OnFinished()
    {
        inMove = false;

        // Snaps to the recorded target in case the tween has not reached it when the timer fires.
        if (tween.value != tempToPos)
        {
            tween.value = tempToPos;
        }
        
        if (animationCallback != null)
        {
            animationCallback();
        }
    }

	public void BlowAndSelfRemove(Action<GameObject, Action> showPartsFunc, Action callback = null)
	{

        CleanExtraTime();
        CleanTimerBomb();
		state.TryForceTransformIn();
        // Picks the Blow overload: nuts get showPartsFunc and callback, gems whose trach child is
        // inactive get the plain Blow, and the rest get showPartsFunc only. callback reaches only
        // nuts.
        if (gem.IsNut)
        {
            state.Blow(showPartsFunc, callback);
        }
        else if (!State.view.transform.Find("trach").gameObject.activeInHierarchy)
        {
            state.Blow();
        }
        else
        {
            state.Blow(showPartsFunc);
        }

        gem = null;
	}
	
	public void AnimateBounce(GemBounceProcessor bounceProcessor)
	{
        this.bounceProcessor = bounceProcessor;
        
		gemAnimator.Play("fall");
	}
	
	public void ShowTransformation()
	{
        // Scale is reset before TransformOut, and a simple state returns itself when the item
        // calls for no new look.
        transform.localScale = Vector3.one;
        CleanExtraTime();
        CleanTimerBomb();
		state.TryForceTransformIn();
        state = state.TransformOut();

        if (gem.containsExtraTime)
        {
            LoadExtraTime();
        }
	}
	
	public void Cleanup()
	{	
        CleanExtraTime();
        CleanTimerBomb();
		state.TryForceTransformIn();
		state.Cleanup();

        gem = null;
        // The gem reference is dropped and the object is deactivated, not destroyed.
        gameObject.SetActive(false);
	}
	
	public void ShowHint()
	{
		state.ShowHint();
	}

    public void Reload(GemData newGem)
    {
        CleanExtraTime();
        CleanTimerBomb();
		state.TryForceTransformIn();
		// The old state is cleaned first so its shown children and effects are cleared before the
		// factory makes the new one.
		state.Cleanup();		
		Load(newGem);
    }
	
	public BaseGemViewState State
	{
		get
		{
			return state;
		}
	}

    public void ResetToNormalView()
    {
        isSphere = isCrystall = false;
    }

    public void ChangeToSphereView()
    {
        isSphere = true;
        // Each call adds another BadGoodMechanicsGemView; the flags also change how
        // BubbleGemViewState scales the gem.
        gameObject.AddComponent<BadGoodMechanicsGemView>();
    }

    public void ChangeToCrystallView()
    {
        isCrystall = true;
        gameObject.AddComponent<BadGoodMechanicsGemView>();
    }
}

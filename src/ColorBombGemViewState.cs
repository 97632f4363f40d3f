/*
 * Shows a color bomb: the simple look is loaded, then the plain gem is hidden and the colorBomb
 * child shown. Blowing swaps it for a colorBomb_boom animation that hides itself when done, and
 * TransformOut always yields a SecondaryColorBombGemViewState.
 */
using UnityEngine;



public class ColorBombGemViewState : SimpleGemViewState
{
    public ColorBombGemViewState()
	{
	}

	public override void Load(GemData gem, GemView view)
	{
		base.Load(gem, view);
		
        SwitchSimpleToColorBomb();
	}
	
	public void TransformInFromSimple(GemView view, GemData gem, GemContent content)
	{
        // Takes over the outgoing state's references without rerunning Load, so the simple look
        // stays until the switch below.
        this.view = view;
        this.gem = gem;
        this.content = content;
		
		SwitchSimpleToColorBomb();
	}
	
	protected void SwitchSimpleToColorBomb()
	{	
		// Calls SimpleGemViewState.Cleanup, disabling any Skew on the gem, before swapping
		// sprites.
		base.Cleanup();
		view.transform.Find("gem").gameObject.SetActive(false);
        view.transform.Find("colorBomb").gameObject.SetActive(true);
	}

	/// <summary>
	/// Empty: color bombs show no hint wobble.
	/// </summary>
	public override void ShowHint()
	{
	}

    public override void Blow()
	{	
        view.transform.Find("colorBomb").gameObject.SetActive(false);
        view.transform.Find("colorBomb_boom").gameObject.SetActive(true);
        tk2dSpriteAnimator boomAC = view.transform.Find("colorBomb_boom").GetComponent<tk2dSpriteAnimator>();
        boomAC.AnimationCompleted = delegate(tk2dSpriteAnimator span, tk2dSpriteAnimationClip spanc)
        {
            view.transform.Find("colorBomb_boom").gameObject.SetActive(false);
        };
        boomAC.Play();
		base.Blow();
    }
	
	public override void Cleanup()
	{
        view.transform.Find("colorBomb").gameObject.SetActive(false);
		base.Cleanup();
	}

	public override BaseGemViewState TransformOut()
	{
        SecondaryColorBombGemViewState newState = new SecondaryColorBombGemViewState();
        newState.TransformInFromColorBomb(view, gem);
        return newState;
	}
}

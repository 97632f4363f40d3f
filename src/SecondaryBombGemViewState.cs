/*
 * Second stage of a bomb. Taking over a bomb's references, it enables the TweenScale on the bomb
 * child, and disables it again before the base blow or cleanup.
 */
using UnityEngine;

public class SecondaryBombGemViewState : BombGemViewState
{
    private MovieClip explosionMC;

    public SecondaryBombGemViewState()
	{
	}
	
	/// <summary>
	/// Sets fields directly rather than running Load.
	/// </summary>
	public void TransformFromBomb(GemView view, GemData gem, GemContent content)
	{
        this.view = view;
        this.gem = gem;
        this.content = content;
		
		SwitchBombToSecondaryBomb();
	}
	
	private void SwitchBombToSecondaryBomb()
	{
        view.transform.Find ("bomb").GetComponent<TweenScale>().enabled = true;
	}

    public override void Blow()
    {
        view.transform.Find ("bomb").GetComponent<TweenScale>().enabled = false;
        base.Blow();
    }

    public override void Cleanup()
    {
        view.transform.Find("bomb").GetComponent<TweenScale>().enabled = false;
        base.Cleanup();
    }
}

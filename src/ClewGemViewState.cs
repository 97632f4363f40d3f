/*
 * Shows a clew gem by loading the base state and hiding the plain gem sprite; hint, blow and
 * cleanup defer to the base unchanged.
 */
using UnityEngine;

public class ClewGemViewState : BaseGemViewState
{
    private ClewContent content;
	
	public ClewGemViewState()
	{
	}
	
	public override void Load(GemData gem, GemView view)
	{
		base.Load(gem, view);
		
		view.transform.Find("gem").gameObject.SetActive(false);
	}
	
	public override void ShowHint()
	{
		base.ShowHint();
	}
	
	public override void Blow()
	{
		base.Blow();
	}
	
	public override void Cleanup()
	{
		base.Cleanup();
	}
}

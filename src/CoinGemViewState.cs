/*
 * Shows a coin gem. The plain gem sprite is hidden and a magic-wave effect is instantiated as a
 * child 10 units above the gem's center.
 */
using UnityEngine;

public class CoinGemViewState : BaseGemViewState
{
    private GameObject magicWave;
	
	public CoinGemViewState()
	{
	}
	
	public override void Load(GemData gem, GemView view)
	{
        base.Load(gem, view);
		view.transform.Find("gem").gameObject.SetActive(false);
		 
        magicWave = GameObject.Instantiate(ContentHelper.instance.specialEffect.boostMagicWave.gameObject) as GameObject;		
        magicWave.transform.parent = view.transform;
		magicWave.transform.localPosition = new Vector3(0, 10);
		
	}
	
	public override void ShowHint()
	{
		base.ShowHint();
	}
	
	public override void Blow()
	{
		// The effect's isBlast animator flag is set before the base blow runs.
		magicWave.GetComponent<Animator>().SetBool("isBlast", true);
		base.Blow();
	}
	
	public override void Cleanup()
	{
		base.Cleanup();
	}
}

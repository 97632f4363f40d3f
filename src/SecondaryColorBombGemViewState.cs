/*
 * Second stage of a color bomb; it only takes over view and gem, leaving the colorBomb look as is.
 */
using UnityEngine;



public class SecondaryColorBombGemViewState : ColorBombGemViewState
{
    public SecondaryColorBombGemViewState()
	{
	}
	
	public void TransformInFromColorBomb(GemView view, GemData gem)
	{
        this.view = view;
        this.gem = gem;
		
		SwitchColorBombToSecondaryColorBomb();
	}
	
	private void SwitchColorBombToSecondaryColorBomb()
	{
    }
}

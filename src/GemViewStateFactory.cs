/*
 * Picks the view state for a gem by testing GemLibrary predicates on its library item in a fixed
 * order, returning the first match. An item matching several checks gets the earliest. Guidable
 * gems are found by id in guidableGemList, and bubbles by comparing libItem with bubbleItem.
 */
using UnityEngine;

public class GemViewStateFactory 
{
	public static BaseGemViewState CreateState(GemData gem)
	{
        GemLibrary library = GemLibrary.instance;
        if (library.IsSimpleItem(gem.libItem))
            return new SimpleGemViewState();
        if (library.IsLineItem(gem.libItem))
            return new LineGemViewState();
        if (library.IsBombItem(gem.libItem))
            return new BombGemViewState();
        if (library.IsColorBombItem(gem.libItem))
            return new ColorBombGemViewState();

        if (library.IsClewItem(gem.libItem))
            return new ClewGemViewState();
        if (library.IsBirdItem(gem.libItem))
            return new BirdGemViewState();


        if (library.IsTimerBombItem(gem.libItem))
            return new TimerBombViewState();

        if (library.IsCoinItem(gem.libItem))
            return new CoinGemViewState();

        if (library.IsMovableGarbageItem(gem.libItem))
            return new MovableGarbageGemViewState();

        if (library.IsAntilineGarbageItem(gem.libItem))
            return new AntilineGarbageGemViewState();

        if (library.guidableGemList.Contains(gem.libItem.id))
            return new GuidableGemViewState();

        if (library.IsNutItemState(gem.libItem))
            return new NutGemViewState();

        if (gem.libItem == library.bubbleItem)
        {
            return new BubbleGemViewState();
        }

        // Items matching no check give null.
        return null;
	}
}

/*
 * Base look for colored gems, extended by the line, bomb, color-bomb and bubble states. Load hides
 * every special child and shows the sprite for the gem's color. ShowHint restarts a Skew effect
 * when the gem has one. Blow plays a boom animation that deactivates the view when done.
 * TransformOut checks the gem's library item and, when it names a special kind, builds the
 * matching state on the same view and detaches this one.
 */
using UnityEngine;


public class SimpleGemViewState : BaseGemViewState
{
    protected GemContent content;

	public SimpleGemViewState()
	{	
	}

	public override void Load(GemData gem, GemView view)
	{
		base.Load(gem, view);
        
        view.transform.Find ("bomb").gameObject.SetActive(false);
        view.transform.Find("colorBomb").gameObject.SetActive(false);
        view.transform.Find("polosatic_back").gameObject.SetActive(false);
        view.transform.Find("polosatic_front").gameObject.SetActive(false);
        view.transform.Find("rune").gameObject.SetActive(false);
        view.transform.Find("trach").gameObject.SetActive(false);

        Transform gemObject = view.transform.Find("gem");

        // For a gem with no color, the gem child is left as it was.
        if (gem.color != null)
        {
            gemObject.gameObject.SetActive(true);
            tk2dSprite gemView = gemObject.GetComponent<tk2dSprite>();
            gemView.SetSprite ("gem_" + gem.color.id);            
            // The mesh is rebuilt first so Skew records the new sprite's vertices as its rest
            // shape; Skew stays off until a hint.
            gemView.ForceBuild();
            if (gemObject.GetComponent<Skew>() != null)
            {
                MeshFilter meshFilter = gemObject.GetComponent<MeshFilter>();
                gemObject.GetComponent<Skew>().SetStartVerts(meshFilter.mesh.vertices);
                gemObject.GetComponent<Skew>().enabled = false;
            }
        }
	}
	
	public override void ShowHint()
	{
		base.ShowHint();
		if (view.transform.Find("gem").GetComponent<Skew>() != null)
		{
			view.transform.Find("gem").GetComponent<Skew>().enabled = false;
			view.transform.Find("gem").GetComponent<Skew>().enabled = true;
			view.transform.Find("gem").GetComponent<Skew>().Play();
		}
	}
	
	public override void Blow()
	{
		base.Blow();
        if (view.transform.Find("gem").GetComponent<Skew>() != null)
        {
            view.transform.Find("gem").GetComponent<Skew>().enabled = false;
        }
        view.transform.Find("gem").gameObject.SetActive(false);
        view.transform.Find("boom").gameObject.SetActive(true);
        tk2dSpriteAnimator boomAC = view.transform.Find("boom").GetComponent<tk2dSpriteAnimator>();
        // The whole view is deactivated only when the boom finishes, while base cleanup runs as
        // soon as the animation starts.
        boomAC.AnimationCompleted = delegate(tk2dSpriteAnimator a, tk2dSpriteAnimationClip b)
        {
            view.transform.Find("boom").gameObject.SetActive(false);
            view.gameObject.SetActive(false);
        };
        boomAC.Play();
		base.Cleanup();
	}

	public override void Cleanup()
	{
        if (view.transform.Find("gem").GetComponent<Skew>() != null)
        {
            view.transform.Find("gem").GetComponent<Skew>().enabled = false;
        }
		base.Cleanup();
	}
	
	public override BaseGemViewState TransformOut()
	{
        GemLibrary library = GemLibrary.instance;
        // Checks run in order and the first match wins; returning this means the look needs no
        // change.
        if (library.IsLineItem(gem.libItem))
		    return TransformOutToLine();
        if (library.IsBombItem(gem.libItem))
            return TransformOutToBomb();
        if (library.IsColorBombItem(gem.libItem))
            return TransformOutToColorBomb();
        if (gem.libItem == library.bubbleItem)
        {
            return TransformOutToBubble();
        }

        return this;
    }
	
	private BaseGemViewState TransformOutToLine()
	{
		LineGemViewState newState = new LineGemViewState();
		newState.TransformInFromSimple(view, gem, content);
        // Must follow TransformInFromSimple, which reads view, gem and content. Afterwards this
        // state holds no view or gem, and GemView keeps only the returned state.
        CleanupAfterTransformation();
		return newState;
	}

	private BaseGemViewState TransformOutToBomb()
	{
		BombGemViewState newState = new BombGemViewState();
		newState.TransformInFromSimple(view, gem, content);
        CleanupAfterTransformation();
		return newState;
	}

    private BaseGemViewState TransformOutToColorBomb()
    {
		ColorBombGemViewState newState = new ColorBombGemViewState();
		newState.TransformInFromSimple(view, gem, content);
        CleanupAfterTransformation();
		return newState;
    }

    private BaseGemViewState TransformOutToBubble()
    {
        BubbleGemViewState newState = new BubbleGemViewState();
        newState.TransformInFromSimple(view, gem);
        CleanupAfterTransformation();
        return newState;
    }

    private void CleanupAfterTransformation()
    {
        // Stops the skew on the shared gem child, since the new state owns the view from here.
        if (view.transform.Find("gem").GetComponent<Skew>() != null)
        {
            view.transform.Find("gem").GetComponent<Skew>().enabled = false;
        }
        gem = null;
        view = null;
    }
}

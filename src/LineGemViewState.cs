/*
 * Shows a striped gem: the simple look is loaded, then back and front stripe children are rotated
 * and placed according to gem.isVertical and shown. Blow hides them and plays a polosatic_boom
 * animation that hides itself on completion, alongside the simple gem's own blow.
 */
using UnityEngine;

public class LineGemViewState : SimpleGemViewState
{
    private MovieClip frontMC;

    public LineGemViewState()
    {
    }

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        SwitchSimpleToLine();
    }

    /// <summary>
    /// Takes over the outgoing state's references without rerunning Load.
    /// </summary>
    public void TransformInFromSimple(GemView view, GemData gem, GemContent content)
    {
        this.view = view;
        this.gem = gem;
        this.content = content;

        SwitchSimpleToLine();
    }

    private void SwitchSimpleToLine()
    {
        ShowPolosatic();
    }

    private void ShowPolosatic()
    {
        ShowPolosaticPart("back");
        ShowPolosaticPart("front");
    }
	
	private void ShowPolosaticPart(string partName)
	{
		GameObject partObject = view.transform.Find("polosatic_" + partName).gameObject;
        float angle = gem.isVertical ? -90f : 0f;
		// World rotation is reset first so repeated calls do not stack; vertical gems then turn
		// -90 degrees about z.
		partObject.transform.rotation = Quaternion.identity;
		partObject.transform.Rotate(0f, 0f, angle);
        Vector3 pos;
        // The front part sits at z -3.8 and the back at -1.8 in both orientations. Vertical parts
        // are offset on x (-3.5 front, 2.5 back), and the horizontal front moves 8 down.
        if (gem.isVertical)
        {
            pos = partName == "front" ? new Vector3(-3.5f, 0, -3.8f) : new Vector3(2.5f, 0, -1.8f);
        }
        else
        {
            pos = partName == "front" ? new Vector3(0, -8, -3.8f) : new Vector3(0, 0, -1.8f);
        }
		partObject.transform.localPosition = pos;
        partObject.SetActive(true);
	}

    private void HidePolosatic()
    {
        view.transform.Find("polosatic_back").gameObject.SetActive(false);
        view.transform.Find("polosatic_front").gameObject.SetActive(false);
    }

    public override void Blow()
    {
        HidePolosatic();
        view.transform.Find("polosatic_boom").gameObject.SetActive(true);
        tk2dSpriteAnimator boomPolosatic = view.transform.Find("polosatic_boom").GetComponent<tk2dSpriteAnimator>();
        boomPolosatic.AnimationCompleted = delegate(tk2dSpriteAnimator span, tk2dSpriteAnimationClip spanc)
        {
            view.transform.Find("polosatic_boom").gameObject.SetActive(false);
        };
        boomPolosatic.Play();
        
        base.Blow();
    }

    public override void Cleanup()
    {
        HidePolosatic();
        base.Cleanup();
    }
}

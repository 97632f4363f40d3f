/*
 * Shows movable garbage: the plain gem is hidden, the trach sprite is set to trach1, and seven
 * trach_parts children get the matching part sprites and are shown. Only the Blow overload taking
 * showPartsFunc is overridden; GemView picks it for non-nut gems whose trach child is active.
 */
using UnityEngine;

public class MovableGarbageGemViewState : BaseGemViewState
{
	public MovableGarbageGemViewState() : base()
	{
	}

	public override void Load(GemData gem, GemView view)
	{
        base.Load(gem, view);
        view.transform.Find("gem").gameObject.SetActive(false);
        System.Action<string> setRandomParts = delegate(string shellName)
        {
            // Parts are numbered 1 to 7; e.g. part3 gets sprite trach1_parts_3.
            for (int i = 1; i < 8; i++)
            {
                view.transform.Find("trach_parts").Find("part" + i).GetComponent<tk2dSprite>().SetSprite(shellName + "_parts_" + i);
                view.transform.Find("trach_parts").Find("part" + i).gameObject.SetActive(true);
            }
        };
        setRandomParts("trach1");
        view.transform.Find("trach").gameObject.SetActive(true);
        view.transform.Find("trach").GetComponent<tk2dSprite>().SetSprite("trach1");
	}
	
	public override void Blow(System.Action<GameObject, System.Action> showPartsFunc)
	{
        base.Blow(showPartsFunc);
        view.transform.Find("trach").gameObject.SetActive(false);
        // showPartsFunc receives the parts object and this callback, which hides the parts when
        // invoked. Base cleanup runs right after the hand-off.
        System.Action temp = new System.Action(() =>
            {
                view.transform.Find("trach_parts").gameObject.SetActive(false);
            }
        );
        view.transform.Find("trach_parts").gameObject.SetActive(true);
        showPartsFunc(view.transform.Find("trach_parts").gameObject, temp);
        base.Cleanup();
	}
	
	public override void Cleanup()
	{
		base.Cleanup();
	}
}

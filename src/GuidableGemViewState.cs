/*
 * Shows a rune gem: the plain sprite is hidden, and the rune container plus its child named rune_
 * followed by the item id are shown. Blow deactivates the whole view and the rune container, then
 * cleans up.
 */
using UnityEngine;

public class GuidableGemViewState : BaseGemViewState
{
	public GuidableGemViewState() : base()
	{
	}

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        view.transform.Find("gem").gameObject.SetActive(false);
        view.transform.Find("rune").gameObject.SetActive(true);
        view.transform.Find("rune").Find("rune_" + gem.libItem.id).gameObject.SetActive(true);
    }

    public override void Blow()
    {
        base.Blow();
        view.gameObject.SetActive(false);
        view.transform.Find("rune").gameObject.SetActive(false);
        base.Cleanup();
    }

    public override void Cleanup()
    {
        base.Cleanup();
    }
}

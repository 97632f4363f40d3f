/*
 * Turns a simple gem view into a bomb by hiding its gem art and showing the bomb child tinted with
 * the gem's colour sprite. TransformInFromSimple does the same for an existing view without
 * running Load. TransformOut hands the same view, gem and content to a new
 * SecondaryBombGemViewState.
 */
using UnityEngine;

public class BombGemViewState : SimpleGemViewState
{
    public BombGemViewState()
    {
    }

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);
        SwitchSimpleToBomb();
    }

    public void TransformInFromSimple(GemView view, GemData gem, GemContent content)
    {
        this.view = view;
        this.gem = gem;
        this.content = content;
        SwitchSimpleToBomb();
    }

    protected void SwitchSimpleToBomb()
    {
        view.transform.Find("gem").gameObject.SetActive(value: false);
        GameObject gameObject = view.transform.Find("bomb").gameObject;
        // The colour sprite name is color_ plus the gem colour id, e.g. color_3 for colour id 3.
        gameObject.transform.Find("color").GetComponent<tk2dSprite>().SetSprite("color_" + gem.color.id);
        gameObject.SetActive(value: true);
    }

    public override void ShowHint()
    {
        base.ShowHint();
    }

    public override void Blow()
    {
        view.transform.Find("bomb").gameObject.SetActive(value: false);
        base.Blow();
    }

    public override void Cleanup()
    {
        base.Cleanup();
    }

    public override BaseGemViewState TransformOut()
    {
        SecondaryBombGemViewState secondaryBombGemViewState = new SecondaryBombGemViewState();
        secondaryBombGemViewState.TransformFromBomb(view, gem, content);
        return secondaryBombGemViewState;
    }
}

/*
 * Shows a garbage-type gem as a shell sprite with breakable pieces in place of its regular gem
 * art. Blow swaps the shell for its pieces and hands them to the caller's animation, along with a
 * callback that hides them afterwards.
 */
using System;
using UnityEngine;

public class AntilineGarbageGemViewState : BaseGemViewState
{
    public AntilineGarbageGemViewState()
    {
    }

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);
        view.transform.Find("gem").gameObject.SetActive(value: false);
        // Gives each of the nine children part1 to part9 under trach_parts the sprite named
        // shellName_parts_N and activates it. They appear on screen once Blow activates their
        // parent.
        Action<string> action = delegate (string shellName)
        {
            for (int i = 1; i < 10; i++)
            {
                view.transform.Find("trach_parts").Find("part" + i).GetComponent<tk2dSprite>().SetSprite(shellName + "_parts_" + i);
                view.transform.Find("trach_parts").Find("part" + i).gameObject.SetActive(value: true);
            }
        };
        action("trach2");
        view.transform.Find("trach").gameObject.SetActive(value: true);
    }

    public override void Blow(Action<GameObject, Action> showPartsFunc)
    {
        base.Blow(showPartsFunc);
        view.transform.Find("trach").gameObject.SetActive(value: false);
        Action callback = delegate
        {
            view.transform.Find("trach_parts").gameObject.SetActive(value: false);
        };
        view.transform.Find("trach_parts").gameObject.SetActive(value: true);
        showPartsFunc(view.transform.Find("trach_parts").gameObject, callback);
        base.Cleanup();
    }

    public override void Cleanup()
    {
        base.Cleanup();
    }
}

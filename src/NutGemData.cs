/*
 * A nut gem that, when transformed, ignores the requested target and takes the next downgrade from
 * NutManager instead, keeping its previous item and giving itself a virtual color.
 */
using UnityEngine;

public class NutGemData : GemData
{
	public NutGemData() : base()
	{
		this.IsNut = true;
	}

	public GemLibItem PrevLibItem
	{
		get;
		private set;
	}

	public CellData TargetToBlowCell
	{
		get;
		set;
	}

	public MatchType MatchType
	{
		get;
		set;
	}

	public override void Transform(GemLibItem targetLibItem, bool isVertical = false)
	{
		PrevLibItem = libItem;
		targetLibItem = NutManager.Instance.NextDownGradeForNut(libItem.id, PlayPanel.instance.gemsLayer.gemViews[this].State as NutGemViewState);

		// With no further downgrade the color becomes null; for example, id 22 yields a null
		// target and so a null color.
		color = (targetLibItem != null) ? NutManager.Instance.GetVirtulColorForNut(targetLibItem.id) : null;


		base.Transform(targetLibItem, isVertical);
	}
}

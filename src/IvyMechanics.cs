/*
 * Runs one ivy creature with a two-cell vertical body and eight surrounding leg cells. Create
 * attaches and registers the component, marks the body cells, and after a 2-second delay runs
 * Load. Load looks up the ten cell views and shows the body, then the legs half a second later.
 * Each leg cell is held by a fetter. CleanCell frees one leg, and once all eight are freed the
 * body cells are reset and blown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class IvyMechanics : MonoBehaviour, IMechanics {

	/// <summary>
	/// Positions relative to the main (upper body) cell; the last two are diagonal neighbours of
	/// the lower body cell.
	/// </summary>
	private enum LinkType {
		topLeft,
		topRight,
		left,
		center,
		right,
		bottomLeft,
		bottom,
		bottomRight,
		underBottomLeft,
		underBottomRight
	}
	
	const string BIG_LEG_ANIMATION = "ivy_legs_big";
	const string SMALL_LEG_ANIMATION = "ivy_legs_small";
	const string GEM_OBJECT_NAME = "gem";
	public const string LEG_OBJECT_NAME = "ivyLeg";
	const string BODY_OBJECT_NAME = "ivyBody";
	const float ANIMATION_TIME = 0.5f;
	const float PRESTART_WINDOW_TIME = 2f;

	/// <summary>
	/// Starts at the eight legs that SetupGemViews sets up; reaching zero triggers body removal.
	/// </summary>
	int leftedCellsCount = 8;

	Dictionary<LinkType, CellView> involvedCellViews = new Dictionary<LinkType, CellView>();

	void Start() {
		// Paired with RemoveInteractionLock under the same key in SetupGemViews, so input stays
		// blocked through the prestart wait and the body animation.
		PlayPanel.instance.AddInteractionLock("IvyMechanics");
	}

	/// <summary>
	/// The body flags are set at once, so both cells count as body during the wait before Load. The
	/// cell needs a bottom neighbour, and FindViews later needs views for all eight leg neighbours.
	/// </summary>
	public static void Create(CellData cell) {
		var mechanics = PlayPanel.instance.gameObject.AddComponent<IvyMechanics>();
		PlayPanel.instance.ivyMechanicsList.Add(mechanics);
		LevelScene.levelData.ivyMechanicsConditionData.IncreaseGoalCount();
		cell.isMechanicsBody = true;
		cell.bottomCell.isMechanicsBody = true;
		mechanics.Invoke(PRESTART_WINDOW_TIME, () => {
			mechanics.Load(cell);
		});
	}

	/// <summary>
	/// Called once per leg cell. Example: the eighth call takes the count from 1 to 0 and removes
	/// the body.
	/// </summary>
	public void CleanCell(CellData cell) {
		ResetLegView(cell);
		ResetCell(cell);
		leftedCellsCount--;
		if (leftedCellsCount <= 0) {
			LevelScene.levelData.ivyMechanicsConditionData.IncreaseCollectedCount();
			RemoveBody();
		}
	}

	void Load(CellData cell) {
		FindViews(cell);
		SetupGemViews();
	}

	void RemoveBody() {
		RemoveBodyCell(involvedCellViews[LinkType.center].cell);
		RemoveBodyCell(involvedCellViews[LinkType.bottom].cell);
		PlayPanel.instance.ivyMechanicsList.Remove(this);
	}

	void RemoveBodyCell(CellData cell) {
		ResetBodyView(cell);
		ResetCell(cell);
		PlayPanel.instance.BlowMechanicsBody(cell);
	}

	void ResetBodyView(CellData cell) {
		// FirstOrDefault gives null for a cell not among the ten views, and the Find call then
		// throws.
		involvedCellViews.Values.Where(x => x.cell == cell).FirstOrDefault().transform.Find(BODY_OBJECT_NAME).gameObject.SetActive(false);
	}

	void ResetLegView(CellData cell) {
		involvedCellViews.Values.Where(x => x.cell == cell).FirstOrDefault().transform.Find(LEG_OBJECT_NAME).gameObject.SetActive(false);
	}

	/// <summary>
	/// Setting enabled to true makes the body cells, which SetupMainCell disabled, playable again.
	/// </summary>
	void ResetCell(CellData cell) {
		cell.isUntouchable = false;
		cell.hasFetter = false;
		cell.mechanics = null;
		cell.enabled = true;
        cell.isMechanicsBody = false;
	}

	/// <summary>
	/// Dictionary.Add throws on a repeated key, so Load can run only once per component.
	/// </summary>
	void FindViews(CellData mainCell) {
		involvedCellViews.Add(LinkType.topLeft, PlayPanel.instance.cellsLayer.cellViews[mainCell.topLeftCell]);
		involvedCellViews.Add(LinkType.topRight, PlayPanel.instance.cellsLayer.cellViews[mainCell.topRightCell]);
		involvedCellViews.Add(LinkType.left, PlayPanel.instance.cellsLayer.cellViews[mainCell.leftCell]);
		involvedCellViews.Add(LinkType.center, PlayPanel.instance.cellsLayer.cellViews[mainCell]);
		involvedCellViews.Add(LinkType.right, PlayPanel.instance.cellsLayer.cellViews[mainCell.rightCell]);
		involvedCellViews.Add(LinkType.bottomLeft, PlayPanel.instance.cellsLayer.cellViews[mainCell.bottomLeftCell]);
		involvedCellViews.Add(LinkType.bottom, PlayPanel.instance.cellsLayer.cellViews[mainCell.bottomCell]);
		involvedCellViews.Add(LinkType.bottomRight, PlayPanel.instance.cellsLayer.cellViews[mainCell.bottomRightCell]);
		involvedCellViews.Add(LinkType.underBottomLeft, PlayPanel.instance.cellsLayer.cellViews[mainCell.bottomCell.bottomLeftCell]);
		involvedCellViews.Add(LinkType.underBottomRight, PlayPanel.instance.cellsLayer.cellViews[mainCell.bottomCell.bottomRightCell]);
	}

	/// <summary>
	/// Body cells are set up at once and legs after ANIMATION_TIME. flipX mirrors the right column,
	/// and flipY is set for the rows at or above the main cell. The big animation goes to the four
	/// outer corners and the small one to the four side legs.
	/// </summary>
	void SetupGemViews() {
		SetupCenterGemView(involvedCellViews[LinkType.center]);
		SetupBottomGemView(involvedCellViews[LinkType.bottom]);
		this.Invoke (ANIMATION_TIME, () => {
			SetupLegGemView(involvedCellViews[LinkType.topLeft], BIG_LEG_ANIMATION, false, true);
			SetupLegGemView(involvedCellViews[LinkType.topRight], BIG_LEG_ANIMATION, true, true);
			SetupLegGemView(involvedCellViews[LinkType.left], SMALL_LEG_ANIMATION, false, true);
			SetupLegGemView(involvedCellViews[LinkType.right], SMALL_LEG_ANIMATION, true, true);
			SetupLegGemView(involvedCellViews[LinkType.bottomLeft], SMALL_LEG_ANIMATION, false, false);
			SetupLegGemView(involvedCellViews[LinkType.bottomRight], SMALL_LEG_ANIMATION, true, false);
			SetupLegGemView(involvedCellViews[LinkType.underBottomLeft], BIG_LEG_ANIMATION, false, false);
			SetupLegGemView(involvedCellViews[LinkType.underBottomRight], BIG_LEG_ANIMATION, true, false);
			PlayPanel.instance.RemoveInteractionLock("IvyMechanics");
		});
	}

	void SetupLegGemView(CellView view, string animationName, bool flipX, bool flipY) {
		var viewObject = view.transform.Find(LEG_OBJECT_NAME).gameObject;
		viewObject.SetActive(true);
		var sprite = viewObject.GetComponent<tk2dSprite>();
		sprite.FlipX = flipX;
		sprite.FlipY = flipY;
		var animator = viewObject.GetComponent<tk2dSpriteAnimator>();
		animator.Play(animationName);
		SetupLegCell(view.cell);
	}

	void SetupCenterGemView(CellView view) {
		view.transform.Find(BODY_OBJECT_NAME).gameObject.SetActive(true);
		SetupMainCell(view.cell);
	}

	void SetupBottomGemView(CellView view) {
		SetupMainCell(view.cell);
	}

	/// <summary>
	/// Clears the gem and disables the cell; ResetCell later re-enables it but restores no gem.
	/// </summary>
	void SetupMainCell(CellData cell) {
		cell.isUntouchable = true;
		cell.mechanics = this;
		cell.enabled = false;
		cell.isMechanicsBody = true;
		cell.gem = null;
	}

	/// <summary>
	/// Leg cells keep their gems and stay enabled; the fetter and isUntouchable hold them until
	/// CleanCell.
	/// </summary>
	void SetupLegCell(CellData cell) {
		cell.isUntouchable = true;
		cell.mechanics = this;
		cell.hasFetter = true;
	}
}

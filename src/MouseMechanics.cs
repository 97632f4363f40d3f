/*
 * Moves a mouse along one row toward a cheese placed past the row's last enabled cell. After each
 * hit on its row, it scans right through cells with no gem, block, fog or ravel. Each scanned cell
 * gets a lockCount and each step an interaction lock. Update walks the mouse one cell per tween,
 * releasing the passed cell and the taken locks as each step ends. Reaching the last cell collects
 * the cheese and destroys the component.
 */
using UnityEngine;
using System.Collections.Generic;

public class MouseMechanics : MonoBehaviour, IMechanics {
	private float WAITING_TIME_BEFORE_DESTROY = 0.5f;
	private CellData checkingCell;
	private MouseMechanicsCheese cheese;
	private CellData mouseCell;
	private MouseView mouseView;
	private TweenPosition animator;
	private int countOfLockByMouse = 0;

	/// <summary>
	/// Reads rightCell without a null check, so callers test IsCheckingLastCell first, as
	/// CheckCanMoveRight does through the short-circuit &amp;&amp;.
	/// </summary>
	private bool CanMoveRight {
		get {
			return checkingCell.rightCell.gem == null && checkingCell.rightCell.block == null && !checkingCell.rightCell.hasFog && checkingCell.rightCell.ravel == null;
		}
	}

	private bool IsCheckingLastCell {
		get {
			return checkingCell.rightCell == null || !checkingCell.rightCell.enabled;
		}
	}

	private bool IsOnLastCell {
		get {
			return mouseCell.rightCell == null || !mouseCell.rightCell.enabled;
		}
	}

	private bool IsOnFirstCell {
		get {
			return mouseCell.leftCell == null;
		}
	}

	private void Start() {
		mouseView = (GameObject.Instantiate(Resources.Load("Mechanics/mouse")) as GameObject).GetComponent<MouseView>();
		animator = mouseView.GetComponent<TweenPosition>();
		InitStartPosition();
		LevelScene.levelData.gems.RemoveGem(mouseCell.gem);
	}

	private void Update() {
		TryMoveRight();
	}

	/// <summary>
	/// Must run before Start, which needs mouseCell for placement and gem removal. The starting
	/// cell's extra lockCount is given back in BlowMouseGem.
	/// </summary>
	public void Load(CellData cellData) {
		mouseCell = cellData;
		cheese = MouseMechanicsCheese.Create(mouseCell);
		LevelScene.levelData.mouseMechanicsConditionData.IncreaseGoalCount();
		PlayPanel.instance.onHitCellComplete += StartCheckCanMoveRight;
		PlayPanel.instance.mouseMechanicsList.Add(this);
		checkingCell = mouseCell;
		SetupBodyCell();
		mouseCell.lockCount++;
		if (PlayPanel.instance.gameObject.GetComponent<tk2dCameraZoomResizer>() == null) {
			PlayPanel.instance.gameObject.AddComponent<tk2dCameraZoomResizer>();
		}
	}

	private void InitStartPosition() {
		mouseView.transform.parent = PlayPanel.instance.cellsLayer.transform;
		mouseView.transform.localPosition = PlayPanel.instance.cellsLayer.cellViews[mouseCell].transform.localPosition;
	}

	private void StartCheckCanMoveRight(CellData hittingCell) {
		if (hittingCell.row == mouseCell.row) {
			CheckCanMoveRight();
		}
	}

	/// <summary>
	/// Recursion pushes checkingCell as far as the row stays clear. Example: with the mouse at col
	/// 2, cols 3 and 4 empty and a gem at col 5, checkingCell moves to col 4 and two locks are
	/// taken.
	/// </summary>
	private void CheckCanMoveRight() {
		if (!IsCheckingLastCell && CanMoveRight) {
			PlayPanel.instance.AddInteractionLock("unknown");
			countOfLockByMouse++;
			checkingCell = checkingCell.rightCell;
			checkingCell.lockCount++;
			CheckCanMoveRight();
		}
	}

	private void SetupBodyCell() {
		mouseCell.mechanics = this;
		mouseCell.isMechanicsBody = true;
		mouseCell.isUntouchable = true;
		mouseCell.hasFetter = true;

	}

	private void ResetBodyCell() {
		mouseCell.mechanics = null;
		mouseCell.isMechanicsBody = false;
		mouseCell.isUntouchable = false;
		mouseCell.hasFetter = false;
		mouseCell.gem = null;
	}

	private void TryMoveRight() {
		// The next cell must hold at most one lock, the one the scan added, before the mouse steps
		// in.
		if (mouseCell.col < checkingCell.col && mouseCell.rightCell.lockCount <= 1) {
			DoStep();
		}
	}

	private void DoStep() {
		// A running tween means a step is under way; Update retries on a later frame.
		if (animator.enabled) {
			return;
		}

		PlayPanel.instance.AddInteractionLock("unknown");
		countOfLockByMouse++;
		mouseView.SetRun();
		ResetBodyCell();
		mouseCell = mouseCell.rightCell;
		SetupBodyCell();
		// Releases every lock counted so far at once, including locks that scans took during the
		// step.
		AnimateMoving(new EventDelegate(() => {
			Stop();
			for (int i = 0; i < countOfLockByMouse; i++) {
				PlayPanel.instance.RemoveInteractionLock("unknown");
			}
			countOfLockByMouse = 0;
		}));
	}

	private void AnimateMoving(EventDelegate onFinish) {
		// Only x changes, so the tween runs along the row from the current position to col*70.
		animator.from = animator.to = mouseView.transform.localPosition;
		animator.to.x = mouseCell.col*70;
		animator.onFinished.Clear();
		animator.onFinished.Add(onFinish);
		animator.enabled = true;
		animator.ResetToBeginning();
		animator.PlayForward();
	}

	private void Stop() {
		if (!IsOnFirstCell) {
			// Drops the scan's lock on the cell just left and lets the panel refill it.
			mouseCell.leftCell.lockCount--;
			PlayPanel.instance.ProcessCellFillIn(mouseCell.leftCell);
		}
		
		if (IsOnLastCell) {
			mouseView.SetTakeCheese();
			this.Invoke(WAITING_TIME_BEFORE_DESTROY, BlowMouseGem);
		} else {
			mouseView.SetIdle();
		}
	}

	private void BlowMouseGem() {
		// Disabling stops Update, so no further steps are tried while the cheese is taken.
		enabled = false;
		cheese.Remove();
		LevelScene.levelData.mouseMechanicsConditionData.IncreaseCollectedCount();
		ResetBodyCell();
		mouseCell.lockCount--;
		PlayPanel.instance.BlowMechanicsBody(mouseCell);
		PlayPanel.instance.mouseMechanicsList.Remove(this);
		PlayPanel.instance.onHitCellComplete -= StartCheckCanMoveRight;
		mouseView.Remove();
		DestroyImmediate(this);
		PlayPanel.instance.AddInteractionLock("unknown");
		PlayPanel.instance.RemoveInteractionLock("unknown");
	}

}

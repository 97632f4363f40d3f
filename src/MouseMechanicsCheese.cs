/*
 * Shows a cheese one cell past the last enabled cell of the mouse's row and replays its skew every
 * six seconds. Create loads the prefab, parents it to the cells layer and positions it; Remove
 * destroys it.
 */
using UnityEngine;

public class MouseMechanicsCheese : MonoBehaviour {

	private const int ANIMATION_INTERVAL = 6;

	[SerializeField]
	private Skew skew;

	void Start() {
		InvokeRepeating("Animate", ANIMATION_INTERVAL, ANIMATION_INTERVAL);
	}

	void Animate() {
		skew.enabled = false;
		skew.enabled = true;
		skew.Play();
	}

	public static MouseMechanicsCheese Create(CellData cell) {
		var instance = GameObject.Instantiate(Resources.Load("Mechanics/MouseMechanicsCheese")) as GameObject;
		var component = instance.GetComponent<MouseMechanicsCheese>();
		component.CalculatePosition(cell);
		return component;
	}

	public void Remove() {
		Destroy(gameObject);
	}

	private void CalculatePosition(CellData mouseMechanicCell) {
		transform.parent = PlayPanel.instance.cellsLayer.transform;
		var pos = transform.localPosition;
		pos.y = -mouseMechanicCell.row*70;
		pos.x = FindLastCol(mouseMechanicCell)*70+70;
		transform.localPosition = pos;
	}

	/// <summary>
	/// Follows rightCell until the next one is missing or disabled. Example: a row enabled from col
	/// 0 to col 5 returns 5, placing the cheese at x 420.
	/// </summary>
	private int FindLastCol(CellData cell) {
		if (cell.rightCell == null || !cell.rightCell.enabled) {
			return cell.col;
		} else {
			return FindLastCol(cell.rightCell);
		}
	}

}

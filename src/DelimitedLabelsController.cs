/*
 * Lays out three child labels, left, delimiter and right, in a row: every value change remeasures
 * printed text widths and places the delimiter after the left label and the right label after the
 * delimiter, each gap being delimiterMargin. Labels are found by child name on each call, so the
 * children must be named LabelLeft, LabelDelimiter and LabelRight.
 */
using UnityEngine;

public class DelimitedLabelsController : MonoBehaviour {
	public static string labelLeftName = "LabelLeft";
	public static string labelDelimiterName = "LabelDelimiter";
	public static string labelRightName = "LabelRight";

	protected float delimiterMargin;

	public void SetLeftValue (string value) {
		SetLabelValue (labelLeftName, value);
	}

	public void SetRightValue (string value) {
		SetLabelValue (labelRightName, value);
	}

	public void SetDelimiterMargin (float margin) {
		delimiterMargin = margin;
		UpdateLabelsPositions ();
	}

	public void SetLabelActive (string labelName, bool active) {
		GameObject label = GetLabelByName (labelName).gameObject;
		label.SetActive (active);
	}

	protected void SetLabelValue (string labelName, string labelValue) {
		UILabel labelComponent = GetLabelByName (labelName);
		labelComponent.text = labelValue;

		UpdateLabelsPositions ();
	}

	protected UILabel GetLabelByName (string labelName) {
		return this.gameObject.transform.Find (labelName).GetComponent <UILabel>();
	}	

	protected void UpdateLabelsPositions () {
		UpdateDelimiterLabelPosition ();
		UpdateRightLabelPosition ();
	}

	protected void UpdateDelimiterLabelPosition () {
		float labelLeftPositionX = GetLabelPositionX (labelLeftName);
		float labelLeftWidth = GetLabelWidth(labelLeftName);
		// Example: left label at x 10 printing 40 wide with margin 5 puts the delimiter at 55.
		float labelDelimiterPositionX = labelLeftPositionX + labelLeftWidth + delimiterMargin;

		SetLabelPositionX (labelDelimiterName, labelDelimiterPositionX);
	}

	protected void UpdateRightLabelPosition () {
		// Reads the delimiter's new position, so this must run after UpdateDelimiterLabelPosition.
		float labelDelimiterPositionX = GetLabelPositionX (labelDelimiterName);
		float labelDelimiterWidth = GetLabelWidth (labelDelimiterName);
		float labelRightPositionX = labelDelimiterPositionX + labelDelimiterWidth + delimiterMargin;

		SetLabelPositionX (labelRightName, labelRightPositionX);
	}

	protected float GetLabelPositionX (string labelName) {
		UILabel label = GetLabelByName (labelName);
		Vector3 position = label.transform.localPosition;
		float positionX = position.x;

		return positionX;
	}

	protected float GetLabelWidth (string labelName) {
		UILabel label = GetLabelByName (labelName);
		// UpdateNGUIText loads this label's font settings into NGUIText, which
		// CalculatePrintedSize then measures with.
		label.UpdateNGUIText ();

		Vector2 printedSize = NGUIText.CalculatePrintedSize (label.text);
		float width = printedSize.x;

		return width;
	}

	protected void SetLabelPositionX (string labelName, float labelPositionX) {
		UILabel label = GetLabelByName (labelName);
		Vector3 position = label.transform.localPosition;

		position.x = labelPositionX;
		label.transform.localPosition = position;
	}
		
	protected void Awake () {
		// Each setter already relayouts; SetDelimiterMargin then repeats the layout with a margin
		// of 5.
		SetLeftValue ("0");
		SetRightValue ("0");

		SetDelimiterMargin (5);
	}
}

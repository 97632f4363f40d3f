/*
 * Shows an integer as a row of tk2d digit sprites under this transform, one digitPrefab instance
 * per character, named by a colour or black-and-white prefix plus that character.
 */
using UnityEngine;

public class ImageDigit : MonoBehaviour {

	[SerializeField]
	tk2dSprite digitPrefab;
	string valueStr;
	int length;
	int width;
	string spritePrefix;

	public void Load(int value, bool isColor = true)
	{
		valueStr = value.ToString ();
		length = valueStr.Length;
		width = length * 18;
		if (isColor) {
			spritePrefix="dgt_color_";
		} else {
			spritePrefix="dgt_bw_";
		}
		for (int i = 0; i < length; i++) {

			tk2dSprite image =  Instantiate (digitPrefab) as tk2dSprite;

			image.transform.parent = transform;
			// Centres the row at 18 units per digit: three digits give a width of 54, so x is -18,
			// 0 and 18.
			image.transform.localPosition = new Vector3 ((float)i * 18 - ((float)width - 18) * 0.5f, 0, 0);
			image.SetSprite (spritePrefix + valueStr [i]);
			image.MakePixelPerfect ();
		}
	}
}

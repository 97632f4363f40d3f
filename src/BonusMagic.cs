/*
 * Holds scene references for a bonus magic button, label, icon and count; Start does nothing.
 */
using UnityEngine;

public class BonusMagic : MonoBehaviour
{
	public GameObject buttonBonusMagic;
	public UILabel labelBonusMagic;
	public UISprite iconBonusMagic;
	public UILabel countBonusMagic;


	void Start () {
	
	}
	

}

/*
 * Every time it is enabled, shows the user's life count out of a fixed 5.
 */
using UnityEngine;

public class LifesPanelController : MonoBehaviour
{
	[SerializeField]
	protected UILabel labelCount;
	private void OnEnable()
	{
		this.labelCount.text = UserData.instance.life.count + "/5";
	}
}

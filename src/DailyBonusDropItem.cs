/*
 * Shows one daily bonus reward in a UI slot. Each loader sets the sprite of either the regular
 * icon or the boost icon, makes that icon visible and writes the amount into the count label.
 */
using UnityEngine;

public class DailyBonusDropItem : MonoBehaviour
{
	[SerializeField]
	private UISprite icon;

	[SerializeField]
	private UISprite boostIcon;

	[SerializeField]
	private UILabel count;

	public void LoadMoney(int count)
	{
		icon.spriteName = "ico_bank_03_102x102";
		icon.gameObject.SetActive(true);
		this.count.text = count.ToString();
	}

	public void Load(LifeDropItem life)
	{
		icon.spriteName = "ico_lives_132x132";
		icon.gameObject.SetActive(true);
		count.text = life.count.ToString();
	}

	public void Load(BoostDropItem boost)
	{
		boostIcon.spriteName = BoostLibrary.instance.GetItem(boost.libItem).getSpriteName();
		boostIcon.gameObject.SetActive(true);
		count.text = boost.count.ToString();
	}
}

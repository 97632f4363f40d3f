/*
 * Fills a ranking slot with score, optional crown, border, name and avatar, hiding the whole slot
 * when initialize gets an empty name or url; initializeMe fills it from UserData instead.
 */
using UnityEngine;

public class FriendScorePanel : MonoBehaviour {

	[SerializeField] int position;
	[SerializeField] bool showCrown;
	[SerializeField] UISprite border;
	[SerializeField] UISprite crown;
	[SerializeField] UILabel stars;
	[SerializeField] UILabel name;
	[SerializeField] DownloadTexture avatar;
	
	// Use this for initialization
	public void initialize (string name, string url, int score) {
		
		if (name==string.Empty || url==string.Empty) {
			Debug.Log("Is not friend");
			this.gameObject.SetActive(false);
			return;
		}
		
		this.stars.text = score.ToString();
		if (this.showCrown) {
			// Crown and border sprites append the position, e.g. position 2 gives ico_top02 and
			// fr02_br02.
			this.crown.spriteName = "ico_top0" + this.position.ToString();
		}else{
			this.crown.gameObject.SetActive(false);
		}

		this.border.spriteName = "fr02_br0" + this.position.ToString();
		this.name.text = name;

		// A printed width under 7 counts as an empty name and shows the localized friend label.
		if (this.name.width < 7) {
			this.name.text = LocaleManager.instance.GetItem ("label_your_friend");
		}

		avatar.url = url;
		avatar.enabled = true;
	}
	
	public void initializeMe (int score) {
		stars.text = score.ToString();

		if (showCrown) {
			crown.spriteName = "ico_top0" + this.position.ToString();
		} else {
			crown.gameObject.SetActive(false);
		}

		border.spriteName = "fr02_br0" + this.position.ToString();		
		name.text = UserData.instance.name;
		
		// Same width test, falling back to the localized label for the player.
		if (name.width < 7) {
			name.text = LocaleManager.instance.GetItem ("label_you");
		}
		
		avatar.url = UserData.instance.avatar;
		avatar.enabled = true;
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the picture at url (an avatar, a news image) on the UITexture of this object. Every
/// enable loads it again, so callers set a new url and toggle the object or the component.
/// </summary>
[RequireComponent(typeof(UITexture))]
public class DownloadTexture : MonoBehaviour
{
	public string url = string.Empty;

	private Texture2D mTex;

	private void OnEnable()
	{
		Load();
	}

	public void Load()
	{
		if (!string.IsNullOrEmpty(url)) {
			StartCoroutine(LoadTexture());
		}
	}

	private IEnumerator LoadTexture()
	{
		WWW www = new WWW(url);
		yield return www;

		if (string.IsNullOrEmpty(www.error)) {
			if (mTex != null) {
				Destroy(mTex);
			}
			mTex = www.texture;
			GetComponent<UITexture>().mainTexture = mTex;
		}
		www.Dispose();
	}

	private void OnDestroy()
	{
		if (mTex != null) {
			Destroy(mTex);
		}
	}
}

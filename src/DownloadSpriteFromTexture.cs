/*
 * Shows a downloaded image in the sibling UI Image, falling back to defaultImage when url is null
 * or the literal "Null", or when the download reports an error. Start runs as a coroutine that
 * waits for the WWW request, copies the result into an owned Texture2D, wraps it in a
 * centre-pivoted Sprite and sets both overrideSprite and sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic; // List

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class DownloadSpriteFromTexture : MonoBehaviour
{
	public Vector2 size;
	public string url = "http://www.yourwebsite.com/logo.png";
	public Sprite defaultImage;

	private Texture2D mTex;

	IEnumerator Start()
	{
		//если url не задан, показать дефолтное изображение
		if (url == "Null" || url == null) {
			UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image> () as UnityEngine.UI.Image;
			image.overrideSprite = defaultImage;
			image.sprite = defaultImage;
			yield break;
		}
		WWW www = new WWW (url);
		yield return www;

		//Если ошибка или нет файла, загружается дефолтное изображение.
		if (string.IsNullOrEmpty (www.error) == false) { 
			UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image> () as UnityEngine.UI.Image;
			image.overrideSprite = defaultImage;
			image.sprite = defaultImage;
			www.Dispose();
			yield break;
		}

		mTex = new Texture2D (www.texture.width, www.texture.height, www.texture.format, false);
		www.LoadImageIntoTexture (mTex);

		if (mTex != null) {
			UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image> () as UnityEngine.UI.Image;
			image.overrideSprite = Sprite.Create (mTex, new Rect (0.0f, 0.0f, mTex.width, mTex.height), new Vector2 (0.5f,0.5f));
			image.sprite = image.overrideSprite;
		}
		www.Dispose ();
	}

	void OnDestroy() {
		if (mTex != null) {
			// Textures created at runtime aren't freed with the component, so the owned copy is
			// destroyed here.
			Destroy (mTex);
		}
	}
}

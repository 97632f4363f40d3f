/*
 * Shows a remote image on the attached UITexture each time the object is enabled. A loader prefab
 * is displayed while the URL downloads. An empty or "Null" URL, or a download error, shows the
 * default avatar instead. The loader is removed on every path.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class DownloadTexTop : MonoBehaviour
{
    public string url = string.Empty;
    public UnityEngine.Texture defaultAvatar;

    private Texture2D mTex;
    private GameObject loader;

    private void OnEnable() { StartCoroutine(Load()); }

    IEnumerator Load()
    {
        // Unity compares a destroyed loader as null, so each enable creates a fresh one.
        if (loader == null)
        {
            loader = PrefabHelper.InstantiatePrefab("Loader/LoaderPrefab", gameObject, true);
            loader.transform.localPosition = Vector3.zero;
        }

        if (url == "Null" || string.IsNullOrEmpty(url))
        {
            UITexture sprite = GetComponent<UITexture>();
            sprite.mainTexture = defaultAvatar;
            Destroy(loader);
            yield break;
        }

        WWW www = new WWW(url);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            UITexture sprite = GetComponent<UITexture>();
            sprite.mainTexture = defaultAvatar;
            Destroy(loader);
            yield break;
        }

        // The previous texture is destroyed before it is replaced, and OnDestroy frees the last
        // one.
        if (mTex != null)
            Destroy(mTex);
        mTex = new Texture2D(www.texture.width, www.texture.height, www.texture.format, false);
        www.LoadImageIntoTexture(mTex);

        if (mTex != null)
        {
            UITexture sprite = GetComponent<UITexture>();
            sprite.mainTexture = mTex;
        }

        Destroy(loader);
        www.Dispose();
    }

    private void OnDestroy()
    {
        if (mTex != null)
            Destroy(mTex);
    }
}

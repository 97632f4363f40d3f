/*
 * Shows a texture loaded from url on this object's tk2dSpriteFromTexture, falling back to
 * defaultImage when url is null or the text "Null", or when the download fails. Every path
 * rebuilds the sprite with pixels per meter taken from the main camera's ZoomFactor. After a
 * successful load, a tk2dSprite on the same object is scaled so the image spans size.
 */
using UnityEngine;
using System.Collections;

//Simple script to download a single texture from the url string.
//This requires the object to have a tk2dSpriteFromTexture component.
[RequireComponent(typeof(tk2dSpriteFromTexture))]
public class TK2DDownloadTexture : MonoBehaviour
{
    public string url = "http://www.yourwebsite.com/logo.png";
    public Vector2 size;

    public Texture defaultImage;
    private Texture2D mTex;

    IEnumerator Start() 
    {
        // An empty string is not caught here and goes on to the download.
        if ((url == "Null") || (url == null))
        {
            var sprite = GetComponent<tk2dSpriteFromTexture>();

            sprite.texture = defaultImage;
            sprite.spriteCollectionSize.pixelsPerMeter = SceneManager.instance.mainCamera.ZoomFactor;
            sprite.Create(
                sprite.spriteCollectionSize,
                sprite.texture,
                sprite.anchor
            );

            yield break;
        }
        
        WWW www = new WWW(url); //Url

        yield return www; //Wait for file to download.

        //On error show the default image.
        if (!string.IsNullOrEmpty(www.error))
        {
            var sprite = GetComponent<tk2dSpriteFromTexture>();
            
            sprite.texture = defaultImage;
            sprite.spriteCollectionSize.pixelsPerMeter = SceneManager.instance.mainCamera.ZoomFactor;
            sprite.Create(
                sprite.spriteCollectionSize,
                sprite.texture,
                sprite.anchor
            );
            // The request is disposed on the error path too before leaving.
            www.Dispose();

            yield break;
        }

        mTex = www.texture;

        //Texture is valid?
        if (mTex != null)
        {
            //Apply the texture.
            var sprite = GetComponent<tk2dSpriteFromTexture>();

            sprite.texture = mTex;
            sprite.spriteCollectionSize.pixelsPerMeter = SceneManager.instance.mainCamera.ZoomFactor; 
            sprite.Create(
                sprite.spriteCollectionSize,
                sprite.texture,
                sprite.anchor
            );

            var spriteGo = GetComponent<tk2dSprite>();
            if (spriteGo != null)
            {
                // Scale is target size over texture pixels, e.g. size (200, 100) on a 400×400
                // texture gives (0.5, 0.25).
                float xScale = size.x / mTex.width;
                float yScale = size.y / mTex.height;
                spriteGo.scale = new Vector3(xScale, yScale, 1);
            }
        }

        //Clear up.
        www.Dispose();
    }

    void OnDestroy()
    {
        // Only the downloaded texture is destroyed; defaultImage is never assigned to mTex.
        if (mTex != null)
        {
            Destroy(mTex);
        }
    }
}

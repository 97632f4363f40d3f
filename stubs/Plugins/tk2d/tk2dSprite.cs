// Stand-in for 2D Toolkit 2: sprites, sprite collections and definitions, tk2dSpriteFromTexture (state only; a sprite's mesh is
// the four corners of its bounds).
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class tk2dSpriteDefinition
{
	public string name = "";
	// Local bounds: centred on the sprite's origin, this size in world units.
	public Vector3 boundsSize = new Vector3(100f, 100f, 0f);

	public Bounds GetBounds() { return new Bounds(Vector3.zero, boundsSize); }
}

// Without the built collection data every sprite name is taken as present: a definition is added on first use.
public class tk2dSpriteCollectionData : MonoBehaviour
{
	public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

	public int Count { get { return spriteDefinitions.Count; } }

	public int GetSpriteIdByName(string name)
	{
		if (name == null) return -1;
		int i = spriteDefinitions.FindIndex(d => d.name == name);
		if (i >= 0) return i;
		spriteDefinitions.Add(new tk2dSpriteDefinition { name = name });
		return spriteDefinitions.Count - 1;
	}
}

public class tk2dSpriteCollectionSize
{
	public float pixelsPerMeter = 1f;
}

public abstract class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { MiddleCenter }

	tk2dSpriteCollectionData mCollection;
	[SerializeField] tk2dSpriteDefinition mDefinition = new tk2dSpriteDefinition();
	[SerializeField] Color mColor = Color.white;
	[SerializeField] Vector3 mScale = Vector3.one;
	[SerializeField] int mSortingOrder;

	// A property, so the engine's scene set-up leaves it empty.
	public tk2dSpriteCollectionData Collection { get { return mCollection; } set { mCollection = value; } }
	public Color color { get { return mColor; } set { mColor = value; } }
	public Vector3 scale { get { return mScale; } set { mScale = value; } }
	public int SortingOrder { get { return mSortingOrder; } set { mSortingOrder = value; } }

	public bool FlipX
	{
		get { return mScale.x < 0f; }
		set { mScale.x = value ? -Mathf.Abs(mScale.x) : Mathf.Abs(mScale.x); }
	}

	public bool FlipY
	{
		get { return mScale.y < 0f; }
		set { mScale.y = value ? -Mathf.Abs(mScale.y) : Mathf.Abs(mScale.y); }
	}

	public tk2dSpriteDefinition CurrentSprite { get { return mDefinition; } }

	public void SetSprite(int newSpriteId)
	{
		if (mCollection != null && newSpriteId >= 0 && newSpriteId < mCollection.Count)
			mDefinition = mCollection.spriteDefinitions[newSpriteId];
	}

	public bool SetSprite(string spriteName)
	{
		if (mCollection == null)
		{
			mDefinition = new tk2dSpriteDefinition { name = spriteName };
			return true;
		}
		int id = mCollection.GetSpriteIdByName(spriteName);
		if (id < 0) return false;
		SetSprite(id);
		return true;
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		mCollection = newCollection;
		return SetSprite(spriteName);
	}

	// Used by tk2dSpriteFromTexture: a sprite made from a texture outside any collection.
	internal void SetDefinition(tk2dSpriteDefinition def)
	{
		mCollection = null;
		mDefinition = def;
	}

	// The current sprite's bounds, scaled.
	public Bounds GetBounds()
	{
		Vector3 s = Vector3.Scale(mDefinition.boundsSize, mScale);
		return new Bounds(Vector3.zero, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
	}

	public void MakePixelPerfect()
	{
		mScale = new Vector3(FlipX ? -1f : 1f, FlipY ? -1f : 1f, 1f);
	}

	protected virtual void Awake() { ForceBuild(); }

	// Builds the sprite's quad into the MeshFilter on its object.
	public void ForceBuild()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter == null) return;
		Bounds b = GetBounds();
		filter.mesh.vertices = new[] { new Vector3(b.min.x, b.min.y), new Vector3(b.max.x, b.min.y), new Vector3(b.min.x, b.max.y), new Vector3(b.max.x, b.max.y) };
	}
}

public class tk2dSprite : tk2dBaseSprite
{
	public static tk2dSprite AddComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, string spriteName)
	{
		tk2dSprite sprite = go.AddComponent<tk2dSprite>();
		sprite.SetSprite(spriteCollection, spriteName);
		return sprite;
	}
}

// Builds a one-sprite definition from a texture: size in pixels over pixelsPerMeter, centred on the object (the only anchor used).
public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;
	public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;

	public void Create(tk2dSpriteCollectionSize spriteCollectionSize, Texture texture, tk2dBaseSprite.Anchor anchor)
	{
		this.spriteCollectionSize = spriteCollectionSize;
		this.texture = texture;
		this.anchor = anchor;
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite == null) sprite = gameObject.AddComponent<tk2dSprite>();
		float ppm = spriteCollectionSize != null && spriteCollectionSize.pixelsPerMeter > 0f ? spriteCollectionSize.pixelsPerMeter : 1f;
		Vector3 size = texture != null ? new Vector3(texture.width / ppm, texture.height / ppm, 0f) : Vector3.zero;
		sprite.SetDefinition(new tk2dSpriteDefinition { name = texture != null ? texture.name : "", boundsSize = size });
	}
}

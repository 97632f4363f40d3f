// Stand-in for uniSWF: pumpkin.display (MovieClip, DisplayObject, MovieClipBehaviour), pumpkin.swf (resource loaders), pumpkin.events (nothing used).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace pumpkin.swf
{
	public interface IResourceLoader
	{
		// The text of an asset ("<file>.swf.bytes"), or null.
		string loadText(string assetName);
	}

	public class BuiltinResourceLoader : IResourceLoader
	{
		public List<AssetBundle> bundles = new List<AssetBundle>();

		public void addAssetBundle(AssetBundle bundle)
		{
			if (bundle != null && !bundles.Contains(bundle)) bundles.Add(bundle);
		}

		public void removeAssetBundle(AssetBundle bundle) { bundles.Remove(bundle); }

		public string loadText(string assetName)
		{
			foreach (AssetBundle b in bundles)
			{
				if (b == null || !b.Contains(assetName)) continue;
				TextAsset t = b.LoadAsset(assetName, typeof(TextAsset)) as TextAsset;
				if (t != null) return t.text;
			}
			return null;
		}
	}

	public static class MovieClipPlayer
	{
		public static IResourceLoader rootResourceLoader = new BuiltinResourceLoader();
	}
}

namespace pumpkin.events
{
	internal static class EventsPlaceholder { }
}

namespace pumpkin.display
{
	public class DisplayObject
	{
		public string name = "";
		public float x;
		public float y;
		public float width;
		public float height;
	}

	public class DisplayObjectContainer : DisplayObject
	{
		readonly List<DisplayObject> mChildren = new List<DisplayObject>();

		public int numChildren { get { return mChildren.Count; } }

		public DisplayObject getChildAt(int index) { return mChildren[index]; }

		public DisplayObject addChild(DisplayObject child)
		{
			mChildren.Add(child);
			return child;
		}
	}

	public class MovieClip : DisplayObjectContainer
	{
		// Built from a symbol description, { "width", "height", "children": [ { "name", "x", "y" } ] }.
		public static MovieClip FromJson(JObject symbol)
		{
			MovieClip mc = new MovieClip();
			if (symbol == null) return mc;
			mc.width = (float?)symbol["width"] ?? 0f;
			mc.height = (float?)symbol["height"] ?? 0f;
			if (symbol["children"] is JArray children)
			{
				foreach (JToken c in children)
				{
					mc.addChild(new DisplayObject
					{
						name = (string)c["name"] ?? "",
						x = (float?)c["x"] ?? 0f,
						y = (float?)c["y"] ?? 0f,
						width = (float?)c["width"] ?? 0f,
						height = (float?)c["height"] ?? 0f,
					});
				}
			}
			return mc;
		}
	}

	// Shows one symbol of a SWF. The SWF is looked up as "<file>.swf.bytes" in the root loader; its text, when it is
	// JSON of the form { "<symbol>": { ...see MovieClip.FromJson... } }, gives the clip's size and children.
	// Otherwise the clip is empty (size 0).
	public class MovieClipBehaviour : MonoBehaviour
	{
		public MovieClip movieClip;

		protected virtual void Awake()
		{
			if (GetComponent<Renderer>() == null) gameObject.AddComponent<MeshRenderer>();
		}

		// symbolPath is "<file>.swf:<symbol>".
		public void loadMovieClip(string symbolPath)
		{
			string file = symbolPath, symbol = "";
			int colon = symbolPath.LastIndexOf(':');
			if (colon >= 0)
			{
				file = symbolPath.Substring(0, colon);
				symbol = symbolPath.Substring(colon + 1);
			}
			JObject desc = null;
			pumpkin.swf.IResourceLoader loader = pumpkin.swf.MovieClipPlayer.rootResourceLoader;
			string text = loader != null ? loader.loadText(file + ".bytes") : null;
			if (!string.IsNullOrEmpty(text))
			{
				try { desc = JObject.Parse(text)[symbol] as JObject; }
				catch (Newtonsoft.Json.JsonReaderException) { desc = null; }
			}
			movieClip = MovieClip.FromJson(desc);
			movieClip.name = symbol;
		}

		public void setFps(int fps)
		{
		}
	}
}

/*
 * Caches downloaded asset bundles by url plus version and loads named assets from them through a
 * callback coroutine. DownloadAssetBundle uses a stored bundle when it has one and the name has no
 * excluded prefix. Otherwise it downloads through the Unity cache and registers the result with
 * the swf loader. On a failed download with no stored bundle it flags the error and shows the
 * tales screen. A small file under persistent data records the last loaded DLC index, and LoadDLC
 * writes it after a download succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using pumpkin.swf;

public class DLCManager
{
	/// <summary>
	/// Set to true when a download fails and no stored bundle can stand in.
	/// </summary>
	public static bool hasErrorDownloadBundle = false;

	private class AssetBundleReference
	{
		public AssetBundle assetBundle = null;
		public int version;
		public string url;

		public AssetBundleReference(string urlIn, int VersioIn)
		{
			url = urlIn;
			version = VersioIn;
		}
	};

	/// <summary>
	/// Keyed by url followed by the version number, for example "a/b" with version 3 gives "a/b3".
	/// </summary>
	private static Dictionary<string, AssetBundleReference> assetBundleRefs = new Dictionary<string, AssetBundleReference>();

	/// <summary>
	/// Names holding any of these parts are always downloaded again rather than taken from the
	/// stored bundle.
	/// </summary>
	private readonly static List<string> excludedSpritePrefix = new List<string>() { "char_", "levelBG_", "top", "back" };

	public static AssetBundle GetAssetBundle(string url, int version)
	{
		string keyName = url + version.ToString();

		AssetBundleReference assetBundleRef;
		if (assetBundleRefs.TryGetValue(keyName, out assetBundleRef))
		{
			return assetBundleRef.assetBundle;
		}
		else
			return null;
	}

	public static IEnumerator DownloadAssetBundle(string url, int version, string name, System.Action<UnityEngine.Object> callback)
	{
		while (!Caching.ready)
		{
			Debug.Log("Caching not ready");
			yield return null;
		}

		UnityEngine.Object result = null;

		SceneManager.instance.ShowSplash();

		string keyName = url + version.ToString();
		// An already-stored key skips the download only when the name holds none of the excluded
		// prefixes; the asset is then loaded from the stored bundle.
		if (assetBundleRefs.ContainsKey(keyName) && !EntryBundle(name, excludedSpritePrefix))
		{
			Debug.Log("Asset bundle already contain key");
			// Assets are stored under the requested name with ".bytes" appended.
			AssetBundleRequest request = assetBundleRefs[keyName].assetBundle.LoadAssetAsync(name + ".bytes", typeof(UnityEngine.Object));
			yield return request;
			callback(request.asset);
		}
		else
		{
			using (WWW www = WWW.LoadFromCacheOrDownload(url, version))
			{
				yield return www;
				if (www.error != null)
				{
					Debug.LogWarning("LOAD CACHE WARNING: " + www.error);
					//now try to load assets from loaded bundles
					if (assetBundleRefs.ContainsKey(keyName))
					{
						AssetBundleReference bundleRef = assetBundleRefs[keyName];
						// This fallback loads the bare name, without ".bytes".
						AssetBundleRequest request = bundleRef.assetBundle.LoadAssetAsync(name, typeof(UnityEngine.Object));
						yield return request;
						result = request.asset;
					}
					else
					{
						hasErrorDownloadBundle = true;
						SceneManager.instance.ShowTales();
						// The callback below still runs, with a null result.
						yield return null;
					}
				}
				else
				{
					//now try to load internal swfs
					BuiltinResourceLoader loader = MovieClipPlayer.rootResourceLoader as BuiltinResourceLoader;
					// Registering with the swf loader lets IsSwfAvailableInBundles and the movie
					// clip player find this bundle's contents.
					loader.addAssetBundle(www.assetBundle);
					//store downloaded bundle for future loading
					AssetBundleReference bundleRef = new AssetBundleReference(url, version);
					bundleRef.assetBundle = www.assetBundle;
					assetBundleRefs.Add(keyName, bundleRef);
					AssetBundleRequest request = bundleRef.assetBundle.LoadAssetAsync(name + ".bytes", typeof(UnityEngine.Object));
					yield return request;
					Debug.Log("request.asset name: " + request.asset.name);
					result = request.asset;
				}
			}
			// Every path through this branch reaches the callback, with null when nothing was
			// loaded.
			callback(result);
		}
	}

	/// <summary>
	/// Does nothing if no bundle is stored under url+version. The default version 0 only matches
	/// bundles stored with version 0.
	/// </summary>
	public static void UnloadAssetBundle(string url, int version = 0, bool unloadAllObjects = true)
	{
        BuiltinResourceLoader loader = MovieClipPlayer.rootResourceLoader as BuiltinResourceLoader;

		string keyName = url + version.ToString();

		AssetBundleReference assetBundleRef;
		if (assetBundleRefs.TryGetValue(keyName, out assetBundleRef))
		{
			loader.removeAssetBundle(assetBundleRef.assetBundle);
			assetBundleRef.assetBundle.Unload(unloadAllObjects);
			assetBundleRef.assetBundle = null;
			assetBundleRefs.Remove(keyName);
		}
	}

	/// <summary>
	/// Detaches every bundle the loader lists, walking from the last index down. The
	/// assetBundleRefs entries and the bundles themselves are left as they are.
	/// </summary>
	public static void UnloadAllAssets ()
	{
		BuiltinResourceLoader loader = MovieClipPlayer.rootResourceLoader as BuiltinResourceLoader;

		for (int i = loader.bundles.Count - 1; i >= 0; i--)
		{
			loader.removeAssetBundle(loader.bundles[i]);
		}
	}

	public static bool IsSwfAvailableInBundles (string animName)
	{
		BuiltinResourceLoader loader = MovieClipPlayer.rootResourceLoader as BuiltinResourceLoader;

		if (loader != null)
		{
			foreach (AssetBundle currentBundle in loader.bundles)
			{
				if (currentBundle.Contains(animName + ".bytes"))
				{
					return true;
				}
			}    
		}
		return false;
	}

	/// <summary>
	/// Matches anywhere in the name, not only at its start: "char_fox" matches, and so does
	/// "background" through "back".
	/// </summary>
	private static bool EntryBundle(string bundleItemName, List<string> excludedPrefix)
	{
		bool contains = false;

		foreach (string forbiddenWord in excludedPrefix)
		{
			if(bundleItemName.Contains(forbiddenWord))
			{
				contains = true;
				return contains;
			}
			contains = false;
		}
		
		return contains;
	}
	
	private static string GetFilePath()
	{
		string path = FileManager.GetPersistentDataPath() + "/UserData/BundleData";
		return path;
	}

	/// <summary>
	/// Gets the last loaded DLC from file.
	/// </summary>
	/// <returns>The last loaded DLC.</returns>
	public static int GetLastLoadedDLC()
	{
		// A missing file is first created holding 2, so the first read returns 2. Non-numeric
		// content makes Convert.ToInt32 throw.
		string filePath = GetFilePath();
		if (!FileManager.GetFileExists(filePath))
		{
			WriteLastLoadedDLC(2);
		}
		string fileContent = FileManager.GetFileContents(filePath);
		int convertedFileContent = Convert.ToInt32(fileContent);
		return convertedFileContent;
	}

	/// <summary>
	/// Writes the last load DLC.
	/// </summary>
	/// <param name="index">Index.</param>
	public static void WriteLastLoadedDLC (int index)
	{
		string filePath = GetFilePath();
		
		try
		{
			// CreateFile throws when the file already exists; swallowing that turns this into an
			// overwrite of the contents.
			FileManager.CreateFile (filePath);
		}
		catch (Exception)
		{}
		
		FileManager.SetFileContents (filePath, index.ToString ());
	}

	/// <summary>
	/// Waits for the Unity cache, downloads with version 0 and the bundle's CRC, and records
	/// bundle.zoneID only if no error was thrown. uint.Parse throws on a non-numeric crc.
	/// </summary>
	public static IEnumerator LoadDLC(BundleLibItem bundle, Action<float> OnProgress = null)
	{
		string url = bundle.url;
		while (!Caching.ready)
			yield return null;
		
		using(WWW www = WWW.LoadFromCacheOrDownload(url, 0, uint.Parse(bundle.crc)))
		{
			// Progress is reported once before the download finishes, and 1.0 is reported after
			// it.
			if (OnProgress != null)
				OnProgress(www.progress);
			yield return www;
			
			if(www.error != null)
			{
				throw new Exception(www.error);
			}
		}
		
		if (OnProgress != null)
			OnProgress(1.0f);
		
		WriteLastLoadedDLC(bundle.zoneID);
	}
}

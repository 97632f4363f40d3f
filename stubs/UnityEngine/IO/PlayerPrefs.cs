// Stand-in for Unity's PlayerPrefs: a JSON file in Application.persistentDataPath, read on first use, written by Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static string FilePath => Path.Combine(Engine.DataPath, "PlayerPrefs.json");

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var p in JObject.Parse(File.ReadAllText(FilePath)))
						prefs[p.Key] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value : (string)p.Value;
				return prefs;
			}
		}

		internal static void DropCache() => prefs = null;

		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static void SetString(string key, string value) => Prefs[key] = value ?? "";
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static void SetInt(string key, int value) => Prefs[key] = value;
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void DeleteKey(string key) => Prefs.Remove(key);

		/// <summary>
		/// Only this call writes the file; Unity also saves the prefs when the application quits.
		/// </summary>
		public static void Save()
		{
			var o = new JObject();
			foreach (var p in Prefs) o[p.Key] = JToken.FromObject(p.Value);
			Directory.CreateDirectory(Engine.DataPath);
			string tmp = FilePath + ".tmp";
			File.WriteAllText(tmp, o.ToString());
			File.Move(tmp, FilePath, true);
		}
	}
}

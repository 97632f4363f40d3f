using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Garmerel.Native.Crossplatform
{
	/// <summary>
	/// The device id that the studio's apps share, kept in "/Garmerel/FairyTale_100.id" under the
	/// persistent data path. Callbacks queued while the id is being made run once it is ready.
	/// </summary>
	public static class SharedPrefs
	{
		private const string DIR = "/Garmerel";
		private const string FILE = "FairyTale_100.id";

		private static readonly List<Action> _callbacks = new List<Action>();

		public static string UniqueId { get; set; }

		/// <summary>
		/// True while the id is being made.
		/// </summary>
		public static bool isInvoked { get; private set; }

		/// <summary>
		/// True when this run made a new id, none being stored before.
		/// </summary>
		public static bool isFirstGeneration { get; set; }

		/// <summary>
		/// Reads the stored id, or makes and stores a new one; onReady runs also when the id is
		/// already known.
		/// </summary>
		public static void GenerateUniqueId(string seed, Action onReady)
		{
			AddCallback(onReady);
			if (isInvoked)
				return;

			if (string.IsNullOrEmpty(UniqueId))
			{
				isInvoked = true;
				string path = Application.persistentDataPath + DIR + "/" + FILE;
				if (File.Exists(path))
				{
					UniqueId = File.ReadAllText(path);
				}
				else
				{
					UniqueId = seed + Guid.NewGuid().ToString("N");
					isFirstGeneration = true;
					Save(DIR, FILE, UniqueId);
				}
				isInvoked = false;
			}

			Action[] callbacks = _callbacks.ToArray();
			_callbacks.Clear();
			foreach (Action callback in callbacks)
			{
				if (callback != null)
					callback();
			}
		}

		public static void AddCallback(Action callback)
		{
			_callbacks.Add(callback);
		}

		/// <summary>
		/// Writes value to the file under the persistent data path; dir starts with "/".
		/// </summary>
		public static void Save(string dir, string file, string value)
		{
			Directory.CreateDirectory(Application.persistentDataPath + dir);
			File.WriteAllText(Application.persistentDataPath + dir + "/" + file, value);
		}
	}
}

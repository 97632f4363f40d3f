// Stands in for the game's backend server: the library file it hands out (lib_url) and the parts of it the server
// itself reads (levels and their star points, daily bonus packs, virality gifts, Controls.viralityLifetime).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed class LevelInfo
	{
		public int Id, DotId;
		public bool Usual, Quest;
		public int[] Grading = new int[0];
	}

	public sealed class GameLibrary
	{
		public string Path;
		public byte[] Bytes;
		public string Md5 = new string('0', 32);
		public string Id = "1";
		public List<LevelInfo> Levels = new List<LevelInfo>();
		private JObject root = new JObject();

		/// <summary>src/Data/library.json, looked for upwards from the current folder and from the program's folder.</summary>
		public static string FindDefault()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = System.IO.Path.Combine(dir.FullName, "src", "Data", "library.json");
					if (File.Exists(candidate))
						return candidate;
				}
			}
			return null;
		}

		public static GameLibrary Open(string path)
		{
			var lib = new GameLibrary { Path = path };
			if (path == null || !File.Exists(path))
			{
				Console.Error.WriteLine("GameServer: no library file" + (path == null ? string.Empty : " at " + path));
				return lib;
			}
			lib.Bytes = File.ReadAllBytes(path);
			lib.Md5 = Convert.ToHexString(MD5.HashData(lib.Bytes)).ToLowerInvariant();
			lib.root = JObject.Parse(System.Text.Encoding.UTF8.GetString(lib.Bytes));
			JToken version = lib.root["version"] ?? lib.root["id"];
			if (version != null && version.Type == JTokenType.Integer)
				lib.Id = version.ToString();
			foreach (JObject o in lib.Items("levels"))
			{
				var level = new LevelInfo
				{
					Id = (int)o["id"],
					DotId = (int?)o["dot_id"] ?? 0,
					Usual = (string)o["type"] == "usual",
					Quest = (bool?)o["is_quest"] ?? false,
				};
				level.Grading = new[] { "grading_points1", "grading_points2", "grading_points3" }.Where(k => o[k] != null).Select(k => (int)o[k]).ToArray();
				lib.Levels.Add(level);
			}
			return lib;
		}

		/// <summary>The entries of a library section (an array; LibraryManager reads the same keys).</summary>
		public List<JObject> Items(string name)
		{
			return (root[name] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
		}

		public LevelInfo Level(int id)
		{
			return Levels.FirstOrDefault(l => l.Id == id);
		}

		/// <summary>Stars for a score: how many of the level's grading points it reaches.</summary>
		public int Stars(int levelId, int score)
		{
			LevelInfo level = Level(levelId);
			return level == null || score <= 0 ? 0 : level.Grading.Count(g => score >= g);
		}

		/// <summary>The level a player stands on: the usual level after the furthest one passed (by dot id).</summary>
		public int CurrentLevel(IEnumerable<int> passed)
		{
			List<LevelInfo> usual = Levels.Where(l => l.Usual).OrderBy(l => l.DotId).ToList();
			if (usual.Count == 0)
				return 1;
			LevelInfo last = usual.Where(l => passed.Contains(l.Id)).LastOrDefault();
			if (last == null)
				return usual[0].Id;
			return (usual.FirstOrDefault(l => l.DotId > last.DotId) ?? last).Id;
		}

		/// <summary>Levels daily tasks are drawn from: the usual levels marked as quest, else every usual level.</summary>
		public List<LevelInfo> QuestLevels()
		{
			List<LevelInfo> quest = Levels.Where(l => l.Usual && l.Quest).ToList();
			return quest.Count > 0 ? quest : Levels.Where(l => l.Usual).ToList();
		}

		/// <summary>The daily bonus pack id for a day of the week (1 = Monday): the library's packs in turn.</summary>
		public int? DailyBonusDrop(int day)
		{
			List<JObject> packs = Items("daily_bonus");
			if (packs.Count == 0)
				return null;
			return (int)packs[(day - 1) % packs.Count]["id"];
		}

		public JObject Virality(int id)
		{
			return Items("virality").FirstOrDefault(v => (int?)v["id"] == id);
		}

		public JObject ViralityOfType(int type)
		{
			return Items("virality").FirstOrDefault(v => (int?)v["type"] == type);
		}

		/// <summary>Controls.viralityLifetime in seconds (0: gifts do not expire).</summary>
		public int ViralityLifetime
		{
			get { return (int?)root["controls"]?["viralityLifetime"] ?? 0; }
		}
	}
}

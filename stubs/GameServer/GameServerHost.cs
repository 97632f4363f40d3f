// Stands in for the game's backend server: the HTTP side on 127.0.0.1. The engine stand-in sends requests for
// *.example hosts here (GAME_SERVER + original path and query, header X-Original-Host); this routes them:
// game.php (TALTETRA requests and IxbeTro's usage logs), billing_mobile.php, mobile_billing_offer.php, elastic.php,
// ping.txt / ping.php, the library file at /lib/lib_<id>_<lang>_<md5>.json, and other files from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed class ReceivedRequest
	{
		public string Path;
		public Dictionary<string, string> Fields;   // query and form fields
		public string Reply;
	}

	public sealed class GameServerHost : IDisposable
	{
		private readonly HttpListener listener;
		private readonly Thread thread;
		private readonly GameApi api;
		private readonly List<ReceivedRequest> received = new List<ReceivedRequest>();

		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port; } }
		/// <summary>The app version the server requires (mobile_settings get_app_version); "0" forces no update.</summary>
		public string RequiredVersion { get { return api.RequiredVersion; } set { api.RequiredVersion = value; } }
		/// <summary>Folder from which other GET paths (e.g. map bundles) are served; missing files answer 404:
		/// the CDN files that ship with the stand-in (stubs/GameServer/Files, copied beside the program).</summary>
		private static readonly string FilesDir = System.IO.Path.Combine(AppContext.BaseDirectory, "GameServerFiles");
		public string LibraryPath { get { return api.Library.Path; } }
		/// <summary>The ad mediators the sync reply hands out (data.ads); from the library's "ads" section if it has one.</summary>
		public JArray Ads { get { lock (api) return (JArray)api.AdConfig.DeepClone(); } set { lock (api) api.AdConfig = value ?? new JArray(); } }

		private GameServerHost(HttpListener listener, int port, GameApi api)
		{
			this.listener = listener;
			this.api = api;
			Port = port;
			thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
			thread.Start();
		}

		/// <summary>Starts the server on 127.0.0.1:port (0 = a free port), with src/Data/library.json found by walking up
		/// from the current folder and the program's folder; the store stays in memory.</summary>
		public static GameServerHost Start(int port = 0)
		{
			var api = new GameApi(GameLibrary.Open(GameLibrary.FindDefault()), new GameStore());
			for (int attempt = 0; ; attempt++)
			{
				int p = port != 0 ? port : FreePort();
				var l = new HttpListener();
				l.Prefixes.Add("http://127.0.0.1:" + p + "/");
				l.Prefixes.Add("http://localhost:" + p + "/");
				try
				{
					l.Start();
					return new GameServerHost(l, p, api);
				}
				catch (HttpListenerException) when (port == 0 && attempt < 10)
				{
					l.Close();
				}
			}
		}

		private static int FreePort()
		{
			var t = new TcpListener(IPAddress.Loopback, 0);
			t.Start();
			int p = ((IPEndPoint)t.LocalEndpoint).Port;
			t.Stop();
			return p;
		}

		/// <summary>Requests received so far, oldest first (a copy).</summary>
		public List<ReceivedRequest> ReceivedRequests
		{
			get { lock (received) return received.ToList(); }
		}

		/// <summary>The stored record of a player (platform fb/vk/ok/local and social or device id) as JSON, or null.</summary>
		public JObject GetUser(string platform, string platformId)
		{
			lock (api)
			{
				StoredUser user = api.Store.Find(platform, platformId);
				return user == null ? null : JObject.FromObject(user);
			}
		}

		private void Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("GameServer: " + e);
					try
					{
						Answer(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
					}
					catch (Exception) { }
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string host = request.Headers["X-Original-Host"] ?? request.Url.Host;
			string path = request.Url.AbsolutePath;
			byte[] body;
			using (var ms = new MemoryStream())
			{
				request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			Dictionary<string, string> fields = ParseFields(request, body);
			string name = path.Substring(path.LastIndexOf('/') + 1);
			string reply = null;
			byte[] file = null;
			string type = "application/json";
			lock (api)
			{
				switch (name)
				{
				case "game.php":
					reply = api.Handle(host, request.Url.GetLeftPart(UriPartial.Authority), fields);
					break;
				case "billing_mobile.php":
					reply = api.Billing();
					break;
				case "mobile_billing_offer.php":
				case "elastic.php":
					reply = api.StoreLog();
					break;
				case "ping.txt":
					reply = "ok";
					type = "text/plain";
					break;
				case "ping.php":
					reply = "OK";
					type = "text/plain";
					break;
				default:
					if (path.StartsWith("/lib/") && Regex.IsMatch(name, @"^lib_[0-9]+_[a-z]*_[0-9a-f]{32}\.json$") && api.Library.Bytes != null)
						file = api.Library.Bytes;
					else
						file = ReadFile(path);
					type = "application/octet-stream";
					break;
				}
			}
			lock (received)
				received.Add(new ReceivedRequest { Path = path, Fields = fields, Reply = reply });
			if (reply != null)
				Answer(context.Response, 200, type, Encoding.UTF8.GetBytes(reply));
			else if (file != null)
				Answer(context.Response, 200, type, file);
			else
				Answer(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
		}

		private byte[] ReadFile(string path)
		{
			string root = System.IO.Path.GetFullPath(FilesDir);
			string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, Uri.UnescapeDataString(path).TrimStart('/')));
			if (!full.StartsWith(root + System.IO.Path.DirectorySeparatorChar))
				return null;
			if (Directory.Exists(full))
				return Zip(full);
			return File.Exists(full) ? File.ReadAllBytes(full) : null;
		}

		// A folder is served as a zip of its files: an asset bundle (e.g. a map zone's map_<zone>.swf.bytes).
		private static byte[] Zip(string dir)
		{
			var ms = new MemoryStream();
			using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
				foreach (string f in Directory.GetFiles(dir))
					using (Stream e = zip.CreateEntry(System.IO.Path.GetFileName(f)).Open())
					using (Stream src = File.OpenRead(f))
						src.CopyTo(e);
			return ms.ToArray();
		}

		private static void Answer(HttpListenerResponse response, int status, string type, byte[] bytes)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.OutputStream.Close();
		}

		/// <summary>Query fields, then the url-encoded body (what WWWForm sends).</summary>
		private static Dictionary<string, string> ParseFields(HttpListenerRequest request, byte[] body)
		{
			var fields = new Dictionary<string, string>();
			ParseUrlEncoded(request.Url.Query.TrimStart('?'), fields);
			ParseUrlEncoded(Encoding.UTF8.GetString(body), fields);
			return fields;
		}

		private static void ParseUrlEncoded(string text, Dictionary<string, string> fields)
		{
			foreach (string pair in text.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				fields[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
		}

		public void Dispose()
		{
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (Exception) { }
			thread.Join(2000);
		}
	}
}

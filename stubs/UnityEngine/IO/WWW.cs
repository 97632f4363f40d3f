// Stand-in for Unity's WWW, WWWForm and Caching: real HTTP on the thread pool; hosts *.example go to the GAME_SERVER setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
		public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
	}

	public static class Caching
	{
		public static bool ready => true;
	}

	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] data;
		string err;
		AssetBundle bundle;

		public WWW(string url) : this(url, null, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers, null) { }

		WWW(string url, byte[] postData, Dictionary<string, string> headers, string cacheFile)
		{
			this.url = url;
			Interlocked.Increment(ref Engine.wwwInFlight);
			Task.Run(() => Fetch(postData, headers, cacheFile));
		}

		WWW(string url, byte[] cached) { this.url = url; data = cached; done = true; }

		async Task Fetch(byte[] postData, Dictionary<string, string> headers, string cacheFile)
		{
			try
			{
				var u = new Uri(url);
				var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, u);
				if (u.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
				{
					string server = Environment.GetEnvironmentVariable("GAME_SERVER");
					if (string.IsNullOrEmpty(server)) throw new HttpRequestException("Cannot resolve destination host");
					req.RequestUri = new Uri(server.TrimEnd('/') + u.PathAndQuery);
					req.Headers.TryAddWithoutValidation("X-Original-Host", u.Host);
				}
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage resp = await http.SendAsync(req, cancel.Token))
				{
					data = await resp.Content.ReadAsByteArrayAsync();
					if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					else if (cacheFile != null)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
						File.WriteAllBytes(cacheFile, data);
					}
				}
			}
			catch (Exception e) { err = e is TaskCanceledException ? "Request timeout" : e.Message; }
			finally
			{
				done = true;
				Interlocked.Decrement(ref Engine.wwwInFlight);
			}
		}

		public string url { get; }
		public bool isDone => done;
		/// <summary>
		/// Jumps from 0 to 1 when the request ends, whereas Unity reports fractional progress
		/// during the download.
		/// </summary>
		public float progress => done ? 1f : 0f;
		public override bool keepWaiting => !done;
		public string error => done ? err : null;
		public byte[] bytes => done && data != null ? data : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
		public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);
		public AssetBundle assetBundle => done && err == null ? bundle ??= new AssetBundle(data) : null;
		public void Dispose() => cancel.Cancel();

		public static WWW LoadFromCacheOrDownload(string url, int version) => LoadFromCacheOrDownload(url, version, 0);
		// The cache is a folder under persistentDataPath, one file per url and version.
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			string key;
			using (var sha = SHA1.Create())
				key = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url + "\n" + version))).Replace("-", "");
			string file = Path.Combine(Engine.DataPath, "WWWCache", key);
			// The crc argument is never checked, whereas Unity fails a bundle whose CRC does not
			// match a non-zero crc; a cached file yields a WWW that is already done.
			return File.Exists(file) ? new WWW(url, File.ReadAllBytes(file)) : new WWW(url, null, null, file);
		}
	}
}

// Stand-in for Unity's Application, Time, Screen, SystemInfo, Input, LocationService and Debug (values a host or test may set).
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }
	public enum SystemLanguage { English = 10, Russian = 30 }
	public enum DeviceType { Handheld }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum TouchPhase { Began, Moved, Ended, Canceled }
	public enum KeyCode { P = 112, LeftShift = 304, RightControl = 305, LeftControl = 306, LeftAlt = 308 }
	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback registered;
		public static event LogCallback logMessageReceived;

		public static string persistentDataPath { get { Directory.CreateDirectory(Engine.DataPath); return Engine.DataPath; } }
		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
		/// <summary>
		/// Settable here and Android by default; Unity's Application.platform is read-only and
		/// reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		/// <summary>
		/// Settable here; in Unity the version is read-only.
		/// </summary>
		public static string version { get; set; } = "1.0.0";
		public static string identifier { get; set; } = "com.garmerel.fairytale";
		public static string productName { get; set; } = "Game";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static string loadedLevelName => Engine.loadedScene;

		public static void OpenURL(string url)
		{
			// Only records the address and logs it, where Unity hands the address to the system to
			// open.
			Engine.LastOpenedUrl = url;
			Debug.Log("Application.OpenURL: " + url);
		}

		// The network this machine gives the game, read now: reachable (as over Wi-Fi) when the game server setting
		// (GAME_SERVER) takes a TCP connection within 200 ms. The connection is reset at once, leaving no socket waiting.
		public static NetworkReachability internetReachability
		{
			get
			{
				string server = Environment.GetEnvironmentVariable("GAME_SERVER");
				if (string.IsNullOrEmpty(server)) return NetworkReachability.NotReachable;
				var uri = new Uri(server);
				using (var client = new TcpClient { LingerState = new LingerOption(true, 0) })
					try { return client.ConnectAsync(uri.Host, uri.Port).Wait(200) ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
					catch (AggregateException) { return NetworkReachability.NotReachable; }
			}
		}

		// Unity keeps one handler here; a second call replaces the first.
		public static void RegisterLogCallback(LogCallback handler) => registered = handler;
		internal static void ClearLogCallbacks() { registered = null; logMessageReceived = null; }

		public static void LoadLevel(string name) => Engine.LoadLevel(name);
		public static AsyncOperation LoadLevelAsync(string name) => Engine.LoadLevelAsync(name);

		[ThreadStatic] static bool logging;
		internal static void Log(string condition, string stackTrace, LogType type)
		{
			if (logging) return;
			logging = true;
			try
			{
				registered?.Invoke(condition, stackTrace, type);
				logMessageReceived?.Invoke(condition, stackTrace, type);
			}
			catch (Exception e) { Console.Error.WriteLine("Exception in a log callback: " + e); }
			finally { logging = false; }
		}
	}

	public static class Time
	{
		static double t, real;
		public static float time => (float)t;
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup => (float)real;
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// Time moves only when the host calls this, where Unity advances it each frame by itself;
		/// a 0.02 step at timeScale 0.5 adds 0.01 to time and 0.02 to realtimeSinceStartup.
		/// </summary>
		internal static void Advance(float step)
		{
			deltaTime = step * timeScale;
			t += deltaTime;
			real += step;
		}
		internal static void Reset() { t = real = 0; deltaTime = 0; timeScale = 1; }
	}

	public static class Screen
	{
		/// <summary>
		/// Settable here, with a fixed 720 by 1280 default; Unity's width and height are read-only
		/// and report the real display.
		/// </summary>
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
		public static float dpi { get; set; } = 320;
		// Setting AutoRotation lets the device turn the screen: it reads as the way the device is held (unchanged here).
		static ScreenOrientation held = ScreenOrientation.Portrait;
		public static ScreenOrientation orientation { get => held; set { if (value != ScreenOrientation.AutoRotation) held = value; } }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "Stand-in Phone";
		public static string deviceName { get; set; } = "stand-in";
		public static string operatingSystem { get; set; } = "Android OS 8.0.0 / API-26";
		public static int systemMemorySize { get; set; } = 2048;
		public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
		// Stable for one data folder, as a device's id is for one install.
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (var sha = SHA1.Create())
					return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(Engine.DataPath)))).Replace("-", "").ToLowerInvariant();
			}
		}
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public struct LocationInfo
	{
		public float latitude, longitude;
	}

	// The location service of a device where the user has not enabled it.
	public sealed class LocationService
	{
		public bool isEnabledByUser => false;
		public LocationServiceStatus status { get; private set; } = LocationServiceStatus.Stopped;
		public LocationInfo lastData => default;
		public void Start() { status = LocationServiceStatus.Failed; }
		public void Stop() { status = LocationServiceStatus.Stopped; }
	}

	// Input state a test may set; no keys are ever held.
	public static class Input
	{
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];
		public static Vector3 mousePosition { get; set; }
		/// <summary>
		/// Buttons never read as held or newly pressed here, unlike Unity; only a release set
		/// through ReleaseMouseButton shows.
		/// </summary>
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool GetMouseButtonUp(int button) => button == releasedButton && Engine.Frame == releasedFrame;
		// A test lets go of a mouse button (a finger's tap ends): GetMouseButtonUp answers true for it through the next frame.
		public static void ReleaseMouseButton(int button) { releasedButton = button; releasedFrame = Engine.Frame + 1; }
		static int releasedButton = -1, releasedFrame = -1;
		public static bool GetKeyDown(KeyCode key) => false;
		public static bool GetKeyUp(KeyCode key) => false;
		public static LocationService location { get; } = new LocationService();
	}

	public static class Debug
	{
		/// <summary>
		/// Always true here; Unity gives true only in development builds and the editor.
		/// </summary>
		public static bool isDebugBuild => true;
		public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
		public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
		public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");

		static void Write(LogType type, string text, string stack)
		{
			string line = type == LogType.Log ? text : type + ": " + text;
			if (type == LogType.Exception) line += Environment.NewLine + stack;
			Console.WriteLine(line);
			Application.Log(text, stack, type);
		}
	}
}

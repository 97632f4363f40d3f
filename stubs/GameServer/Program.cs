// Stands in for the game's backend server: the command line.
//   dotnet run --project stubs/GameServer -- --port 5080 [--library <path>] [--data <dir>] [--files <dir>] [--required-version <x.y.z>]
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 5080;
			string library = null, data = null, files = null, version = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
				case "--port": port = int.Parse(args[i + 1]); break;
				case "--library": library = args[i + 1]; break;
				case "--data": data = args[i + 1]; break;
				case "--files": files = args[i + 1]; break;
				case "--required-version": version = args[i + 1]; break;
				default:
					Console.Error.WriteLine("usage: GameServer --port <n> [--library <path>] [--data <dir>] [--files <dir>] [--required-version <x.y.z>]");
					return 2;
				}
			}
			using (GameServerHost host = GameServerHost.Start(port, library, data))
			{
				if (files != null)
					host.FilesDir = files;
				if (version != null)
					host.RequiredVersion = version;
				Console.WriteLine("GameServer listening on " + host.Url + " (library: " + (host.LibraryPath ?? "none") + ", data: " + (data ?? "memory") + ")");
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
				stop.Wait();
			}
			return 0;
		}
	}
}

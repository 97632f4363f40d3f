// Stands in for the game's backend server: the command line.
//   dotnet run --project stubs/GameServer -- --port 5080   (0: a free port)
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 5080;
			if (args.Length == 2 && args[0] == "--port")
				port = int.Parse(args[1]);
			else if (args.Length != 0)
			{
				Console.Error.WriteLine("usage: GameServer --port <n>");
				return 2;
			}
			using (GameServerHost host = GameServerHost.Start(port))
			{
				Console.WriteLine("GameServer listening on " + host.Url + " (library: " + (host.LibraryPath ?? "none") + ")");
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
				stop.Wait();
			}
			return 0;
		}
	}
}

// Stand-in for the game's server: the command line that starts it (--port N, --data folder).
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8080;
			string data = null;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
				if (args[i] == "--data") data = args[i + 1];
			}
			if (data == null) data = Path.Combine(AppContext.BaseDirectory, "Resources");
			var server = new Server(data);
			server.Start(port);
			Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/ (data: " + Path.GetFullPath(data) + ")");
			var quit = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
			quit.WaitOne();
			server.Stop();
			return 0;
		}
	}
}

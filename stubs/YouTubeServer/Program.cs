// Starts the stand-in for YouTube's upload API and Google's sign-in: YouTubeServer.exe PORT EMAIL [CHANNEL]
using System;
using System.Threading;

namespace YouTubeServerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: YouTubeServer.exe PORT EMAIL [CHANNEL]");
				return 2;
			}

			string channel = args.Length > 2 ? args[2] : null;
			new YouTubeServer(int.Parse(args[0]), args[1], channel).Start();
			Console.WriteLine("YouTube stand-in on http://127.0.0.1:{0}/ for {1}, {2}", args[0], args[1],
				channel == null ? "with no channel yet" : "channel " + channel);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}

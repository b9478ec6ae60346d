// The host stand-in's entry point: the stand-in for Unity loading the first scene and running it.
// Argument: the frame limit (default 3000). Exit code 0 when the boot ended, 2 when the frame limit
// passed first, 1 when the host itself failed.
using System;
using System.IO;

namespace HostStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			try
			{
				int frames = args.Length > 0 ? int.Parse(args[0]) : 3000;
				string folder = Path.Combine(Path.GetTempPath(), "game-host-run");
				if (Directory.Exists(folder)) Directory.Delete(folder, true);
				HostStart.Begin(folder);
				bool ended = HostStart.Run(frames);
				Console.WriteLine("[host] boot ended: " + HostStart.StopReason + "; " + HostStart.Where());
				HostStart.Server.Stop();
				return ended ? 0 : 2;
			}
			catch (Exception e)
			{
				Console.WriteLine("[host] failed: " + e);
				return 1;
			}
		}
	}
}

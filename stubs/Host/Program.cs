// The host stand-in's entry point: the stand-in for Unity loading the first scene and running it.
// Arguments: the frame limit (default 3000), and a script file of device commands (HostDevice); with
// no arguments and standard input redirected, the script is read from standard input. Exit code 0
// when the boot ended (and the script ran through), 2 when the frame limit passed first, 3 when a
// script command failed, 1 when the host itself failed.
using System;
using System.IO;
using System.Linq;

namespace HostStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			try
			{
				int frames = 3000;
				TextReader script = null;
				foreach (var arg in args)
				{
					if (int.TryParse(arg, out int limit)) frames = limit;
					else script = File.OpenText(arg);
				}
				if (args.Length == 0 && Console.IsInputRedirected) script = Console.In;
				// A run folder of this process's own (removed at the end, with the other devices' folders beside it), so runs side by side do not share one.
				string folder = Path.Combine(Path.GetTempPath(), "game-host-run-" + Environment.ProcessId);
				if (Directory.Exists(folder)) Directory.Delete(folder, true);
				HostStart.Begin(folder);
				bool ended = HostStart.Run(frames);
				Console.WriteLine("[host] boot ended: " + HostStart.StopReason + "; " + HostStart.Where());
				bool scriptRan = script == null || HostDevice.RunScript(script);
				HostStart.Server.Stop();
				foreach (var device in HostDevice.Devices.Values.Append(folder).Distinct()) Directory.Delete(device, true);
				return !scriptRan ? 3 : ended ? 0 : 2;
			}
			catch (Exception e)
			{
				Console.WriteLine("[host] failed: " + e);
				return 1;
			}
		}
	}
}

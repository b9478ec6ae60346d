// The job tests' shared start: a program started through the host (HostStart, HostDevice) and led by
// device commands, as a user goes, to My page for a user who has finished the tutorial.
//
//   JobRun.AtMyPage()       boots a new device (its own folder, so a new user) and runs
//                           TutorialScript: the title and its terms popup, the download, story
//                           episode 1, the tutorial battle, episode 2 with the nickname popup (left
//                           empty: the user gets the default name), My page, the gasha, the riders,
//                           the deck, quest select (user/open), back to My page and its login
//                           bonus (the day's animation and reward popup touched away). It returns the
//                           user's uid once My page stands open; JobRun.Uid, JobRun.Folder and
//                           JobRun.Log (the host's log of the run) stay set.
//   JobRun.AtMyPage(device: name)   the same on a new phone of that name (the device command
//                           `device <name>`; the class's first device is main), against the same server.
//   JobRun.Restart()        the device command restart: the program started anew on the same
//                           device (its account, downloads and settings kept), booted to the title.
//   JobRun.Run(command)     one device command (HostDevice.Run), JobRun.Screen() the read-out.
//
// Cost: one boot and one tutorial run for each AtMyPage call (about 25 s: the boot 3 s, the
// tutorial battle 13 s). Call it once per test class: make the class take
// IClassFixture<JobRun.AtMyPageFixture> and let its tests share that program and user (each test
// goes on from the screen the one before left, or back to My page itself); tests of one class run
// one at a time, and the engine stand-in's state is static, so classes never run together.
// The program and the server stay in the process: the server keeps every user made.
using System;
using System.IO;
using System.Linq;
using System.Text;
using HostStandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
	public static class JobRun
	{
		/// <summary>
		/// From the title to My page as a new user, one device command a line; a "# stage:" line names
		/// the step the lines after it take (AtMyPage's callback gets it once the step before is done).
		/// Each wait lets a typed message finish before the tap that goes past it (3 frames a letter).
		/// A "# until shown: text" line runs frames until the screen's read-out shows the text: the
		/// tutorial battle's end, and the gasha's draw, which shows its rider for a second of the
		/// clock (GashaBranchPlayer reads AppTime.Now), not of frames.
		/// </summary>
		public static readonly string[] TutorialScript = {
			"# stage: title",
			"tap TitlePackage.OnTapScreen",
			"# stage: terms",
			"tap TermConfirmPopup.OnClickAgree",
			"wait 30",
			"# stage: download",
			"tap ConfirmPopup.OnClickYesButton",
			"until Adv",
			"# stage: episode 1",
			"wait 120",
			"tap Canvas1_PackageMain/Adv/button",
			"wait 120",
			"tap Canvas1_PackageMain/Adv/button",
			"until Battle",
			"# stage: battle",
			"# until shown: TutorialNavigation",
			"wait 100",
			"tap TutorialNavigation.OnTouchScreen",
			"# until shown: WinPopup",
			"tap WinPopup.OnClickOK",
			"# until shown: BonusPopup",
			"tap BonusPopup.OnClickConfirm",
			"until Adv",
			"# stage: episode 2",
			"wait 120",
			"tap Canvas1_PackageMain/Adv/button",
			"# until shown: TutorialNickNamePopup",
			"# stage: nickname",
			"tap TutorialNickNamePopup.OnClickOK",
			"tap ConfirmPopup.OnClickYesButton",
			"wait 120",
			"tap Canvas1_PackageMain/Adv/button",
			"until MyPage",
			"# stage: my page",
			"# until shown: TutorialNavigation",
			"wait 100",
			"tap TutorialNavigation.OnTouchScreen",
			"until Gasha",
			"# stage: gasha",
			"# until shown: TutorialNavigation",
			"wait 100",
			"tap TutorialNavigation.OnTouchScreen",
			"until GashaPlay",
			"tap GashaPlayPackage.OnClickOverallButton",
			"# until shown: TutorialNavigation",
			"wait 100",
			"tap TutorialNavigation.OnTouchScreen",
			"until MyPage",
			"# stage: riders",
			"# until shown: TutorialNavigation",
			"wait 100",
			"tap TutorialNavigation.OnTouchScreen",
			"until Rider",
			"# until shown: TutorialNavigation",
			"wait 100",
			"tap TutorialNavigation.OnTouchScreen",
			"until RiderDeck",
			"# stage: deck",
			"# until shown: TutorialNavigation",
			"wait 100",
			"tap TutorialNavigation.OnTouchScreen",
			"until QuestSelect",
			"# stage: quest select",
			"# until shown: TutorialNavigation",
			"wait 100",
			"tap TutorialNavigation.OnTouchScreen",
			"wait 100",
			"tap commandButtonObject/button",
			"until MyPage",
			"# stage: login bonus",
			"tap LoginBonusAnimation.OnClickEvent",
			"tap ItemConfirmPopup.OnClickScreen",
		};

		/// <summary>The folder of the device the program runs on.</summary>
		public static string Folder { get { return HostStart.RunFolder; } }
		public static long Uid { get; private set; }
		public static StringBuilder Log { get; private set; }

		/// <summary>A new device (or the new phone of that name: `device <name>`) through the tutorial to My page; the user's uid.</summary>
		public static long AtMyPage(Action<string> atStage = null, string device = null)
		{
			if (device == null) Boot(Path.Combine(Path.GetTempPath(), "job-run-" + Guid.NewGuid().ToString("N")));
			else Run("device " + device);
			Uid = UserData.OwnUser.uid;
			foreach (var line in TutorialScript)
			{
				if (line.StartsWith("# stage: "))
				{
					if (atStage != null) atStage(line.Substring("# stage: ".Length));
					continue;
				}
				if (line.StartsWith("# until shown: "))
				{
					UntilShown(line.Substring("# until shown: ".Length));
					continue;
				}
				Run(line);
			}
			if (atStage != null) atStage("end");
			return Uid;
		}

		/// <summary>The program started anew on the same device, booted to the title.</summary>
		public static void Restart()
		{
			Run("restart");
		}

		/// <summary>A new device: the program started on a new folder, the platform's state forgotten.</summary>
		static void Boot(string folder)
		{
			Log = new StringBuilder();
			var log = Log;
			HostStart.Log = line => { lock (log) log.AppendLine(line); };
			Sollevik.Service.Initialize();
			HostStart.StallFrames = 60;
			HostStart.Begin(folder);
			// After Begin points the app's data at this device's folder.
			Sollevik.SollevikNative.Reset();
			Assert.True(HostStart.Run(3000), "the boot did not end: " + HostStart.Where() + "\n" + LogTail());
			Assert.False(InitializeSequence.Instance.IsError, "the boot erred: " + HostStart.StopReason + "\n" + LogTail());
		}

		/// <summary>One device command; a command that cannot be done fails the test with the log's end.</summary>
		public static string Run(string command)
		{
			try { return HostDevice.Run(command); }
			catch (HostDeviceException e) { throw new Xunit.Sdk.XunitException(e.Message + "\n" + LogTail()); }
		}

		/// <summary>Runs frames, a second of them at a time, until the screen's read-out shows the text.</summary>
		public static void UntilShown(string text, int seconds = 200)
		{
			for (int i = 0; i < seconds && !Screen().Contains(text); i++) Run("wait 60");
			if (!Screen().Contains(text)) throw new Xunit.Sdk.XunitException("not shown after " + seconds + " s: " + text + "\n" + Screen() + "\n" + LogTail());
		}

		/// <summary>How many requests to that path the server answered with that status so far.</summary>
		public static int Requests(string path, int status = 200)
		{
			return HostStart.Server.Requests.Count(r => r.Path == path && r.Status == status);
		}

		public static string Screen()
		{
			return HostDevice.Screen();
		}

		/// <summary>The last lines of the run's log, without the placeholders made.</summary>
		public static string LogTail(int lines = 60)
		{
			var all = Log.ToString().Split('\n').Where(l => !l.StartsWith("[host] placeholder")).ToArray();
			return string.Join("\n", all.Skip(Math.Max(0, all.Length - lines)));
		}

		/// <summary>A test class's program at My page (IClassFixture): AtMyPage once for the class.</summary>
		public class AtMyPageFixture
		{
			public long Uid { get; private set; }

			public AtMyPageFixture()
			{
				Uid = AtMyPage();
			}
		}
	}
}

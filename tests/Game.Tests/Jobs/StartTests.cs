using System;
using System.Linq;
using HostStandIn;
using Xunit;
using Data = App.Data;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// The start to My page for a user who has done the tutorial: the program started anew on that
	/// device boots (its steps, their results and each scene change in the log), the title's tap
	/// asks no terms again and leads to My page, with the server's user and the master tables the
	/// boot loaded. Only device commands: no calls of the test's own into the boot sequence.
	/// </summary>
	public class StartTests : IClassFixture<JobRun.AtMyPageFixture>
	{
		private readonly long uid;

		public StartTests(JobRun.AtMyPageFixture fixture)
		{
			uid = fixture.Uid;
		}

		[Fact]
		public void AReturningUserGoesFromTheTitleToMyPage()
		{
			var server = HostStart.Server;
			int before = server.Requests.Count;
			JobRun.Restart();
			JobRun.Run("tap TitlePackage.OnTapScreen");
			// No terms popup: the server keeps them accepted. The download size is asked again.
			Assert.DoesNotContain("TermConfirmPopup", JobRun.Screen());
			JobRun.Run("tap ConfirmPopup.OnClickYesButton");
			JobRun.Run("until MyPage");

			// The user the server holds, loaded, not made anew.
			var user = server.FindUser(uid);
			var paths = server.Requests.Skip(before).Select(r => r.Path).ToList();
			Assert.DoesNotContain("user/create", paths);
			Assert.Contains("user/load", paths);
			Assert.Equal(uid, UserData.OwnUser.uid);
			Assert.Equal(user.Guid, UserData.OwnUser.guid);
			Assert.Equal(user.Nickname, UserData.OwnUser.nickname);
			Assert.True(UserData.OwnUser.IsOpen());
			Assert.Equal(user.Units.Count, UserData.Unit.Count);

			// The master tables LoadMaster filled, with every row the server holds: those the master
			// asset bundle carries and those it asks the server for.
			Assert.Contains(paths, p => p.EndsWith("Master/master"));
			foreach (var table in new[] { "unit", "ability", "special_skill", "series", "guild_condition" })
				Assert.Contains("master/loadall/" + table, paths);
			Assert.Equal(server.Masters["unit"].Count, Data.Unit.GetCount());
			Assert.Equal(server.Masters["level"].Count, Data.Level.GetCount());
			Assert.Equal(server.Masters["item"].Count, Data.Item.GetCount());
			Assert.Equal(server.Masters["tutorial"].Count, Data.Tutorial.GetCount());

			// The log: each boot step's result and each scene change.
			var log = JobRun.Log.ToString();
			foreach (var step in new[] { "MaintenanceCheck", "AuthBridge", "AuthApp", "BootCheck", "CreateUser", "LoadUser" })
				Assert.Contains("[host] InitializeSequence." + step + ": done", log);
			Assert.Contains("[host] InitializeSequence.LoadUser: done: UserData.OwnUser uid " + uid, log);
			Assert.Contains("[device] scene Title -> MyPage", log);
			Assert.Contains("scene MyPage, package MyPage", JobRun.Screen());
		}
	}
}

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Service;
using Game.Tests.Net;
using Xunit;
using Data = App.Data;
using Seq = InitializeSequence.Sequence;

namespace Game.Tests.AppLayer
{
	/// <summary>
	/// The LoadMasterForTitle boot step, run through the frame loop as the game runs it: it loads
	/// the constant, book unit and banner tables, and stops at the first table that fails. And the
	/// start's reading of the date the daily achievements were last looked at (GameManager).
	/// </summary>
	public class BootStepTests
	{
		[Fact]
		public void LoadMasterForTitleFillsTheConstantTable()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();

			var sequence = InitializeSequence.Instance;
			sequence.Init();
			Assert.True(NetTestServer.Run(sequence.ExecuteSequences(new List<Seq> { Seq.LoadMasterForTitle })));

			Assert.False(sequence.IsError);
			Assert.Equal(9999, Data.Constant.GetIntValue(App.Model.Constant.ItemMax));
			Assert.Equal(300, Data.Constant.GetIntValue(App.Model.Constant.RecoverApSec));
		}

		[Fact]
		public void LoadMasterForTitleStopsAtTheFirstTableThatFails()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();
			var common = HttpClient.CoroutineCommonResponseSequence;
			HttpClient.CoroutineCommonResponseSequence = null;
			int before = server.Requests.Count;
			server.Maintenance = true;
			try
			{
				var sequence = InitializeSequence.Instance;
				sequence.Init();
				Assert.True(NetTestServer.Run(sequence.ExecuteSequences(new List<Seq> { Seq.LoadMasterForTitle })));

				Assert.True(sequence.IsError);
				Assert.True(sequence.HasLoadMasterError());
				// Only the first table asked of the server is requested: the step stops at it. (Once a boot
				// has loaded the master bundle, the tables it holds come from there.)
				var paths = server.Requests.Skip(before).Select(r => r.Path).Where(p => p.StartsWith("master/loadall/")).ToList();
				Assert.Single(paths);
			}
			finally
			{
				server.Maintenance = false;
				HttpClient.CoroutineCommonResponseSequence = common;
			}
		}

		[Fact]
		public void ALookedDateStoredInAnotherCulturesFormatCountsAsYesterday()
		{
			NetTestServer.ResetEngine();
			var culture = CultureInfo.CurrentCulture;
			// Stored day/month (as on an en-GB device), read back month/day.
			UnityEngine.PlayerPrefs.SetString(Util.AchievementNoticeIconCheck.DailyAchievementLookedDateKey, "31/12/2025 10:00:00");
			try
			{
				CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
				Util.AchievementNoticeIconCheck.Initialize();
				Assert.Equal(App.Util.AppTime.Now.AddDays(-1).Date, Util.AchievementNoticeIconCheck.DailyAchievementLookedDate.Date);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				UnityEngine.PlayerPrefs.DeleteKey(Util.AchievementNoticeIconCheck.DailyAchievementLookedDateKey);
			}
		}
	}
}

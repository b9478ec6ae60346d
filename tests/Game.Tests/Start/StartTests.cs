using System;
using System.IO;
using System.Linq;
using HostStandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
	public class StartTests
	{
		/// <summary>
		/// The host's start (first scene loaded, frames run): SceneManager opens the start scene's
		/// packages from Logo through Opening to Title, each made by SceneManager from its placeholder
		/// prefab with the project's own class, and the Title package's OnCreate makes the boot calls
		/// to the server, through its last step: the user the stand-in server created is the one
		/// UserData holds.
		/// </summary>
		[Fact]
		public void StartOpensTheTitleWhoseBootLoadsTheUserTheServerHolds()
		{
			var platform = Application.platform;
			try
			{
				Sollevik.SollevikNative.Reset();
				Sollevik.Service.Initialize();
				HostStart.Log = s => { };
				HostStart.Begin(Path.Combine(Path.GetTempPath(), "game-start-test-" + Guid.NewGuid().ToString("N")));
				int before = HostStart.Server.Requests.Count;
				HostStart.StallFrames = 60;
				Assert.True(HostStart.Run(3000));
				Assert.True(GameManager.Instance.IsInitilaized);

				var scenes = SceneManager.Instance;
				var title = Assert.IsType<Sollevik.TitlePackage>(scenes.GetCurrentPackageScript());
				Assert.Same(title, scenes.GetPackageScript("Title"));
				Assert.Equal(SceneLabel.Title, scenes.NowScene);
				Assert.Equal(SceneLabel.Opening, scenes.OldScene);
				var paths = HostStart.Server.Requests.Skip(before).Select(r => r.Path).ToList();
				Assert.Contains("maintenance/check", paths);
				Assert.Contains("boot/check", paths);
				Assert.Equal(InitializeSequence.Sequence.ShopMark, CurrentStep());
				Assert.False(InitializeSequence.Instance.IsError);
				var held = HostStart.Server.FindUser(UserData.OwnUser.uid);
				Assert.NotNull(held);
				Assert.Equal(held.Guid, UserData.OwnUser.guid);
			}
			finally
			{
				Application.platform = platform;
				HostStart.Log = Console.WriteLine;
			}
		}

		static InitializeSequence.Sequence CurrentStep()
		{
			return (InitializeSequence.Sequence)typeof(InitializeSequence).GetField("currentSequence", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(InitializeSequence.Instance);
		}
	}
}

using System;
using System.Collections;
using System.IO;
using HostStandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
	public class StartTests
	{
		/// <summary>
		/// The host's start (first scene loaded, frames run), then the boot calls the title package
		/// makes in OnCreate (its prefab is scene art not written here). Those stop at ABManagerInit,
		/// for want of the asset bundles (art); the user steps that follow it in the sequence then run
		/// on the same session: the user the stand-in server created is the one UserData holds.
		/// </summary>
		[Fact]
		public void StartLoadsTheUserTheServerHolds()
		{
			var platform = Application.platform;
			try
			{
				Sollevik.SollevikNative.Reset();
				Sollevik.Service.Initialize();
				HostStart.Log = s => { };
				HostStart.Begin(Path.Combine(Path.GetTempPath(), "game-start-test-" + Guid.NewGuid().ToString("N")));
				HostStart.StallFrames = 60;
				HostStart.Run(300);
				Assert.True(GameManager.Instance.IsInitilaized);

				HostStart.RunTitleBoot(3000);
				Assert.Equal(InitializeSequence.Sequence.ShopMark, CurrentStep());
				Assert.False(InitializeSequence.Instance.IsError);

				var sequence = InitializeSequence.Instance;
				bool users = false;
				GameManager.Instance.StartCoroutine(Then(sequence.ExecuteSequences(new System.Collections.Generic.List<InitializeSequence.Sequence> {
					InitializeSequence.Sequence.CreateUser, InitializeSequence.Sequence.LoadUser }), () => users = true));
				Assert.True(HostStart.RunUntil(() => users, 3000));
				Assert.False(sequence.IsError);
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

		static IEnumerator Then(IEnumerator routine, Action onDone)
		{
			yield return GameManager.Instance.StartCoroutine(routine);
			onDone();
		}

		static InitializeSequence.Sequence CurrentStep()
		{
			return (InitializeSequence.Sequence)typeof(InitializeSequence).GetField("currentSequence", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(InitializeSequence.Instance);
		}
	}
}

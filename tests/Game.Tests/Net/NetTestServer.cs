using System;
using System.Collections;
using System.IO;
using GameServerStandIn;
using UnityEngine;

namespace Game.Tests.Net
{
	/// <summary>
	/// One game-server stand-in for the test run, reached through the client's own domain setting,
	/// App.Core.Core.LevelConfig.Domain. (LevelConfig.Save cannot write a file LevelConfig.Load reads
	/// back under .NET: the code's Cryptographer refuses the 24-character placeholder key, and its
	/// 256-bit Rijndael block is not available, so Load would fail on such a file. The domain is set
	/// on the LevelConfig that Core loaded instead.)
	/// </summary>
	public static class NetTestServer
	{
		private static GameServer server;
		private static readonly string root = Path.Combine(Path.GetTempPath(), "game-net-tests-" + Guid.NewGuid().ToString("N"));

		public static GameServer Server
		{
			get
			{
				if (server == null)
				{
					server = new GameServer();
					server.Start();
					EngineLoop.Reset(root);
				}
				App.Core.Core.LevelConfig.Domain = server.Domain;
				return server;
			}
		}

		/// <summary>Fresh engine state (objects, coroutines, time, PlayerPrefs emptied) over the same data folder.</summary>
		public static void ResetEngine()
		{
			var s = Server;
			EngineLoop.Reset(root);
			PlayerPrefs.DeleteAll();
		}

		/// <summary>Runs a routine as the game does (App.Core.Coroutine) until it ends or maxFrames pass.</summary>
		public static bool Run(IEnumerator routine, int maxFrames = 1200)
		{
			bool done = false;
			App.Core.Coroutine.BeginCoroutine(Wrap(routine, () => done = true));
			return EngineLoop.RunUntil(() => done, maxFrames);
		}

		private static IEnumerator Wrap(IEnumerator routine, Action onDone)
		{
			yield return App.Core.Coroutine.BeginCoroutine(routine);
			onDone();
		}
	}
}

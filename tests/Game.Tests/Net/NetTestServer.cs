using System;
using System.Collections;
using System.IO;
using App.Core;
using GameServerStandIn;
using UnityEngine;

namespace Game.Tests.Net
{
	/// <summary>
	/// One game-server stand-in for the test run. The client reads its domain once (App.Core.Core
	/// loads LevelConfig on first use), so the server is started and its domain saved with
	/// LevelConfig.Save before anything touches Core.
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
					ConfigLevel level = AppConfig.Load().buildLevel;
					string path = LevelConfig.GetPath(level);
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					LevelConfig.Save(level, new LevelConfig { Domain = server.Domain });
					if (App.Core.Core.LevelConfig.Domain != server.Domain)
					{
						throw new InvalidOperationException("App.Core.Core read its LevelConfig before the test server's domain was saved");
					}
				}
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

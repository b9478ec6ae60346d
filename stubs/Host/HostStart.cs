// The host stand-in: does Unity's part of loading the first scene, and no more (not Unity, not game
// code). Unity would load the start scene, in which GameManager holds its manager prefabs and its
// startScene, and run the frame loop. Here: the engine stand-in is reset to a run folder, the
// game-server stand-in is started on 127.0.0.1, the manager prefabs are made with the project's own
// classes, GameManager is instantiated from a prefab holding them (so Awake sees the fields set, as
// after a scene load), and EngineLoop frames run until the boot ends or a frame limit passes.
// Where the start scene's package cannot open because its prefab is scene art not written,
// RunTitleBoot makes the boot calls that package's OnCreate makes (GameManager.InitializeSequenceFirst
// and InitializeSequenceSecond), so the sequence's steps still run against the server.
// GameManager.Initialize turns the game's log off (Debug.logger.logEnabled = false), so the host
// prints what it sees: the server's requests, InitializeSequence's steps and their results, the
// exceptions the frame loop caught, and where the run stops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;

namespace HostStandIn
{
	public static class HostStart
	{
		/// <summary>The scene's start label: the title screen runs the boot sequence.</summary>
		public const SceneLabel StartScene = SceneLabel.Title;

		public static GameServer Server { get; private set; }
		public static GameManager GameManager { get; private set; }
		public static Action<string> Log = Console.WriteLine;
		/// <summary>Why the run stopped (empty while it runs).</summary>
		public static string StopReason { get; private set; }

		static int seenExceptions;
		static InitializeSequence.Sequence lastSequence;
		static bool lastError;
		static bool reportedInit;
		static string lastException;
		static int lastProgress, lastRequests;
		/// <summary>Frames without a step, a request or a package after an exception before the run counts as stopped.</summary>
		public static int StallFrames = 600;

		/// <summary>
		/// Starts the server (once per process), resets the engine to runFolder and loads the
		/// "first scene": the manager prefabs and the GameManager object.
		/// </summary>
		public static void Begin(string runFolder)
		{
			if (Server == null)
			{
				Server = new GameServer();
				Server.Log += line => Log("[server] " + line);
				Server.Start();
			}
			Directory.CreateDirectory(runFolder);
			EngineLoop.Reset(runFolder);
			// The player the game is built for (its platform SDK factory is the Android one).
			Application.platform = RuntimePlatform.Android;
			Log("[host] Application.platform = " + Application.platform);
			PlayerPrefs.DeleteAll();
			StopReason = string.Empty;
			seenExceptions = 0;
			lastSequence = InitializeSequence.Sequence.None;
			lastError = false;
			reportedInit = false;
			lastException = null;
			lastProgress = 0;
			lastRequests = Server.Requests.Count;

			PointDomainAtServer();

			// The scene: a GameManager whose [SerializeField] manager prefabs are assets made of
			// the project's own classes, and its startScene.
			var gmPrefab = EngineLoop.NewPrefab("GameManager", typeof(GameManager));
			var gm = gmPrefab.GetComponent<GameManager>();
			foreach (var f in typeof(GameManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
			{
				if (!f.IsDefined(typeof(SerializeField), false) || !typeof(Component).IsAssignableFrom(f.FieldType)) continue;
				var prefab = EngineLoop.NewPrefab(f.FieldType.Name, f.FieldType);
				f.SetValue(gm, prefab.GetComponent(f.FieldType));
				Log("[host] prefab " + f.Name + ": " + f.FieldType.FullName + MissingArt(prefab.GetComponent(f.FieldType)));
			}
			gm.startScene = StartScene;
			Log("[host] GameManager.startScene = " + StartScene);
			GameManager = (GameManager)UnityEngine.Object.Instantiate(gm);
			GameManager.name = "GameManager";
			Report();
		}

		/// <summary>
		/// The code's own domain settings pointed at the server: LevelConfig.Domain (the API) and
		/// LevelConfig.resourceDomain (asset bundles, the master bundle and sounds, which PathManager
		/// fetches over https). LevelConfig.Save is called as the issue asks, but it cannot write a file
		/// LevelConfig.Load reads back here: Cryptographer's key is a redacted placeholder and .NET has
		/// no 256-bit-block Rijndael, so the domains are set on the LevelConfig that Core loaded
		/// (App.Core.Core.LevelConfig), the one every request reads. The device trusts the resource
		/// server's own certificate, as a device would have it installed.
		/// </summary>
		static void PointDomainAtServer()
		{
			var level = App.Core.Core.Config.buildLevel;
			var setting = new App.Core.LevelConfig { Domain = Server.Domain, resourceDomain = Server.ResourceDomain };
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(App.Core.LevelConfig.GetPath(level)));
				App.Core.LevelConfig.Save(level, setting);
				var path = App.Core.LevelConfig.GetPath(level);
				Log("[host] LevelConfig.Save(" + level + ") wrote " + path + " (" + new FileInfo(path).Length + " bytes: Cryptographer refuses the placeholder key, so no file Load reads)");
			}
			catch (Exception e)
			{
				Log("[host] LevelConfig.Save(" + level + ") failed: " + e.GetType().Name + ": " + e.Message);
			}
			App.Core.Core.LevelConfig.Domain = Server.Domain;
			Log("[host] App.Core.Core.LevelConfig.Domain = " + App.Core.Core.DomainApp);
			App.Core.Core.LevelConfig.resourceDomain = Server.ResourceDomain;
			if (!WWW.TrustedCertificates.Contains(Server.DownloadCertificate)) WWW.TrustedCertificates.Add(Server.DownloadCertificate);
			Log("[host] App.Core.Core.LevelConfig.resourceDomain = " + App.Core.Core.LevelConfig.resourceDomain + " (PathManager.GetResourceURL " + PathManager.GetResourceURL() + ")");
		}

		/// <summary>The prefab's object fields that only scene art fills (left empty here).</summary>
		static readonly Dictionary<string, string> missingArt = new Dictionary<string, string>();

		static string MissingArt(Component c)
		{
			var names = new List<string>();
			for (var t = c.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) == null)
						names.Add(f.Name);
			if (names.Count == 0) return string.Empty;
			missingArt[c.GetType().FullName] = string.Join(", ", names);
			return "  (scene art not written, left empty: " + string.Join(", ", names) + ")";
		}

		/// <summary>True once the boot has ended: the start package is open, or the sequence erred, or GameManager's coroutines died.</summary>
		public static bool Ended()
		{
			return !string.IsNullOrEmpty(StopReason);
		}

		/// <summary>Runs frames until the boot ends or maxFrames pass; says whether it ended.</summary>
		public static bool Run(int maxFrames)
		{
			bool ended = RunUntil(Ended, maxFrames);
			if (!ended)
			{
				StopReason = "frame limit (" + maxFrames + ") passed";
				Log("[host] stopped: " + StopReason + "; " + Where());
			}
			return ended;
		}

		/// <summary>Runs frames, printing what changed each frame, until done() or maxFrames pass.</summary>
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			bool result = EngineLoop.RunUntil(() => { Report(); return done(); }, maxFrames);
			Report();
			// The last step seen has no following step to close its line.
			if (result && lastSequence != InitializeSequence.Sequence.None && !lastError)
			{
				Log("[host] InitializeSequence." + lastSequence + ": done" + ResultOf(lastSequence));
				lastSequence = InitializeSequence.Sequence.None;
			}
			return result;
		}

		/// <summary>
		/// Where the start package could not open (its prefab, Prefab/UI/Package/&lt;name&gt;, is scene
		/// art not written), the boot calls its OnCreate makes: GameManager.InitializeSequenceFirst,
		/// then, unless that erred, InitializeSequenceSecond. Says whether they ended within maxFrames.
		/// </summary>
		public static bool RunTitleBoot(int maxFrames)
		{
			var data = SceneTable.GetSceneData(StartScene);
			Log("[host] the start package '" + data.packageName + "' (Prefab/UI/Package/" + data.packageName + ", Unity scene '" + data.unitySceneName +
				"') is scene art not written: standing in for its OnCreate's boot calls, GameManager.InitializeSequenceFirst and InitializeSequenceSecond");
			StopReason = string.Empty;
			lastException = null;
			bool done = false;
			GameManager.StartCoroutine(TitleBoot(() => done = true));
			// Waits for the calls to return (a step's error ends them), or for a stall after an exception.
			bool ended = RunUntil(() => done || StopReason.StartsWith("stalled"), maxFrames);
			if (!ended) StopReason = "frame limit (" + maxFrames + ") passed";
			else if (StopReason == string.Empty) StopReason = "InitializeSequence finished";
			Log("[host] title boot: " + StopReason + "; " + Where());
			return ended;
		}

		static System.Collections.IEnumerator TitleBoot(Action onDone)
		{
			yield return GameManager.StartCoroutine(GameManager.InitializeSequenceFirst());
			if (!GameManager.IsInitializeError)
				yield return GameManager.StartCoroutine(GameManager.InitializeSequenceSecond());
			onDone();
		}

		static object Field(string name)
		{
			return typeof(InitializeSequence).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(InitializeSequence.Instance);
		}

		/// <summary>What a finished step left in the client's state.</summary>
		static string ResultOf(InitializeSequence.Sequence seq)
		{
			switch (seq)
			{
				case InitializeSequence.Sequence.MaintenanceCheck: return ": not in maintenance";
				case InitializeSequence.Sequence.AuthBridge:
				{
					var session = (Sollevik.Session)Field("bridgeSession");
					return session == null ? ": no session" : ": platform session " + session.SessionId + ", guid " + session.Guid;
				}
				case InitializeSequence.Sequence.AuthApp:
					return ": Cert owner_uid " + App.Core.Cert.OwnerUid + ", guest " + App.Core.Cert.IsGuest + ", api session " + App.Core.Cert.ApiSessionId;
				case InitializeSequence.Sequence.BootCheck:
				{
					var boot = (App.Service.ResponseBootCheck)Field("bootResponse");
					return boot == null ? ": no reply" : ": master_version " + boot.master_version + ", master_server_version " + boot.master_server_version + ", ab_version " + boot.ab_version + ", revision " + boot.revision;
				}
				case InitializeSequence.Sequence.ResetTokenCheck: return ": reset token " + (InitializeSequence.Instance.HasResetToken ? "held" : "none");
				case InitializeSequence.Sequence.MasterVersionCheck: return ": Versions.Master " + App.Util.Versions.Master + ", MasterServer " + App.Util.Versions.MasterServer;
				case InitializeSequence.Sequence.ABVersionCheck: return ": Versions.AB " + App.Util.Versions.AB;
				case InitializeSequence.Sequence.RevisionCheck: return ": Versions.Revision " + App.Util.Versions.Revision;
				case InitializeSequence.Sequence.CreateUser: return ": Cert owner_uid " + App.Core.Cert.OwnerUid + ", guest " + App.Core.Cert.IsGuest;
				case InitializeSequence.Sequence.LoadUser:
					return UserData.OwnUser == null ? ": no user" : ": UserData.OwnUser uid " + UserData.OwnUser.uid + ", guid " + UserData.OwnUser.guid + ", level " + UserData.OwnUser.level;
			}
			return string.Empty;
		}

		/// <summary>What art a step that fetches assets wanted.</summary>
		static string ArtOf(InitializeSequence.Sequence seq)
		{
			if (seq == InitializeSequence.Sequence.ABManagerInit)
				return " for want of art: the asset bundle manifests '" + PathManager.GetSelectedPlatform() + "' from " + AssetBundleManager.BaseDownloadingURL +
					" and '" + PathManager.GetSelectedPlatform() + "Master' from " + PathManager.GetMasterDownloadingURL() + " (asset bundles are not written; LevelConfig.resourceDomain is empty)";
			if (seq == InitializeSequence.Sequence.AdxInit || seq == InitializeSequence.Sequence.DownLoadMasterAB)
				return " for want of art: the sound / master asset archives from " + PathManager.GetResourceURL();
			return string.Empty;
		}

		static string Where()
		{
			var seq = (InitializeSequence.Sequence)typeof(InitializeSequence).GetField("currentSequence", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(InitializeSequence.Instance);
			var sm = SceneManager.CachedInstance;
			return "initialized=" + (GameManager != null && GameManager.IsInitilaized) + ", sequence=" + seq +
				", scene=" + (sm == null ? "-" : sm.NowScene.ToString()) + ", objects=" + EngineLoop.GameObjects.Length;
		}

		/// <summary>Prints what changed since the last frame.</summary>
		static void Report()
		{
			while (seenExceptions < EngineLoop.Exceptions.Count)
			{
				var e = EngineLoop.Exceptions[seenExceptions++];
				Log("[host] exception in the frame loop: " + e.GetType().Name + ": " + e.Message);
				var frames = (e.StackTrace ?? string.Empty).Split('\n').Where(l => !l.Contains("UnityEngine.") && !l.Contains("System.") && l.Contains(" at ")).Select(l => l.Trim()).Take(3).ToArray();
				var frame = frames.FirstOrDefault();
				foreach (var f in frames) Log("[host]     " + f);
				var art = frame == null ? null : missingArt.FirstOrDefault(kv => frame.StartsWith("at " + kv.Key + ".")).Value;
				if (art == null && frame != null && frame.StartsWith("at ModuleFactory.Create("))
					art = "a UI module prefab (Resources/Prefab/<module namespace>/<module>) for " + frames[frames.Length - 1];
				else if (art != null) art = frame.Substring(3, frame.IndexOf('(') - 3) + ": the prefab's " + art;
				if (art != null) Log("[host]     for want of scene art, not written: " + art);
				lastException = e.GetType().Name + ": " + e.Message + (frame == null ? "" : " (" + frame + ")") + (art == null ? "" : ", for want of scene art: " + art);
				lastProgress = Time.frameCount;
			}
			var seqObj = InitializeSequence.Instance;
			var seq = (InitializeSequence.Sequence)typeof(InitializeSequence).GetField("currentSequence", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(seqObj);
			if (seq != lastSequence || seqObj.IsError != lastError)
			{
				if (lastSequence != InitializeSequence.Sequence.None && seq != lastSequence && !lastError)
					Log("[host] InitializeSequence." + lastSequence + ": done" + ResultOf(lastSequence));
				if (seqObj.IsError && !lastError)
				{
					Log("[host] InitializeSequence." + seq + ": ERROR" + ArtOf(seq));
					if (StopReason == string.Empty) StopReason = "InitializeSequence." + seq + " erred";
				}
				if (seq != lastSequence) Log("[host] InitializeSequence." + seq + ": start");
				lastProgress = Time.frameCount;
				lastSequence = seq;
				lastError = seqObj.IsError;
			}
			if (GameManager != null && GameManager.IsInitilaized && !reportedInit)
			{
				reportedInit = true;
				lastProgress = Time.frameCount;
				Log("[host] GameManager.Initialize finished");
			}
			if (Server.Requests.Count != lastRequests) { lastRequests = Server.Requests.Count; lastProgress = Time.frameCount; }
			var sm = SceneManager.CachedInstance;
			PackageBase package = null;
			try { if (sm != null) package = sm.GetCurrentPackageScript(); }
			catch (NullReferenceException) { }  // SceneManager.Init has not made its package list
			if (package != null && StopReason == string.Empty)
				StopReason = "SceneManager opened the start scene's package " + package.GetType().Name;
			if (lastException != null && StopReason == string.Empty && Time.frameCount - lastProgress > StallFrames)
				StopReason = "stalled " + StallFrames + " frames after: " + lastException;
		}
	}
}

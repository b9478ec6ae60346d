// The host stand-in: does Unity's part of loading the first scene, and no more (not Unity, not game
// code). Unity would load the start scene, in which GameManager holds its manager prefabs and its
// startScene, and run the frame loop. Here: the engine stand-in is reset to a run folder (a device's
// folder keeps its PlayerPrefs; the asset bundle manager and sound loader start uninitialized, as in
// a new process), the game-server stand-in is started on 127.0.0.1, the manager prefabs are
// placeholder prefabs of the project's own classes (their art fields blank, Placeholders),
// GameManager is instantiated from a prefab holding them (so Awake sees the fields set, as after a
// scene load), and EngineLoop frames run until the boot ends or a frame limit passes. SceneManager
// opens the start scene's packages from its startScene; the Title package's OnCreate makes the boot
// calls.
// GameManager.Initialize turns the game's log off (Debug.logger.logEnabled = false), so the host
// prints what it sees: each placeholder made, the server's requests, each package SceneManager
// opens, InitializeSequence's steps and their results, the exceptions the frame loop caught, and
// where the run stops.
using System;
using System.Collections;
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
		/// <summary>
		/// The start scene's first package, Logo: it leads on to Opening (first start) and Title, the
		/// start scene's packages (SceneTable: Unity scene "Title").
		/// </summary>
		public const SceneLabel StartScene = SceneLabel.Logo;
		/// <summary>The package whose OnCreate runs the boot sequence.</summary>
		public const SceneLabel BootScene = SceneLabel.Title;

		public static GameServer Server { get; private set; }
		/// <summary>The device's folder the program runs on (Begin's runFolder).</summary>
		public static string RunFolder { get; private set; }
		public static GameManager GameManager { get; private set; }
		public static Action<string> Log = Console.WriteLine;
		/// <summary>Why the run stopped (empty while it runs).</summary>
		public static string StopReason { get; private set; }

		static int seenExceptions;
		static InitializeSequence.Sequence lastSequence;
		/// <summary>True once the last step's line is closed (no following step closes it).</summary>
		static bool lastClosed;
		static bool lastError;
		static bool reportedInit;
		static bool blankTexts;
		static string lastException;
		static int lastProgress, lastRequests;
		static readonly List<PackageBase> seenPackages = new List<PackageBase>();
		/// <summary>Frames without a step, a request or a package after an exception before the run counts as stopped.</summary>
		public static int StallFrames = 600;

		/// <summary>
		/// Starts the server (once per process), resets the engine to runFolder (a folder used before
		/// keeps what the device stored there: its account, downloads and PlayerPrefs) and loads the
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
			RunFolder = runFolder;
			// A new process: the asset bundle manager and the sound loader start uninitialized, as the
			// version checks leave them on a new version (their statics hold what the last run loaded).
			AssetBundleManager.ResetInitialized();
			AssetBundleManager.UnloadAssetBundleAll();
			var resources = Singleton<ResourceManager>.CachedInstance;
			if (resources != null) resources.AdxAssetLoader.ResetInitialized();
			EngineLoop.Reset(runFolder);
			// The platform SDK's settings file, a text asset of the build's Resources.
			EngineLoop.AddResource(Sollevik.ConfigUtility.SdkConfigResource, new TextAsset(Sollevik.SollevikNative.ConfigJson));
			// The player the game is built for (its platform SDK factory is the Android one).
			Application.platform = RuntimePlatform.Android;
			Log("[host] Application.platform = " + Application.platform);
			StopReason = string.Empty;
			seenExceptions = 0;
			lastSequence = InitializeSequence.Sequence.None;
			lastClosed = false;
			lastError = false;
			reportedInit = false;
			blankTexts = false;
			lastException = null;
			lastProgress = 0;
			lastRequests = Server.Requests.Count;
			seenPackages.Clear();
			Placeholders.Log = line => Log("[host] placeholder " + line);

			PointDomainAtServer();
			EngineLoop.ComponentCreated = BlankLocaleTexts;

			// The first scene: the Unity scene of the start package (SceneTable), which holds GameManager.
			var firstScene = SceneTable.GetUnitySceneName(StartScene);
			UnityEngine.SceneManagement.SceneManager.RegisterScene(firstScene);
			UnityEngine.SceneManagement.SceneManager.LoadScene(firstScene);
			EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == firstScene, 10);
			Log("[host] first scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

			// The scene: a GameManager whose [SerializeField] manager prefabs are placeholder
			// prefabs of the project's own classes (their art blank), and its startScene.
			var gmPrefab = EngineLoop.NewPrefab("GameManager", typeof(GameManager));
			var gm = gmPrefab.GetComponent<GameManager>();
			foreach (var f in typeof(GameManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
			{
				if (!f.IsDefined(typeof(SerializeField), false) || !typeof(Component).IsAssignableFrom(f.FieldType)) continue;
				Log("[host] prefab " + f.Name + ": " + f.FieldType.FullName);
				f.SetValue(gm, Placeholders.Make(f.FieldType, f.FieldType.Name, "GameManager." + f.Name));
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

		/// <summary>True once the boot has ended: the Title package has finished OnCreate, or the sequence erred, or the run stalled after an exception.</summary>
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
			if (result && lastSequence != InitializeSequence.Sequence.None && !lastError && !lastClosed && !StopReason.StartsWith("stalled"))
			{
				Log("[host] InitializeSequence." + lastSequence + ": done" + ResultOf(lastSequence));
				lastClosed = true;
			}
			return result;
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
				case InitializeSequence.Sequence.MaintenanceCheck:
				{
					// The step keeps no reply (its service is a local) and reads no flag: it only stops on an error.
					var check = Server == null ? null : Server.Requests.LastOrDefault(r => r.Path == "maintenance/check");
					return check == null ? ": no request" : ": maintenance/check answered " + check.Status + " (the step reads only whether it failed)";
				}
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

		/// <summary>Where the run is: GameManager, the sequence step, the scene and the object count.</summary>
		public static string Where()
		{
			var seq = (InitializeSequence.Sequence)typeof(InitializeSequence).GetField("currentSequence", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(InitializeSequence.Instance);
			var sm = SceneManager.CachedInstance;
			return "initialized=" + (GameManager != null && GameManager.IsInitilaized) + ", sequence=" + seq +
				", scene=" + (sm == null ? "-" : sm.NowScene.ToString()) + ", objects=" + EngineLoop.GameObjects.Length;
		}

		/// <summary>
		/// The locale text list (Resources Locale/locale_text_list) is the code's own text, encrypted
		/// with a key that is a redacted placeholder here: it is not decoded and no text is put in its
		/// place. Like blank art, the device's list is blank: each LocaleTextManager made (the
		/// manager prefab's, and the one Singleton makes after a Unity scene change) gets an empty
		/// one, so every text key reads as the code reads a key the list lacks (an empty string).
		/// </summary>
		static void BlankLocaleTexts(Component made)
		{
			var texts = made as LocaleTextManager;
			if (texts == null) return;
			typeof(LocaleTextManager).GetField("matchingDic", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(texts, new Dictionary<string, string>());
			if (blankTexts) return;
			blankTexts = true;
			Log("[host] LocaleTextManager: the locale text list is encrypted with a redacted key, not decoded: every text reads blank");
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
				lastException = e.GetType().Name + ": " + e.Message + (frame == null ? "" : " (" + frame + ")");
				lastProgress = Time.frameCount;
			}
			var seqObj = InitializeSequence.Instance;
			var seq = (InitializeSequence.Sequence)typeof(InitializeSequence).GetField("currentSequence", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(seqObj);
			if (seq != lastSequence || seqObj.IsError != lastError)
			{
				if (lastSequence != InitializeSequence.Sequence.None && seq != lastSequence && !lastError && !lastClosed)
					Log("[host] InitializeSequence." + lastSequence + ": done" + ResultOf(lastSequence));
				if (seqObj.IsError && !lastError)
				{
					Log("[host] InitializeSequence." + seq + ": ERROR" + ArtOf(seq));
					if (StopReason == string.Empty) StopReason = "InitializeSequence." + seq + " erred";
				}
				if (seq != lastSequence) { Log("[host] InitializeSequence." + seq + ": start"); lastClosed = false; }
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
			var packages = sm == null ? null : (IDictionary)typeof(SceneManager).GetField("packageList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sm);
			if (packages != null)
				foreach (DictionaryEntry entry in packages)
				{
					var script = sm.GetPackageScript((string)entry.Key);
					if (script == null || seenPackages.Contains(script)) continue;
					seenPackages.Add(script);
					lastProgress = Time.frameCount;
					Log("[host] SceneManager opened package '" + entry.Key + "': " + script.GetType().FullName + " (scene " + sm.NowScene + ")");
				}
			// The boot package's transition goes on once its OnCreate, which makes the boot calls, has ended.
			var boot = SceneTable.GetSceneData(BootScene).packageName;
			if (sm != null && packages != null && sm.NowScene == BootScene && !sm.IsSceneChanging && sm.GetPackageScript(boot) != null && StopReason == string.Empty)
				StopReason = "SceneManager opened the boot package " + sm.GetPackageScript(boot).GetType().FullName + " and its OnCreate ended";
			if (lastException != null && StopReason == string.Empty && Time.frameCount - lastProgress > StallFrames)
				StopReason = "stalled " + StallFrames + " frames after: " + lastException;
		}
	}
}

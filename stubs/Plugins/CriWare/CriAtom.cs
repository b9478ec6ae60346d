// Stand-in for CRI ADX2 (CRIWARE Atom) in Unity: CriAtom, CriAtomCueSheet, CriAtomSource. Nothing
// is played: the CriAtom component on the "CRIWARE" object keeps the cue sheets added by name, with
// the cue names their ACB file lists, and a source keeps its cue sheet, cue name, volume and playback
// status. An ACB file here is the stand-ins' own plain format (the game-server stand-in's sound zips
// carry it): JSON {"cueSheet": "<name>", "cues": ["<cue name>", ...]}. A sheet whose ACB file is not
// here (the built-in sheets under StreamingAssets are art not written) plays any cue. Each Play is told
// to CriAtomSource.Played (the host logs the cue that plays).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public class CriAtomCueSheet
{
	public string name = "";
	public string acbFile = "";
	public string awbFile = "";

	/// <summary>The cues the ACB file lists; null when the file is not here.</summary>
	internal List<string> cueNames;
}

public class CriAtom : MonoBehaviour
{
	private static CriAtom instance;

	public List<CriAtomCueSheet> cueSheets = new List<CriAtomCueSheet>();

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private static CriAtom Instance
	{
		get
		{
			if (instance == null)
			{
				// The registered instance may have been destroyed; look for a live one.
				instance = Object.FindObjectOfType<CriAtom>();
			}
			return instance;
		}
	}

	public static CriAtomCueSheet AddCueSheet(string name, string acbFile, string awbFile, GameObject binder = null)
	{
		CriAtom atom = Instance;
		if (atom == null)
		{
			Debug.LogError("[CRIWARE] CriAtom component is not found.");
			return null;
		}
		CriAtomCueSheet cueSheet = atom.cueSheets.Find(sheet => sheet.name == name);
		if (cueSheet == null)
		{
			cueSheet = new CriAtomCueSheet();
			atom.cueSheets.Add(cueSheet);
		}
		cueSheet.name = name;
		cueSheet.acbFile = acbFile;
		cueSheet.awbFile = awbFile;
		cueSheet.cueNames = ReadCueNames(acbFile);
		return cueSheet;
	}

	/// <summary>The cue names an ACB file lists; a relative path is under StreamingAssets, as CRI reads it.</summary>
	private static List<string> ReadCueNames(string acbFile)
	{
		if (string.IsNullOrEmpty(acbFile)) return null;
		string path = Path.IsPathRooted(acbFile) ? acbFile : Path.Combine(Application.streamingAssetsPath, acbFile);
		if (!File.Exists(path)) return null;
		try
		{
			using (var doc = JsonDocument.Parse(File.ReadAllBytes(path)))
				return doc.RootElement.GetProperty("cues").EnumerateArray().Select(c => c.GetString()).ToList();
		}
		catch (System.Exception e) when (e is JsonException || e is KeyNotFoundException || e is System.InvalidOperationException)
		{
			Debug.LogError("[CRIWARE] Failed to load ACB file: " + path);
			return new List<string>();
		}
	}

	public static CriAtomCueSheet AddCueSheet(string name, string acbFile)
	{
		return AddCueSheet(name, acbFile, null);
	}

	public static void RemoveCueSheet(string name)
	{
		CriAtom atom = Instance;
		if (atom != null)
		{
			atom.cueSheets.RemoveAll(sheet => sheet.name == name);
		}
	}

	public static CriAtomCueSheet GetCueSheet(string name)
	{
		CriAtom atom = Instance;
		return atom == null ? null : atom.cueSheets.Find(sheet => sheet.name == name);
	}
}

public class CriAtomSource : MonoBehaviour
{
	public enum Status
	{
		Stop,
		Prep,
		Playing,
		PlayEnd,
		Error,
	}

	public string cueSheet = "";
	public string cueName = "";
	public float volume = 1.0f;
	public bool androidUseLowLatencyVoicePool;

	public Status status { get; private set; }

	/// <summary>Why the last Play ended in the Error status; empty when the cue plays.</summary>
	public string playError { get; private set; }

	/// <summary>Told of each Play, once the source's status says whether its cue plays.</summary>
	public static System.Action<CriAtomSource> Played;

	/// <summary>Starts the cue; with no such cue sheet added, or no such cue in it, it ends in the Error status.</summary>
	public void Play()
	{
		CriAtomCueSheet sheet = CriAtom.GetCueSheet(cueSheet);
		playError = string.Empty;
		if (sheet == null)
			playError = "Cue sheet \"" + cueSheet + "\" is not added.";
		else if (sheet.cueNames != null && !sheet.cueNames.Contains(cueName))
			playError = "Cue \"" + cueName + "\" is not in cue sheet \"" + cueSheet + "\".";
		if (playError.Length > 0) Debug.LogError("[CRIWARE] " + playError);
		status = playError.Length > 0 ? Status.Error : Status.Playing;
		if (Played != null) Played(this);
	}

	public void Stop()
	{
		status = Status.Stop;
	}
}

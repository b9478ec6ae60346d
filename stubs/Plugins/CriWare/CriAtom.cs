// Stand-in for CRI ADX2 (CRIWARE Atom) in Unity: CriAtom, CriAtomCueSheet, CriAtomSource. Nothing
// is played or read from disk: the CriAtom component on the "CRIWARE" object keeps the cue sheets
// added by name, and a source keeps its cue sheet, cue name, volume and playback status.
using System.Collections.Generic;
using UnityEngine;

public class CriAtomCueSheet
{
	public string name = "";
	public string acbFile = "";
	public string awbFile = "";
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
		return cueSheet;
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

	/// <summary>Starts the cue; with no such cue sheet added it ends in the Error status.</summary>
	public void Play()
	{
		if (CriAtom.GetCueSheet(cueSheet) == null)
		{
			Debug.LogError("[CRIWARE] Cue sheet \"" + cueSheet + "\" is not added.");
			status = Status.Error;
			return;
		}
		status = Status.Playing;
	}

	public void Stop()
	{
		status = Status.Stop;
	}
}

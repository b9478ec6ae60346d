// Stand-in for CRIWARE's CriWareInitializer: Initialize sets up no library; it makes the "CRIWARE"
// manager object exist (as the real plug-in does) and keeps the Atom settings it was given.
using UnityEngine;

public class CriAtomConfig
{
	public string acfFileName = "";
	public bool usesInGamePreview;
}

public class CriWareInitializer : MonoBehaviour
{
	public const string ManagerObjectName = "CRIWARE";

	public CriAtomConfig atomConfig = new CriAtomConfig();

	public bool IsInitialized { get; private set; }

	public void Initialize()
	{
		if (GameObject.Find("/" + ManagerObjectName) == null)
		{
			new GameObject(ManagerObjectName);
		}
		IsInitialized = true;
	}
}

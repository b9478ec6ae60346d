/*
 * Reads the sounds check list from persistent storage, parses it into name and value pairs, and
 * queues each name, without its extension, as an ADX download.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using App;

public class DebugSoundBatchAssetDownloader : BatchAssetDownloader
{
    private IDictionary<string, string> currentCheckList;

    public override void Initialize(Hashtable sceneParams)
    {
        base.Initialize(sceneParams);

		string path = GetCheckListPath();
		// Without the file, nothing is queued and currentCheckList stays null.
		if (!File.Exists(path))
		{
			Debug.LogWarning("checkList isnt been downloaded");
			return;
		}

		string checkListContent = File.ReadAllText(path);
		this.currentCheckList = CreateCheckList(checkListContent);
		if (this.currentCheckList.Keys.Count > 0)
		{
			foreach (string key in this.currentCheckList.Keys)
			{
				string x = key.Substring(0, key.Length - Path.GetExtension(key).Length);
				this.downloadAdxNames.Add(x);
			}
		}
    }

	/// <summary>
	/// Splits the text into lines after turning CRLF into LF, then splits each line on tabs. A line
	/// like "a.zip&lt;TAB&gt;123" becomes the key a.zip with the value 123. Lines with fewer than
	/// two fields or a blank first field are skipped, and a repeated key makes Add throw.
	/// </summary>
	public static IDictionary<string, string> CreateCheckList(string data)
	{
		data = data.Replace("\r\n", "\n");
		string[] array = data.Split(new char[]
		{
			'\n'
		});
		IDictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (string text in array)
		{
			string[] array3 = text.Split(new char[]
			{
				'\t'
			});
			if (array3.Length >= 2 && array3[0].Trim() != string.Empty)
			{
				dictionary.Add(array3[0], array3[1]);
			}
		}
		return dictionary;
	}

	public static string GetCheckListPath()
	{
		// The file lives in a Sounds folder under the platform's persistent data path.
		string soundsDirectoryPath = Application.persistentDataPath + "/Sounds";
		return PathManager.Combine(soundsDirectoryPath, "CheckList.txt");
	}
}

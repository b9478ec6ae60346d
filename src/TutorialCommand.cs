using System.Globalization;
using UnityEngine;

/// <summary>
/// One line of a tutorial navigation script: "Command,arg1,arg2,...". Index 0 is the command
/// name, the arguments follow from index 1. A missing or unreadable argument gives the default.
/// </summary>
public class TutorialCommand
{
	public string line;
	string[] args;

	public TutorialCommand(string line)
	{
		this.line = line;
		this.args = line.Split(',');
	}

	/// <summary>
	/// The raw field; past the end it warns and gives null, like AdvCommand.
	/// </summary>
	public string this[int i]
	{
		get
		{
			if (i >= args.Length)
			{
				Debug.LogWarningFormat("index out of range. index:{0}, line:{1}, len:{2}", i, line, args.Length);
				return null;
			}
			return args[i];
		}
	}

	public string Command
	{
		get { return GetString(0, string.Empty); }
	}

	public string GetString(int index, string defaultValue = "")
	{
		if (index < 0 || index >= args.Length)
		{
			return defaultValue;
		}
		return args[index].Trim();
	}

	public int GetIntValue(int index, int defaultValue = 0)
	{
		int value;
		if (int.TryParse(GetString(index, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		if (index < args.Length)
		{
			Debug.LogWarningFormat("not an int value. index:{0}, line:{1}", index, line);
		}
		return defaultValue;
	}

	public float GetFloatValue(int index, float defaultValue = 0f)
	{
		float value;
		if (float.TryParse(GetString(index, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		if (index < args.Length)
		{
			Debug.LogWarningFormat("not a float value. index:{0}, line:{1}", index, line);
		}
		return defaultValue;
	}
}

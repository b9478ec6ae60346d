using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Remembers the publicity banners the player asked not to see again ("id;id;..." in PlayerPrefs).
/// </summary>
public static class PublicityChecker
{
	private const string PrefKey = "checked_publicity_list";

	public static List<int> Load()
	{
		var saved = PlayerPrefs.GetString(PrefKey, string.Empty);
		var ids = new List<int>();
		foreach (var str in saved.Split(';'))
		{
			int id;
			if (int.TryParse(str, out id) && !ids.Contains(id))
			{
				ids.Add(id);
			}
		}
		return ids;
	}

	public static void Save(List<int> ids)
	{
		PlayerPrefs.SetString(PrefKey, string.Join(";", ids.Distinct().Select(id => id.ToString()).ToArray()));
		PlayerPrefs.Save();
	}
}

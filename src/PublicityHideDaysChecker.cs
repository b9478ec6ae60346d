using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Model;
using App.Util;
using UnityEngine;

/// <summary>
/// Keeps a banner with popup_hide_days out of the publicity popups for that many days after it was
/// last shown. Records are "id,shownDate;" pairs in PlayerPrefs; records of banners no longer in
/// session are dropped on save.
/// </summary>
public static class PublicityHideDaysChecker
{
	private const string PrefKey = "publicity_hide_days_list";
	private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

	private static Dictionary<int, DateTime> LoadPref()
	{
		var dict = new Dictionary<int, DateTime>();
		foreach (var pair in PlayerPrefs.GetString(PrefKey, string.Empty).Split(';'))
		{
			var parts = pair.Split(',');
			int id;
			DateTime date;
			if (parts.Length == 2 && int.TryParse(parts[0], out id)
				&& DateTime.TryParseExact(parts[1], DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
			{
				dict[id] = date;
			}
		}
		return dict;
	}

	/// <summary>
	/// 非表示期間中のバナーID
	/// </summary>
	public static List<int> GetNonDispBannerIdList(List<Banner> effectiveBannerList)
	{
		var shown = LoadPref();
		var now = AppTime.Now;
		var ids = new List<int>();
		foreach (var banner in effectiveBannerList)
		{
			DateTime shownDate;
			if (shown.TryGetValue(banner.id, out shownDate) && now < shownDate.AddDays(banner.popup_hide_days))
			{
				ids.Add(banner.id);
			}
		}
		return ids;
	}

	/// <summary>
	/// 今回表示したバナーを記録する
	/// </summary>
	public static void Save(List<int> shownBannerIds, List<Banner> effectiveBannerList)
	{
		var shown = LoadPref();
		var now = AppTime.Now;
		foreach (var id in shownBannerIds)
		{
			shown[id] = now;
		}
		var effectiveIds = new HashSet<int>(effectiveBannerList.Select(b => b.id));
		var pairs = shown.Where(p => effectiveIds.Contains(p.Key))
			.Select(p => p.Key.ToString() + "," + p.Value.ToString(DateFormat, CultureInfo.InvariantCulture));
		PlayerPrefs.SetString(PrefKey, string.Join(";", pairs.ToArray()));
		PlayerPrefs.Save();
	}
}

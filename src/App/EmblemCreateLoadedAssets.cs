/*
 * Holds the prefab and BGM data loaded for emblem creation. The BGM properties read the dictionary
 * by file name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App
{
	// 読み込んだアセットを保持しておく
	public class EmblemCreateLoadedAssets
	{
		public string BgmDefault { get { return "BGM_Game"; } }
		public AdxPlayData BgmCreate { get { return GetBgm("j_emblem_create"); } }
		public AdxPlayData BgmEnhance { get { return GetBgm("j_emblem_power"); } }

		public GameObject skillPrefab = null;

		public Dictionary<string, AdxPlayData> bgms = new Dictionary<string, AdxPlayData>();

		/// <summary>
		/// Returns null when the named BGM has not loaded yet or was never queued.
		/// </summary>
		private AdxPlayData GetBgm(string filename)
		{
			AdxPlayData adx;
			if (bgms.TryGetValue(filename, out adx))
			{
				return adx;
			}

			return null;
		}
	}
}

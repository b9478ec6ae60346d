/*
 * Holds the rare animation prefab and the play data for a gacha presentation.
 */
using UnityEngine;

using App.View.Direction;
using App;

namespace App
{
	// 読み込んだアセットを保持しておく
	public class GashaPlayLoadedAssets
	{
		public GameObject rareAnimeObj = null;
		public GashaPlayData GashaPlayData { get; set; }
	}
}

/*
 * Queues a fixed list of ten enhancement and awakening sound cue sheets, skipping any the sound
 * manager already holds, and then the riderTop sprite-studio prefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App
{
	public class RiderLoadedAssets
	{
		public GameObject riderTopPrefab;

		public Dictionary<string, Sprite> ItemIconSprites { get; set; }
	}

	public class RiderBatchAssetLoader : BatchAssetLoader
	{
		private RiderLoadedAssets loadedAssets = new RiderLoadedAssets();

		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);
			string[] seCueSheetName = new string[] {
				"kyouka_JNG",
				"kyouka_01",
				"kyouka_02",
				"kyouka_03",
				"kyouka_04",
				"kyouka_card",
				"j_kakusei_MA",
				"j_kakusei_MA_se1",
				"j_kakusei_MA_se2",
				"j_kakusei_MA_se3"
			};
			// ダウンロード処理済みのADXは除外
			foreach (var seName in seCueSheetName)
			{
				// The check uses seName but registration uses adxPlayData.CueName, so a later
				// Initialize skips a sheet only when the loaded cue name equals the requested
				// name.
				if(!Singleton<SoundManager>.Instance.HasAdxData(seName))
					AddPreloadAdxSe(seName, adxPlayData => Singleton<SoundManager>.Instance.AddAdxData(adxPlayData.CueName,adxPlayData));
			}
			
			AddPreloadSpriteStudio("riderTop", "riderTop", prefab => loadedAssets.riderTopPrefab = prefab);
		}

		public RiderLoadedAssets GetLoadedAssets()
		{
			return loadedAssets;
		}
	}
}

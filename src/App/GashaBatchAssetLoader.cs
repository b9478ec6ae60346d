/*
 * Sets up the gacha scene's batch loader. After the base setup, it queues a fixed set of BGM cue
 * sheets and SE cue sheets for preloading. Each entry has a callback that stores the loaded play
 * data in SoundManager under its cue name. "Box_gasha_MA" appears in both lists, so it is queued
 * once as BGM and once as SE.
 */
using System.Collections;

namespace App
{
	/// <summary>
	/// バッチアセットローダー(ガチャ用)
	/// </summary>
	public class GashaBatchAssetLoader : BatchAssetLoader
	{
        #region [Property]
        #endregion

        #region [Function]
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize(Hashtable sceneParams)
        {
            // The base setup runs first, and the preload entries are added after it.
            base.Initialize(sceneParams);

            string[] bgmCueSheets = new string[]
            {
                "Gasya_Muryou10ren_MA",
                "Gasya_MuryouTanpatsu_MA",
                "j_kakin_MA",
                "Gasya_YuryouTanpatsu_MA",
                "j_10ren_rider_level3",
                "j_10ren_rider_level4",
                "j_10ren_rider_level5",
                "j_10ren_rider_level1-2",
                "Box_gasha_MA",
            };
            foreach (string cueSheet in bgmCueSheets)
            {
                // Each cue sheet gets its own callback, which registers the play data under
                // adxPlayData.CueName.
                AddPreloadAdxBgm(cueSheet, adxPlayData => { Singleton<SoundManager>.Instance.AddAdxData(adxPlayData.CueName, adxPlayData); });
            }

            string[] seCueSheets = new string[]
            {
                "Box_gasha_MA",
                "card_normal",
                "card_special",
            };
            foreach (string cueSheet in seCueSheets)
            {
                AddPreloadAdxSe(cueSheet, adxPlayData => { Singleton<SoundManager>.Instance.AddAdxData(adxPlayData.CueName, adxPlayData); });
            }
        }
        #endregion
	}
}

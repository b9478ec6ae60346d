/*
 * Queues the assets for a gacha presentation based on the GashaPlayData in the scene parameters:
 * the rider models and card sprites, the rare animation, and the BGM and SE chosen by gacha type.
 * Loaded sounds are registered in SoundManager, and the other assets are stored on the play data
 * or on loadedAssets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using App;
using App.Model;
using App.View.Direction;
using App.View;

namespace App
{
    // ガチャ演出で使うアセットのローダー
    public class GashaPlayBatchAssetLoader : BatchAssetLoader
    {
        public GashaPlayLoadedAssets loadedAssets = new GashaPlayLoadedAssets();
        public override void Initialize(Hashtable sceneParams)
        {
            base.Initialize(sceneParams);

            // sceneParams must hold a GashaPlayData under this key; if the cast gives null, the
            // loop below throws a NullReferenceException.
            GashaPlayData gashaPlayData = loadedAssets.GashaPlayData = sceneParams[GashaPlayPackage.Keys.GashaPlayData] as GashaPlayData;

            for (int i = 0; i < gashaPlayData.UserRiderList.Count; i++)
            {
                Unit unit = gashaPlayData.UserRiderList[i].unit;

                // 変身後待機フレームで使用する
                if (!gashaPlayData.IsChoice() && i == gashaPlayData.UserRiderList.Count - 1)
                {
                    AddPreloadPrafab3dChar(unit.resource_unit_id, delegate (GameObject obj)
                    {
                        gashaPlayData.MainRiderPrefab = obj;
                    });
                }

                // unit is declared inside the loop body, so each callback stores its sprite under
                // its own unit.id rather than under the last one.
                AddPreloadCharaDeckSprite(unit.resource_unit_id, delegate (Sprite sp)
                {
                    gashaPlayData.CardSpriteDic[unit.id] = sp;
                });
            }

            // Box gacha loads no rare animation, so rareAnimeObj stays null for that type.
            if (gashaPlayData.GashaType != GashaType.Box)
            {
                AddPreloadSpriteStudio("main", "L_rare", delegate (GameObject ss)
                {
                    this.loadedAssets.rareAnimeObj = ss;
                });
            }

            AddPreloadSoundByGasha(gashaPlayData);
        }

        private void AddPreloadSoundByGasha(GashaPlayData data)
        {
            List<string> bgmNames = this.GetBgmNamesByGasha(data);
            foreach (string bgmName in bgmNames)
            {
                // Each cue is registered in SoundManager under its cue name, where the
                // presentation can find it.
                AddPreloadAdxBgm(bgmName, delegate (AdxPlayData adxPlayData)
                {
                    Singleton<SoundManager>.Instance.AddAdxData(adxPlayData.CueName, adxPlayData);
                });

            }

            List<string> seNames = this.GetSeNamesByGasha(data);
            foreach (string seName in seNames)
            {
                AddPreloadAdxSe(seName, delegate (AdxPlayData adxPlayData)
                {
                    Singleton<SoundManager>.Instance.AddAdxData(adxPlayData.CueName, adxPlayData);
                }
                );
            }
        }

        /// <summary>
        /// Free gacha picks the ten-pull or single-pull track from IsLump. Pay and Premium use
        /// Gasya_BGM for a lump pull or more than one rider, so one rider without lump gives
        /// Gasya_YuryouTanpatsu_MA. Every type except Box also adds the level tracks, and any other
        /// type gets an empty list.
        /// </summary>
        private List<string> GetBgmNamesByGasha(GashaPlayData data)
        {
            List<string> namelist = new List<string>();
            switch (data.GashaType)
            {
                case GashaType.Free:
                    namelist.Add(data.GashaRequestData.IsLump ? "Gasya_Muryou10ren_MA" : "Gasya_MuryouTanpatsu_MA");
                    namelist.AddRange(this.GetLevelBgmList());
                    break;
                case GashaType.Pay:
                case GashaType.Premium:
                    namelist.Add(data.GashaRequestData.IsLump || data.UserRiderList.Count > 1 ? "Gasya_BGM" : "Gasya_YuryouTanpatsu_MA");
                    namelist.AddRange(this.GetLevelBgmList());
                    break;
                case GashaType.Box:
                    namelist.Add("Box_gasha_MA");
                    break;
            }

            return namelist;
        }

        /// <summary>
        /// Chooses the card SEs by gacha type; Box gets its own pair, and a type not listed here
        /// gets no SE.
        /// </summary>
        private List<string> GetSeNamesByGasha(GashaPlayData data)
        {
            List<string> namelist = new List<string>();

            switch (data.GashaType)
            {
                case GashaType.Free:
                    namelist.Add("card_normal");
                    namelist.Add("card_special");
                    break;
                case GashaType.Pay:
                case GashaType.Premium:
                    namelist.Add("card_normal");
                    namelist.Add("card_special");
                    namelist.Add("Gasya_Yuryou10ren");
                    break;
                case GashaType.Box:
                    namelist.Add("Box_gasha_MA");
                    namelist.Add("Box_gasha_se1");
                    break;
            }

            return namelist;
        }

        /// <summary>
        /// Builds a new fixed list of level BGM names on each call.
        /// </summary>
        private List<string> GetLevelBgmList()
        {
            return new List<string>() { "j_10ren_rider_level3", "j_10ren_rider_level4", "j_10ren_rider_level5", "j_10ren_rider_level5", "j_10ren_rider_level1-2" };
        }

        public GashaPlayLoadedAssets GetLoadedAssets()
        {
            return loadedAssets;
        }
    }
}

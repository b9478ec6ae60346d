/*
 * Queues the sprite animations, the startup coroutine and the sounds for the animation player.
 * Prefabs are stored in fields as each preload completes, so the fields hold nothing until their
 * loads finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace App
{
    public class DebugAnimationPlayBatchAssetLoader : BatchAssetLoader
    {
        public GameObject clearGradeText;
        public Dictionary<string, GameObject> loginBonusAnimations = new Dictionary<string, GameObject>();
        public GameObject defenseQuestButtonPrefab;
        public override void Initialize(Hashtable sceneParams)
        {
            base.Initialize(sceneParams);

            // A fresh dictionary means a repeated Initialize starts empty; otherwise the Add calls
            // below would throw on keys already present.
            this.loginBonusAnimations = new Dictionary<string, GameObject>();

            AddPreloadSpriteStudio("main", "B_cutin", delegate (GameObject prefab)
            {
                this.loginBonusAnimations.Add("cutin", prefab);
            });

            // The same prefab is stored under both flash keys, and these are the same names that
            // MyPageLoadedAssets defines as constants.
            AddPreloadSpriteStudio("main", "B_loginBonus", delegate (GameObject prefab)
            {
                this.loginBonusAnimations.Add("first_flash", prefab);
                this.loginBonusAnimations.Add("loop_flash", prefab);
            });

            AddPreloadSpriteStudio("main", "E_risult_txt", delegate (GameObject prefab)
            {
                this.clearGradeText = prefab;
            });
            AddPreloadSpriteStudio("main", "B_caution", delegate (GameObject prefab)
            {
                this.defenseQuestButtonPrefab = prefab;
            });
            AddPreloadCoroutine(Singleton<GameManager>.Instance.InitializeSequenceThird());
            
            string[] pickupDeckClickSeAdxList = {
                "kyouka_JNG",
                "kyouka_01",
                "kyouka_02",
                "kyouka_03",
                "kyouka_card",
                "j_kakusei_MA",
                "j_kakusei_MA_se1",
                "j_kakusei_MA_se2",
                "j_kakusei_MA_se3",
                "loginBonus_re1",
                "loginBonus_item",
            };
            
            // Sounds already held by SoundManager are skipped, so only missing cues get loaded.
            // Each loaded cue is then registered under its own cue name.
            foreach (string filename in pickupDeckClickSeAdxList)
            {
                if (Singleton<SoundManager>.Instance.HasAdxData(filename))
                {
                    continue;
                }
                AddPreloadAdxSe(filename, (AdxPlayData adxPlayData) => {
                    Singleton<SoundManager>.Instance.AddAdxData(adxPlayData.CueName, adxPlayData);
                });
            }
        }
        /// <summary>
        /// Returns the live dictionary, which gains entries only as their preloads complete.
        /// </summary>
        public Dictionary<string, GameObject> GetLoginAnimations()
        {
            return this.loginBonusAnimations;
        }
    }
}

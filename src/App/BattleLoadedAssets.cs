/*
 * Keeps one battle's loaded assets in lookup tables and hands them out by id or name, along with
 * single references to the carrier, the background objects and the BGM data. Each Add method keeps
 * the first value stored under a key and ignores later ones, and each Get method returns null when
 * the key is absent. The key-enum overloads turn a preload key into its string id through
 * BattleBatchAssetLoader, so they read the same tables as the string overloads. Clear ends the
 * instance's use: it empties every table and sets it to null, so no Add or Get call may follow it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BattleScene.Logic;

namespace App
{
    public class BattleLoadedAssets
    {
        // キーは小文字
        private Dictionary<string, EffectObject> effectObjects;
        //毎戦闘で変わる戦隊のriderを保持
        private Dictionary<long, GameObject> character = new Dictionary<long, GameObject>();
        //毎戦闘で変わるエフェクトをidが同じなものを保持
        private Dictionary<string, GameObject> effects = new Dictionary<string, GameObject>();
        //毎戦闘で変わるadxDataをidが同じなものを保持
        private Dictionary<string, AdxPlayData> adxDatas = new Dictionary<string, AdxPlayData>();
        //毎戦闘で変わるアニメーションクリップを保持
        private Dictionary<string, AnimationClip> animationClips = new Dictionary<string, AnimationClip>();
        //毎戦闘で変わるスプライトを保持
        private Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        //毎戦闘で変わるテクスチャを保持
        private Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        //キャリア（セリフの立ち絵をつかんでいる）
        private GameObject carrier;
        //共通BGM
        public AdxPlayData CommonBgmPlayData { private get; set; }
        //クエストで指定されているBGM
        public AdxPlayData BgmPlayData { private get; set; }
        public string BgmCueName { get; set; }
        //フィーバー用BGM
        public AdxPlayData FeverBgmPlayData { private get; set; }
        public string FeverBgmCueName { get; set; }
        //Background
        public GameObject Background { get; set; }
        public GameObject BattleBG { get; set; }
        public GameObject BattleBGPlaneAlpha { get; set; }
        public GameObject CardAnimation { get; set; }
        public GameObject CardAnimationSync { get; set; }
        public GameObject RivalCutIn { get; set; }

        /// <summary>
        /// A second call with an id already present leaves the first rider in place, and the same
        /// first-wins rule holds for every Add method here.
        /// </summary>
        public void AddCharacter(long id, GameObject rider)
        {
            if (!this.character.ContainsKey(id))
            {
                this.character.Add(id, rider);
            }
        }
        
        public GameObject GetCharacter(long id)
        {
            GameObject obj = null;
            // TryGetValue leaves obj null on a miss, so an unknown id gives null rather than an
            // exception.
            this.character.TryGetValue(id, out obj);

            return obj;
        }

        public void SetCarrier(GameObject carrier)
        {
            this.carrier = carrier;
        }

        public GameObject GetCarrier()
        {
            return this.carrier;
        }
        
        public void AddEffect(string id, GameObject effect)
        {
            if (!this.effects.ContainsKey(id))
            {
                this.effects.Add(id, effect);
            }
        }

        public GameObject GetEffect(string id)
        {
            GameObject obj = null;
            this.effects.TryGetValue(id, out obj);

            return obj;
        }

        // エフェクトキーで取得
        public GameObject GetEffect(BattleBatchAssetLoader.PreloadEffectKey key)
        {
            GameObject obj = null;
            // The key is turned into the same string id that AddEffect stores under, so effects
            // added by that id can be read through either overload.
            this.effects.TryGetValue(BattleBatchAssetLoader.GetPreloadEffectId(key), out obj);

            return obj;
        }

        public void AddAdx(string id, AdxPlayData data)
        {
            if (!this.adxDatas.ContainsKey(id))
            {
                this.adxDatas.Add(id, data);
            }
        }

        public AdxPlayData GetAdx(string id)
        {
            AdxPlayData data = null;
            this.adxDatas.TryGetValue(id, out data);

            return data;
        }

        // SEキーで取得
        public AdxPlayData GetAdx(BattleBatchAssetLoader.PreloadSEKey key)
        {
            AdxPlayData data = null;
            // Reads the same table as GetAdx(string), using the string id that GetPreloadSEId
            // gives for the key.
            this.adxDatas.TryGetValue(BattleBatchAssetLoader.GetPreloadSEId(key), out data);

            return data;
        }
        
        /// <summary>
        /// Chooses the common BGM first, then the fever BGM, and otherwise falls back to the quest
        /// BGM. For example, a cue in the common bundle gives CommonBgmPlayData even if it also
        /// equals FeverBgmCueName, and any other cue name that differs from FeverBgmCueName gives
        /// BgmPlayData, whether or not it equals BgmCueName.
        /// </summary>
        public AdxPlayData GetBgm(string cueName)
        {
            if (BattleBatchAssetLoader.InCommonAdxBundle(cueName))
            {
                return CommonBgmPlayData;
            }

            if (cueName.CompareTo(FeverBgmCueName) == 0)
            {
                return FeverBgmPlayData;
            }
            
            return BgmPlayData;
        }
        
        public void AddAnimationClip(string name, AnimationClip clip)
        {
            if (!this.animationClips.ContainsKey(name))
            {
                this.animationClips.Add(name, clip);
            }
        }

        public AnimationClip GetAnimationClip(string name)
        {
            AnimationClip clip = null;
            this.animationClips.TryGetValue(name, out clip);
            
            return clip;
        }
        
        //効果の資料
        public void SetEffectObjects(Dictionary<string, EffectObject> dic)
        {
            // A fresh table is built on each call, so earlier effect objects are dropped rather
            // than merged.
            this.effectObjects = new Dictionary<string, EffectObject>();
            
            foreach (var key in dic.Keys)
            {
                // Keys are lowercased so that GetEffectObject matches without regard to case. Two
                // source keys that differ only in case, such as "Fire" and "fire", both become
                // "fire", and Add then throws ArgumentException on the second.
                var key2 = key.ToLower();
                this.effectObjects.Add(key2, dic[key]);
            }
        }
        
        //効果の資料
        public EffectObject GetEffectObject(string id)
        {
            // A null or empty id returns null before the table is touched.
            if (String.IsNullOrEmpty(id))
            {
            	return null;
            }
            // Lowercased to match the keys that SetEffectObjects stored.
            id = id.ToLower();
            EffectObject effectObject = null;
            if (! this.effectObjects.TryGetValue(id, out effectObject))
            {
            }
            return effectObject;
        }
        
        public void AddSprite(string name, Sprite sprite)
        {
            if (!this.sprites.ContainsKey(name))
            {
                this.sprites.Add(name, sprite);
            }
        }
        
        public Sprite GetSprite(string name)
        {
            Sprite sprite = null;
            this.sprites.TryGetValue(name, out sprite);
            
            return sprite;
        }

        /// <summary>
        /// デッキでのキャラの名前(スプライト名)からスプライトを取得
        /// </summary>
        public Sprite GetRiderDeckSprite(long id)
        {
            // Rider id 12 gives the sprite name "deck_12", which is then looked up among the
            // sprites added by name.
            string spriteName = String.Format("deck_{0}", id.ToString());
            return this.GetSprite( spriteName );
        }
        
        public void AddTexture(string name, Texture2D sprite)
        {
            if (!this.textures.ContainsKey(name))
            {
                this.textures.Add(name, sprite);
            }
        }
        
        public Texture2D GetTexture(string name)
        {
            Texture2D sprite = null;
            this.textures.TryGetValue(name, out sprite);

            return sprite;
        }

        /// <summary>
        /// ラウンド数の数字テクスチャを取得
        /// </summary>
        public Texture2D GetRoundNum(int index)
        {
            // Index 3 gives the texture name "round_num3". The index is not range-checked, and an
            // index with no such texture gives null.
            string spriteName = String.Format("round_num{0}", index);
            return this.GetTexture(spriteName);
        }

        public void Clear()
        {
            // Each table is emptied before being set to null, so any other holder of the same
            // instance sees it empty.
            this.character.Clear();
            this.character = null;
            
            this.effects.Clear();
            this.effects = null;

            this.adxDatas.Clear();
            this.adxDatas = null;

            this.animationClips.Clear();
            this.animationClips = null;

            this.sprites.Clear();
            this.sprites = null;

            this.textures.Clear();
            this.textures = null;

            this.effectObjects.Clear();
            this.effectObjects = null;

            this.carrier = null;

            // CommonBgmPlayData is not reset here, so it keeps its value past Clear.
            this.BgmPlayData = null;
            this.BgmCueName = null;
            this.FeverBgmPlayData = null;
            this.FeverBgmCueName = null;
            this.Background = null;
            this.BattleBG = null;
            this.BattleBGPlaneAlpha = null;
            this.CardAnimation = null;
            this.CardAnimationSync = null;
            this.RivalCutIn = null;
        }
    }
}

/*
 * Plays a special-skill effect led by one character, with an optional cut-in first.
 * SetSourceCharacter and SetTargetCharacter build hidden effect models under charaRoot and
 * enemyRoot and remember which source is the leader; OnPlaySpecialCutIn instantiates the cut-in
 * prefab and adds a copy of every source's model to it; OnPlaySpecialSkill prepares the
 * background, positions and camera, then plays the leader's effect. The effect id comes from the
 * leader model, while positioning and facing use only the first source and the first target.
 */
using System;
using App;
using BattleScene.Logic;
using UnityEngine;

namespace BattleScene.UI
{
    /// <summary>
    /// 必殺エフェクト再生用コンポーネント
    /// ※BattleEffectSpecialComboでは流用しないので注意
    /// </summary>
    public class BattleEffectSpecial : BattleEffectSpecialBase
    {
        /// <summary>
        /// 指揮スの番号
        /// </summary>
        private int liderIndex;

        /// <summary>
        /// Models are appended in call order; liderIndex takes the position of the model flagged as
        /// leader, stays 0 when none is flagged and ends on the last flagged one when several are.
        /// </summary>
        public override void SetSourceCharacter(long unitId, bool isLeader)
        {
            BattleModelForEffect model = new BattleModelForEffect(unitId, this.charaRoot, false, true);

            this.sourceModel.Add(model);

            if (isLeader)
            {
                this.liderIndex = this.sourceModel.IndexOf(model);
            }
        }

        public override void SetTargetCharacter(long unitId, float scale)
        {
            BattleModelForEffect model = new BattleModelForEffect(unitId, this.enemyRoot, false, true);
            model.SetScale(scale);

            // Targets scaled above 1 get a hit component on the model's parent transform, the
            // holder the model was placed under, set up with the source list as it stands when
            // this is called.
            if (scale > 1)
            {
                Transform parentObj = model.viewObj.transform.parent;

                if (parentObj != null)
                {
                    BattleEffectSpecialBase.BattleEffectSpecialBaseHit hitComponent = parentObj.gameObject.AddComponent<BattleEffectSpecialBase.BattleEffectSpecialBaseHit>();
                    hitComponent.Setup(model, scale, this.sourceModel);
                }
            }

            this.targetModel.Add(model);
        }

        /// <summary>
        /// 必殺エフェクト再生の準備
        /// </summary>
        private bool PreparationSpecialSkill()
        {
            // エフェクトリソース
            EffectObject effObj = this.GetEffectObject(this.sourceModel[this.liderIndex].GetSpecialEffectId());

            // Without an effect object nothing is built, and OnPlaySpecialSkill falls back to the
            // leader's damage effect.
            if (effObj == null)
            {
                Debug.LogError("EffectObject is not found by " + this.sourceModel[this.liderIndex].GetSpecialEffectId());
                return false;
            }
            else
            {
                this.effObjCtrl = new EffectObjectController(effObj);
            }

            // The range type decides how far the first source steps back, which background is
            // used, which way the target faces and whether the camera animation runs.
            EffectObjectController.RangeType attackType = this.effObjCtrl.GetRangeType();

            this.SetSpCamera();

            float backX;

            // Near and Far take the nearOffset and farOffset values; Unique and any other type
            // keep the source on the battle position.
            switch (attackType)
            {
                case EffectObjectController.RangeType.Near:
                    backX = nearOffset;
                    break;
                case EffectObjectController.RangeType.Far:
                    backX = farOffset;
                    break;
                case EffectObjectController.RangeType.Unique:
                default:
                    backX = 0;
                    break;
            }

            GameObject bg = null;
            Vector3 bgPosition = Vector3.zero;

            if (attackType == EffectObjectController.RangeType.Unique)
            {
                bg = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.SpecialSkillBGRate);
                bgPosition = BgRarePos;
            }
            else
            {
                bg = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.SpecialSkillBGNormal);
                bgPosition = Vector3.zero;
            }

            BattleAssert.UnexpectedCheck(bg, null);

            GameObject newBg = UnityEngine.GameObject.Instantiate(bg) as GameObject;
            newBg.transform.SetParent(this.bgRoot.transform, false);
            newBg.transform.localPosition = bgPosition;

            // バトルポジション
            Vector3 battlePosition = this.gameObject.transform.position;

            // 自分キャラ移動しXがbackX分後に下がる
            Vector3 leftCharaPosition = new Vector3(battlePosition.x - backX, battlePosition.y, battlePosition.z);
            // Positions and shows sourceModel[0], not the leader; with backX 2 this source stands
            // 2 units lower on x than the battle position.
            this.sourceModel[0].SetPosition(leftCharaPosition);
            this.sourceModel[0].Activate();

            // 敵キャラ表示
            if (this.targetModel.Count > 0)
            {
                // 移動
                this.targetModel[0].SetPosition(battlePosition);
                this.targetModel[0].Activate();

                // 向きを変える
                if (attackType == EffectObjectController.RangeType.Unique)
                {
                    this.targetModel[0].SetRotation(BattleEffectSpecialBase.UniquRot);
                }
                else
                {
                    this.targetModel[0].SetRotation(BattleEffectSpecialBase.LeftRot);
                }
            }

            // レンダリングしてなくてもアニメーションさせるRootMotionをオンにする
            this.sourceModel[0].SetUpdateWhenOffscreen();

            // キャラの移動に合わせてカメラのセンターも移動する
            Vector3 beforeCenterPos = this.spCamCenter.transform.position;
            // The camera center moves by half of backX, the midpoint of the source's shift; with
            // backX 2 it moves 1 unit toward negative x.
            this.spCamCenter.transform.position = new Vector3(beforeCenterPos.x - (backX / 2), beforeCenterPos.y, beforeCenterPos.z);

            // エフェクトにカメラを設定
            this.effObjCtrl.SetCameraObj(this.spCamMain);
            this.effObjCtrl.SetWorldRootObj(this.bgRoot);

            this.SetCameraZoom();
            this.SetCameraShake();
            this.SetAnimationClip();

            // Other attacks turn the source with RightRot and skip the camera animation; Unique
            // attacks rely on the camera animation, and if it fails to start, preparation stops
            // before spCamRoot is shown.
            if (attackType != EffectObjectController.RangeType.Unique)
            {
                this.sourceModel[0].SetRotation(BattleEffectSpecialBase.RightRot);
            }
            else
            {
                // アニメールを再生
                if (!this.cameraAnimation.Play(true))
                {
                    Debug.LogError("Camera Animation is failed [" + this.sourceModel[this.liderIndex].unitId + "] " + effObj.name + "[" + effObj.spAttackRange + "]");
                    return false;
                }
            }

            // Reached only on success, so a failed preparation leaves the special camera inactive.
            this.spCamRoot.SetActive(true);

            return true;
        }

        protected override bool OnPlaySpecialSkill()
        {
            // Skipping all effects or a failed preparation falls through to the fallback below; on
            // success the leader plays the effect with its Special motion, keeps animating, and
            // hit effects are scheduled on the first target.
            if (!this.Context.IsSkipAll && this.PreparationSpecialSkill())
            {
                this.sourceModel[this.liderIndex].PlayDamageEffect(this.effObjCtrl);
                this.sourceModel[this.liderIndex].SetAlwaysAnimate();

                if (this.targetModel.Count > 0)
                {
                    this.spHitEffect = this.targetModel[0].CreateSpHitEffect(this.effObjCtrl);
                }
                return true;
            }

            // The fallback stores a controller for the leader's special effect id bound to its own
            // view and reports false, without playing it here.
            this.effObjCtrl = this.sourceModel[this.liderIndex].GetDamageEffect();

            return false;
        }

        protected override bool OnPlaySpecialCutIn(Action callback)
        {
            // The prefab is loaded once and kept in prefabSpecialCutIn for later calls.
            if (this.prefabSpecialCutIn == null)
            {
                this.prefabSpecialCutIn = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.SpecialCutIn);
            }

            BattleAssert.UnexpectedCheck(this.prefabSpecialCutIn, null);

            GameObject obj = UnityEngine.GameObject.Instantiate(this.prefabSpecialCutIn) as GameObject;

            // Passing true keeps the prefab's world placement when it is parented under this
            // object.
            obj.transform.SetParent(this.gameObject.transform, true);

            BattleSpCutIn SpCutIn = obj.GetComponent<BattleSpCutIn>();

            uint unitsCount = (uint)this.sourceModel.Count;

            SpCutIn.SetDisplayCharacterNum(unitsCount);

            uint unitNo = 0;
            BattleLoadedAssets loadedAssets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
            // Each source gives a fresh copy of its preloaded character, numbered from 0 in source
            // order; a missing asset logs and returns false before the sound and Play, so the
            // callback is not handed on.
            foreach (BattleModelForEffect source in sourceModel)
            {
                long id = source.unitId;
                string address = "AB/Private/Character/" + id + "/" + id;
                var gameobj = loadedAssets.GetCharacter(id);
                if (gameobj == null)
                {
                    Debug.LogError("Model :" + address);
                    return false;
                }

                var model = GameObject.Instantiate(gameobj);
                if (model == null)
                {
                    return false;
                }

                SpCutIn.AddCharacter(unitNo++, model.transform);
            }

            Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.SpecialSkillCutIn);

            SpCutIn.Play(callback);

            return true;
        }

        /// <summary>
        /// Looks the id up in the preloaded battle assets; PreparationSpecialSkill handles a null
        /// result.
        /// </summary>
        private EffectObject GetEffectObject(string effectId)
        {
            App.BattleLoadedAssets loadedAssets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
            return loadedAssets.GetEffectObject(effectId);
        }
    }
}

/*
 * Plays a combo special effect in which several characters act together. CreateComboEffect loads
 * the combo effect object and creates one source model for each character listed in it;
 * SetTargetCharacter adds enemies; OnPlaySpecialCutIn shows the combo cut-in with every source;
 * OnPlaySpecialSkill places all sources and targets at one battle position, starts the effect and
 * forces each source into its combo motion. Unlike BattleEffectSpecial there is no leader and no
 * range type, so the rare background and the UniquRot target pose are always used.
 */
using System;
using System.Collections.Generic;
using App;
using BattleScene.Logic;
using UnityEngine;

namespace BattleScene.UI
{
    /// <summary>
    /// コンボエフェクトの再生処理
    /// </summary>
    public class BattleEffectSpecialCombo : BattleEffectSpecialBase
    {
        public void CreateComboEffect(int comboId)
        {
            App.BattleLoadedAssets loadedAssets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();

            // Builds the effect id by zero-padding the combo id to four digits, so combo 12 looks
            // up "combo0012", while 12345 stays "combo12345".
            EffectObject effObj = loadedAssets.GetEffectObject("combo" + comboId.ToString().PadLeft(4, '0'));

            this.effObjCtrl = new EffectObjectController(effObj);

            // Must follow the controller's creation, since the character list is read from it.
            this.SetComboCharacter();
        }

        private void SetComboCharacter()
        {
            List<ComboCharacterProperty> comboProperties = this.effObjCtrl.GetComboCharacterProperty();

            // With no character list the source list stays empty.
            if (comboProperties == null)
            {
                return;
            }

            foreach (ComboCharacterProperty comProp in comboProperties)
            {
                // long.Parse throws on an id that is not a number.
                long unitId = long.Parse(comProp.id);
                BattleModelForEffect model = new BattleModelForEffect(unitId, this.charaRoot, false, true);

                // A character whose model could not be created still passes a null view to the
                // controller, so every listed character is passed in list order, but it is left
                // out of sourceModel.
                if (model.viewObj == null)
                {
                    this.effObjCtrl.AddViewObj(null);
                    continue;
                }

                // The combo clip is swapped in before the view is registered and the model joins
                // the sources.
                model.AddComboAnimation(comProp.animationClip);
                this.effObjCtrl.AddViewObj(model.viewObj);
                this.sourceModel.Add(model);
            }
        }

        public override void SetTargetCharacter(long unitId, float scale)
        {
            // Uses the default constructor options, so the target has no shadow and isScale false,
            // unlike the targets of BattleEffectSpecial.
            BattleModelForEffect model = new BattleModelForEffect(unitId, this.enemyRoot);
            model.SetScale(scale);

            // Same hit component setup as BattleEffectSpecial uses for targets scaled above 1.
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

        private void PreparationSpecialSkill()
        {
            this.SetSpCamera();

            GameObject bg = null;
            Vector3 bgPosition = Vector3.zero;

            {
                // Always the rare background, placed at BgRarePos.
                bg = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.SpecialSkillBGRate);
                bgPosition = BgRarePos;
            }

            BattleAssert.UnexpectedCheck(bg, null);

            GameObject newBg = UnityEngine.GameObject.Instantiate(bg) as GameObject;
            newBg.transform.SetParent(this.bgRoot.transform, false);
            newBg.transform.localPosition = bgPosition;

            // Battle position
            Vector3 battlePosition = this.gameObject.transform.position;

            // Every source shares the same battle position.
            foreach (BattleModelForEffect model in this.sourceModel)
            {
                model.SetPosition(battlePosition);
                model.Activate();
            }

            // Display Enemy.
            if (this.targetModel.Count > 0)
            {
                // Every target, not only the first, is placed, turned to UniquRot and shown.
                foreach (BattleModelForEffect model in this.targetModel)
                {
                    model.SetPosition(battlePosition);
                    model.SetRotation(BattleEffectSpecialBase.UniquRot);
                    model.Activate();
                }
            }

            this.effObjCtrl.SetCameraObj(this.spCamMain);
            this.effObjCtrl.SetWorldRootObj(this.bgRoot);
            this.SetCameraZoom();
            this.SetCameraShake();
            this.SetAnimationClip();

            // Started with false, where BattleEffectSpecial passes true; the return value is
            // ignored, so preparation always goes on to show spCamRoot.
            this.cameraAnimation.Play(false);

            this.spCamRoot.SetActive(true);
        }

        protected override bool OnPlaySpecialCutIn(Action callback)
        {
            if (this.prefabSpecialCutIn == null)
            {
                // Uses the combo cut-in prefab, kept in prefabSpecialCutIn after the first call.
                this.prefabSpecialCutIn = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.SpecialCutInCombo);
            }

            BattleAssert.UnexpectedCheck(this.prefabSpecialCutIn, null);

            GameObject obj = UnityEngine.GameObject.Instantiate(this.prefabSpecialCutIn) as GameObject;

            obj.transform.SetParent(this.gameObject.transform, true);

            BattleSpCutIn SpCutIn = obj.GetComponent<BattleSpCutIn>();

            uint unitsCount = (uint)this.sourceModel.Count;

            SpCutIn.SetDisplayCharacterNum(unitsCount);

            uint unitNo = 0;
            App.BattleLoadedAssets loadedAssets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
            // Same per-source copy as the single cut-in; a missing character asset returns false
            // before the combo sound and Play.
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

                var model = UnityEngine.GameObject.Instantiate(gameobj);
                if (model == null)
                {
                    return false;
                }

                SpCutIn.AddCharacter(unitNo++, model.transform);
            }

            Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.SpecialSkillComboCutIn);

            SpCutIn.Play(callback);

            return true;
        }

        protected override bool OnPlaySpecialSkill()
        {
            // When everything is skipped nothing is prepared and effObjCtrl stays as
            // CreateComboEffect built it.
            if (!this.Context.IsSkipAll)
            {
                this.PreparationSpecialSkill();
                this.effObjCtrl.PlayEffect(true);

                // Each source is forced into its combo motion, kept animating while off screen and
                // set to animate always.
                foreach (BattleModelForEffect model in this.sourceModel)
                {
                    model.ForcingSetComboAnimation();
                    model.SetUpdateWhenOffscreen();
                    Debug.Log("SetAnim : " + Time.realtimeSinceStartup);
                    model.SetAlwaysAnimate();
                }

                // Hit effects are created only from the first target.
                if (this.targetModel.Count > 0)
                {
                    this.spHitEffect = this.targetModel[0].CreateSpHitEffect(this.effObjCtrl);
                }

                return true;
            }

            return false;
        }
    }
}

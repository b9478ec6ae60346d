/*
 * Wraps one unit's character model for use in effect scenes. The constructor creates a holder
 * object named child, under root when one is given, then instantiates the preloaded character
 * under it, hidden until Activate, with a shader manager, an animation controller and an optional
 * shadow. Position, rotation and scale are set on the holder, so these setters leave the model's
 * own transform as it is, while animation and effect calls go to the animation controller and
 * EffectObjectController. Destroy removes the shadow, the holder with the model below it, and the
 * animation controller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.UI
{
    /// <summary>
    /// エフェクトで使用するモデルの処理
    /// </summary>
    public class BattleModelForEffect
    {
        /// <summary>影を地面からちょっと浮かせる高さ</summary>
        private const float ShadowFloatHeight = 0.001f;

        /// <summary>
        /// モデルのアニメーション制御
        /// </summary>
        private BattleModelForEffectAnim anim;

        /// <summary>
        /// 親となる何もしないGameObject
        /// </summary>
        private GameObject root;

        /// <summary>
        /// root直下に付ける、モデル首元用のGameObject(大体のエフェクトは首元に紐付いているので、首元で回している)
        /// </summary>
        private GameObject child;

        /// <summary>
        /// モデル用のシェーダー制御
        /// </summary>
        private BattleScene.Logic.BattleResourceManager.ShaderManager shaderManager;

        /// <summary>
        /// 影オブジェクト
        /// </summary>
        private GameObject shadowObj;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleModelForEffect(long unitId, GameObject root = null, bool enableShadow = false, bool isScale = false)
        {
            this.unitId = unitId;
            this.root = root;
            // The holder is made even when root is null; it then stays at the scene root.
            this.child = new GameObject("child");

            if (root != null)
            {
                this.child.transform.SetParent(this.root.transform, false);
            }

            // Create needs child to exist so the model can be parented to it.
            this.Create(this.unitId, enableShadow, isScale);
        }

        /// <summary>
        /// Unit ID.(キャラクターIDではない)
        /// </summary>
        public long unitId { get; private set; }

        /// <summary>
        /// モデルの表示物
        /// </summary>
        public GameObject viewObj { get; private set; }

#region Create
        /// <summary>
        /// モデルの生成
        /// </summary>
        /// <param name="id"> ! caution is not character id </param>
        private void Create(long id, bool enableShadow, bool isScale)
        {
            App.BattleLoadedAssets loadedAssets = Singleton<BattleScene.Logic.BattleResourceManager>.Instance.GetLoadedAssets();
            var gameObj = loadedAssets.GetCharacter(id);
            // On a missing asset or a failed instantiation Create logs and returns early, leaving
            // viewObj, shaderManager and anim null; BattleEffectSpecialCombo checks viewObj for
            // this case.
            if (gameObj == null)
            {
                Debug.LogError("Model is null :" + id);
                return;
            }

            this.viewObj = GameObject.Instantiate(gameObj) as GameObject;

            if (this.viewObj == null)
            {
                Debug.LogError("viewObj is null :" + id);
                return;
            }

            // Parented without keeping world position, so the model sits at the holder's origin
            // and follows its transform.
            this.viewObj.transform.SetParent(this.child.transform, false);
            this.shaderManager = new BattleScene.Logic.BattleResourceManager.ShaderManager(this.viewObj);
            this.anim = new BattleModelForEffectAnim(this.viewObj, isScale);

            // Stays hidden until Activate, which the effect classes call after positioning.
            this.viewObj.SetActive(false);

            // The shadow is placed 0.001 units up, slightly above the ground under the model.
            if (enableShadow)
            {
                this.shadowObj = Singleton<BattleUIManager>.Instance.BattleEffect.CreateModelShadow(this.viewObj.transform, new Vector3(0.0f, ShadowFloatHeight, 0.0f));
            }
        }
#endregion

#region SettingCharacters

        public void ApplyAmbientColor()
        {
            // Does nothing when the shader manager was not created or when no battle background is
            // cached.
            if (this.shaderManager != null && Singleton<BattleBG>.CachedInstance != null)
            {
                Color ambientColor = Singleton<BattleBG>.CachedInstance.AmbientColor;
                this.shaderManager.SetAmbientColor(ambientColor);
            }
        }

        public void SetLayer(int layerNo)
        {
            BattleUIUtilitity.SetLayer(this.viewObj, layerNo, true);
        }

        public void Activate()
        {
            this.viewObj.SetActive(true);
        }
#endregion

#region Effect
        /// <summary>
        /// キャラクターごとの必殺のエフェクトの設定が設定されているエフェクトID
        /// </summary>
        public string GetSpecialEffectId()
        {
            // Looks up the unit's effect record by unit id and returns its special attack effect
            // id, or null when the unit has no record.
            App.Model.UnitEffect data = App.Data.UnitEffect.GetByKey(this.unitId);

            if (data == null)
            {
                return null;
            }

            return data.special_attack;
        }

        /// <summary>
        /// Builds a controller from that id bound to this model's view, without playing it.
        /// </summary>
        public EffectObjectController GetDamageEffect()
        {
            return new EffectObjectController(this.GetSpecialEffectId(), this.viewObj);
        }

        /// <summary>
        /// Registers this view with the given effect, plays it and forces the Special motion.
        /// </summary>
        public void PlayDamageEffect(EffectObjectController effect)
        {
            effect.AddViewObj(this.viewObj);
            effect.PlayEffect(true);
            this.anim.ForcingSetAnimation(BattleModelForEffectAnim.AnimationType.Special);
        }

        /// <summary>
        /// 必殺技のヒットエフェクト生成
        /// EffectObjectController.GetSpHitEffectObjectの一覧から生成。
        /// </summary>
        public List<EffectObjectController> CreateSpHitEffect(EffectObjectController effObjCtrl)
        {
            // Returns null for a null controller and an empty list when the controller has no hit
            // properties.
            if (effObjCtrl == null)
            {
                return null;
            }

            // 必殺技のヒットエフェクトのプロパティを取得
            List<ObjectProperty> properties = effObjCtrl.GetSpHitEffectObject();

            List<EffectObjectController> effectionList = new List<EffectObjectController>();

            if (properties != null)
            {
                foreach (ObjectProperty op in properties)
                {
                    EffectObjectController spHitEffect = new EffectObjectController(op.id, this.viewObj);
                    effectionList.Add(spHitEffect);

                    // Each hit is scheduled after op.time through BattleManager's non-stop timer;
                    // the list is returned at once, before any of them plays, and each callback
                    // checks view and anim again because the model may be gone by then.
                    BattleScene.Logic.BattleManager.NonStopTimeWaitCoroutine(() =>
                    {
                        // 必殺エフェクトを取り外したため、エフェクトが取得できない場合があるので
                        // エフェクトを取得できたらエフェクトを再生するチェックを入れる
                        if (spHitEffect != null)
                        {
                            spHitEffect.PlayEffect(true);
                        }

                        // 必殺技受けのモーションに変えておく
                        // 必殺技前後で敵が消えた場合にビューオブジェクトが存在しない場合がある
                        if (this.viewObj != null && this.anim != null)
                        {
                            this.anim.ForcingSetAnimation(BattleModelForEffectAnim.AnimationType.Damage);
                        }
                    }, op.time);
                }
            }

            return effectionList;
        }

        /// <summary>
        /// アニメーションするときに差し替えるアニメーションクリップを加える
        /// </summary>
        /// <param name="clipId"> clipId to be replaced </param>
        public void AddComboAnimation(string clipId)
        {
            this.anim.ReplacementComboAnimation(clipId);
        }
#endregion

#region Animation
        public void SetAlwaysAnimate()
        {
            this.anim.SetAlwaysAnimate();
        }

        public void ForcingSetComboAnimation()
        {
            this.anim.ForcingSetAnimation(BattleModelForEffectAnim.AnimationType.Combo);
        }

        /// <summary>
        /// レンダリングしてなくてもアニメーションさせるRootMotionをオンにする
        /// 必殺技で移動したキャラクターを非表示にしてから表示すると指定したポジションじゃない位置に表示されるため
        /// </summary>
        public void SetUpdateWhenOffscreen()
        {
            // Looks for the body mesh at the fixed path geo_Gp/bodyGeo below the model; a model
            // without it logs an error and is left as it is.
            Transform bodyTransform = this.viewObj.transform.Find("geo_Gp/bodyGeo");
            GameObject go = bodyTransform != null ? bodyTransform.gameObject : null;

            if (go == null)
            {
                Debug.LogError("geo_Gp/bodyGeo is null :" + this.viewObj.name);
                return;
            }

            SkinnedMeshRenderer skin = go.GetComponent<SkinnedMeshRenderer>();

            // レンダリングしてなくてもアニメーションさせるRootMotionをオンにする
            skin.updateWhenOffscreen = true;
        }
#endregion

#region TransformChange
        /// <summary>
        /// Transform setters act on the holder, so the model moves, scales and turns together with
        /// anything else attached to the holder.
        /// </summary>
        public void SetPosition(Vector3 pos)
        {
            this.child.transform.position = pos;
        }

        public Vector3 GetPosition()
        {
            return this.child.transform.position;
        }

        /// <summary>
        /// Uniform scale: 1.5 gives (1.5, 1.5, 1.5).
        /// </summary>
        public void SetScale(float scale)
        {
            this.child.transform.localScale = new Vector3(scale, scale, scale);
        }

        public Vector3 GetScaleVector()
        {
            return this.child.transform.localScale;
        }

        /// <summary>
        /// Sets the holder's world rotation from Euler angles in degrees.
        /// </summary>
        public void SetRotation(Vector3 rot)
        {
            this.child.transform.rotation = Quaternion.Euler(rot.x, rot.y, rot.z);
        }

        public void SetAnimation(BattleModelForEffectAnim.AnimationType type, BattleModelForEffectAnim.OnAnimCallback callback)
        {
            this.anim.SetAnimation(type, callback);
        }

        public void SetAnimationSpeed(float speed)
        {
            this.anim.SetSpeed(speed);
        }
#endregion

#region DeleteResources
        /// <summary>
        /// Each part is nulled after removal, so a second call does nothing.
        /// </summary>
        public void Destroy()
        {
            if (this.shadowObj != null)
            {
                BattleScene.Logic.BattleResourceManager.DestoryResource(this.shadowObj);
                this.shadowObj = null;
            }

            if (this.child != null)
            {
                // Destroying the holder also removes the model parented to it.
                GameObject.Destroy(this.child);
                this.child = null;
            }

            if (this.anim != null)
            {
                this.anim.Destory();
                this.anim = null;
            }
        }
#endregion
    }
}

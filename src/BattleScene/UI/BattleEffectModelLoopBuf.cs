/*
 * Shows a buff as a prefab effect spawned under a root transform and kept looping until released.
 * Create loads the prefab through the battle resource manager, spawns and parents it, looks up its
 * impact child and registers with the game time controller. The stage queries then read the active
 * flags of the impact child and the effect. Visibility is applied by toggling every child
 * renderer. Game-speed changes reuse that same toggle, hiding everything while the game is stopped
 * and restoring the remembered visibility otherwise. Release detaches and deactivates the effect
 * and unregisters from the time controller.
 */
using App.Util;
using static BattleScene.Logic.BattleResourceManager;
using Effect;
using UnityEngine;

using static App.Model.AbilityDetail;
using BattleScene.Logic;

namespace BattleScene.UI
{
    public class BattleEffectModelLoopBuf : IBattleEffectModelBuf, IBattleGameTimeScalable
    {
        private const float StopSmoothlyTime = 1.0f;      // エフェクトをスムーズに終了させるのにかかる時間.
        private const float StartAnimTime = 1.0f;         // 開始エフェクトの再生にかかる時間.
        private const float LoopAnimTime = 1.0f;         // ループエフェクトの再生にかかる時間.

        /// <summary>
        /// Null until Create spawns it, and it stays null if the prefab is missing or spawning
        /// fails; the later methods check for that.
        /// </summary>
        protected GameObject effect;

        private GameObject impactObject;    // ヒットオブジェクト.

        protected readonly EffectId effectId;
        private readonly Transform rootTransform;

        /// <summary>
        /// Remembered visibility, starting as visible; OnSpeedChanged uses it to restore renderers
        /// after a stop.
        /// </summary>
        private bool isVisible = true;

        /// <summary>
        /// Set only when Create gets past spawning, so Release unregisters only what was actually
        /// registered.
        /// </summary>
        private BattleGameTimeController timeController;

        /// <summary>
        /// 初期化.
        /// </summary>
        public BattleEffectModelLoopBuf(EffectId id, Transform root)
        {
            effectId = id;
            rootTransform = root;
        }

        /// <summary>
        /// 作成時に呼ばれる.
        /// </summary>
        protected virtual void OnCreate()
        {
        }

        public void Create(EffectId id)
        {
            // The asset name comes from the stored effectId; the id argument is not used.
            var load_prefab_source = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(App.BattleBatchAssetLoader.GetAbilityEffectName(effectId));
            if (load_prefab_source == null)
            {
                Debug.LogError("prefab is not found.");
                return;
            }
            else
            {
                effect = App.Util.EffectSpawnManager.Instance.Spawn(load_prefab_source);
                if (effect == null) { return; }
                // Local position and rotation are zeroed, then SetParent with worldPositionStays
                // false keeps them, so the effect sits at the root's origin.
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localRotation = Quaternion.identity;
                effect.transform.SetParent(rootTransform, false);

                BattleEffect.setXffectComponentScale(effect, Vector3.one);
            }

            // インパクトオブジェクトを取得.
            var impact = effect.transform.Find("XffectObj_impact");
            if (impact != null)
            {
                impactObject = impact.gameObject;
            }
            else
            {
                Debug.LogError("impact object is not found.");
            }

            this.timeController = Singleton<BattleGameTimeController>.Instance;
            this.timeController.AddScalableTarget(this);

            OnCreate();
        }

        public void PlayStartEffect(EffectId id)
        {
        }

        public bool IsStartEffectCompleted(EffectId id)
        {
            if (impactObject != null)
            {
                // The start stage counts as finished once the impact child has deactivated itself.
                return !impactObject.activeSelf;
            }
            return false;
        }

        public float StartEffectLength(EffectId id)
        {
            return StartAnimTime;
        }

        public void PlayLoopEffect(EffectId id)
        {
        }

        public float LoopEffectLength(EffectId id)
        {
            return LoopAnimTime;
        }

        public void PlayEndEffect(EffectId id)
        {
            if (effect == null)
            {
                return;
            }
            // Without a StatusFxController nothing is stopped, so IsEndEffectCompleted stays false
            // while the effect remains active.
            var fx = effect.GetComponent<StatusFxController>();
            if (fx != null)
            {
                fx.StopSmoothly();
            }
        }

        public bool IsEndEffectCompleted(EffectId id)
        {
            if (effect != null)
            {
                // The end is complete once the effect object is inactive; with no effect it is
                // complete at once.
                return !effect.activeSelf;
            }
            return true;
        }

        public float EndEffectLength(EffectId id)
        {
            return StopSmoothlyTime;
        }

        public void SetVisible(EffectId id, bool bVisible)
        {
            // Does nothing when the value is unchanged; otherwise every renderer, including those
            // on inactive children, is switched.
            if( effect != null && isVisible != bVisible)
            {
                var renderers = effect.GetComponentsInChildren<Renderer>(true);
                foreach (var renderer in renderers)
                {
                    renderer.enabled = bVisible;
                }
                isVisible = bVisible;
            }
        }

        public void Release(EffectId id)
        {
            if (effect != null)
            {
                // Detached from the root before deactivation, so it no longer follows that
                // transform.
                effect.transform.SetParent(null);
                effect.SetActive(false);
            }

            // The null check and reset stop a second Release, or a Create that failed early, from
            // unregistering again.
            if( timeController != null )
            {
                timeController.RemoveScalableTarget( this );
                timeController = null;
            }
        }

        public void OnSpeedChanged(BattleGameTimeController.GameSpeedType type, float gameSpeedScale)
        {
            bool isStop = ( type == BattleGameTimeController.GameSpeedType.Stop );

            if (effect != null)
            {
                var renderers = effect.GetComponentsInChildren<Renderer>(true);
                foreach (var renderer in renderers)
                {
                    // Stop hides everything; any other speed restores the state last set by
                    // SetVisible, so a hidden buff stays hidden after resuming.
                    renderer.enabled = isStop ? false : isVisible;
                }
            }
        }
    }
}

/*
 * Groups aura buffs by EffectId and drives one shared outline shader from them, instead of
 * spawning an object per buff. Each BattleEffectModelAuraBuf forwards Create, SetVisible and
 * Release to a BattleEffectModelAuraManager. The manager keeps one AuraInfo per EffectId, which
 * holds that id's visible and hidden instances. After each visibility change or removal, the
 * manager picks an AuraInfo that still has a visible instance and sets the outline colour from a
 * static colour table. It switches the shader to the aura type on first use and resets it once no
 * aura is visible. The buff's own start, loop and end stages do nothing and report fixed lengths.
 */
using System.Collections.Generic;
using static BattleScene.Logic.BattleResourceManager;
using UnityEngine;

using static App.Model.AbilityDetail;
using BattleScene.Logic;

namespace BattleScene.UI
{
    /// <summary>
    /// オーラクラス.
    /// <para>
    /// オーラはShaderを利用しているので特殊で、共通Shaderを利用するため、利用中と停止中で個別にManagerで管理する必要がある.
    /// そのため、他のエフェクトと違ってSpawnなどを利用しない.
    /// </para>
    /// </summary>
    public class BattleEffectModelAuraBuf : IBattleEffectModelBuf
    {
        /// <summary>
        /// Key the manager uses to choose both the AuraInfo bucket and the outline colour; being
        /// readonly, an instance never moves between buckets.
        /// </summary>
        public readonly EffectId EffectId;
        /// <summary>
        /// The factory passes the same manager to every aura buff it creates, so all of them share
        /// one shader state.
        /// </summary>
        private readonly BattleEffectModelAuraManager auraManager;

        public BattleEffectModelAuraBuf(EffectId id, BattleEffectModelAuraManager auraManager)
        {
            this.EffectId = id;
            this.auraManager = auraManager;
        }

        public void Create(EffectId id)
        {
            // Registers the instance as visible, but the shader is not changed here; it only
            // changes on the next manager SetVisible or Remove call.
            auraManager.Add(this);
        }

        public void PlayStartEffect(EffectId id)
        {
        }

        public bool IsStartEffectCompleted(EffectId id)
        {
            // Nothing is played, so the start stage counts as finished at once and its length is
            // zero.
            return true;
        }

        public float StartEffectLength(EffectId id)
        {
            return 0.0f;
        }

        public void PlayLoopEffect(EffectId id)
        {
        }

        public float LoopEffectLength(EffectId id)
        {
            // Fixed loop length reported to the caller; no animation backs it.
            return 3.0f;
        }

        public void PlayEndEffect(EffectId id)
        {
        }

        public bool IsEndEffectCompleted(EffectId id)
        {
            return true;
        }

        public float EndEffectLength(EffectId id)
        {
            return 0.0f;
        }

        public void SetVisible(EffectId id, bool bVisible)
        {
            // Visibility is tracked per instance in the manager, which recomputes the shader
            // colour on each call.
            auraManager.SetVisible(this, bVisible);
        }

        public void Release(EffectId id)
        {
            // If this was the last instance of its id, the manager drops that id's bucket and
            // resets the shader when no aura stays visible.
            auraManager.Remove(this);
        }
    }

    /// <summary>
    /// オーラ管理クラス.
    /// </summary>
    public class BattleEffectModelAuraManager
    {
        private readonly ShaderManager shaderManager;
        /// <summary>
        /// Outline colour per aura EffectId, filled once in the static constructor; an id missing
        /// here cannot drive the shader.
        /// </summary>
        private static readonly Dictionary<EffectId, Color> colorDics;
        /// <summary>
        /// Outline width applied each time SetVisible finds a visible aura.
        /// </summary>
        private const float AuraOutLineSize = 0.02f;

        /// <summary>
        /// オーラエフェクト管理データ.
        /// </summary>
        private class AuraInfo
        {
            public readonly EffectId EffetcId;
            /// <summary>
            /// SetVisible removes an instance from both lists before adding it to one, which keeps
            /// the split between visible and hidden consistent.
            /// </summary>
            private List<BattleEffectModelAuraBuf> visibles = new List<BattleEffectModelAuraBuf>();
            private List<BattleEffectModelAuraBuf> invisiables = new List<BattleEffectModelAuraBuf>();

            public AuraInfo(EffectId id)
            {
                this.EffetcId = id;
            }

            /// <summary>
            /// 追加処理.
            /// </summary>
            public void Add(BattleEffectModelAuraBuf instance)
            {
                visibles.Add(instance);
            }

            /// <summary>
            /// 削除処理.
            /// </summary>
            public void Remove(BattleEffectModelAuraBuf instance)
            {
                visibles.Remove(instance);
                // Removes from both lists because the caller does not know which list holds the
                // instance; List.Remove on a missing item only returns false.
                invisiables.Remove(instance);
            }

            /// <summary>
            /// 空かどうか.
            /// </summary>
            public bool IsEmpty()
            {
                // Empty only when neither list holds an instance, which is the signal for the
                // manager to drop this bucket.
                return visibles.Count == 0 && invisiables.Count == 0;
            }

            /// <summary>
            /// 表示を制御する.
            /// </summary>
            public void SetVisible(BattleEffectModelAuraBuf instance, bool bVisible)
            {
                visibles.Remove(instance);
                invisiables.Remove(instance);

                if (bVisible)
                {
                    visibles.Add(instance);
                }
                else
                {
                    invisiables.Add(instance);
                }
            }

            /// <summary>
            /// 表示が有効かどうか.
            /// </summary>
            public bool IsVisible()
            {
                // One visible instance is enough for the whole id to count as visible, even if
                // other instances of that id are hidden.
                return visibles.Count > 0;
            }
        }

        /// <summary>
        /// One AuraInfo per EffectId; entries are created on Add and removed once empty.
        /// </summary>
        private Dictionary<EffectId, AuraInfo> auraRef;
        /// <summary>
        /// Lets SetShader run only on the switch from no visible aura to some, and lets Remove
        /// reset only when the shader was set.
        /// </summary>
        private bool isUsedShader = false;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public BattleEffectModelAuraManager(ShaderManager shaderManager)
        {
            this.shaderManager = shaderManager;
            auraRef = new Dictionary<EffectId, AuraInfo>();
        }

        /// <summary>
        /// 追加.
        /// </summary>
        public void Add(BattleEffectModelAuraBuf instance)
        {
            // Creates the bucket lazily for the first instance of an id.
            if (!auraRef.ContainsKey(instance.EffectId))
            {
                auraRef.Add(instance.EffectId, new AuraInfo(instance.EffectId));
            }
            auraRef[instance.EffectId].Add(instance);
        }

        /// <summary>
        /// 表示を制御する.
        /// </summary>
        public void SetVisible(BattleEffectModelAuraBuf instance, bool bVisible)
        {
            // An unregistered instance skips the update, but the shader is still recomputed below.
            if (auraRef.ContainsKey(instance.EffectId))
            {
                var info = auraRef[instance.EffectId];
                info.SetVisible(instance, bVisible);
            }

            // Takes the first AuraInfo with a visible instance in dictionary enumeration order, so
            // when a red and a blue aura are both visible, only one colour is shown.
            var visibleInfo = new List<AuraInfo>(auraRef.Values).Find((info) => { return info.IsVisible(); });
            if (visibleInfo == null)
            {
                // 全部表示無効.
                shaderManager.ResetShader();
                // Unlike Remove, this path resets the shader even when it was not in use.
                isUsedShader = false;
            }
            else
            {
                // An id with no colour entry logs and returns before the shader is touched,
                // leaving the previous shader and colour as they were.
                if (!colorDics.ContainsKey(visibleInfo.EffetcId))
                {
                    Debug.LogError("Illigal id is detectes. " + visibleInfo.EffetcId);
                    return;
                }

                // The shader is switched only for the first visible aura; later calls just update
                // colour and size.
                if (!isUsedShader)
                {
                    isUsedShader = true;
                    shaderManager.SetShader(ShaderType.Aura);
                }

                shaderManager.SetOutLineColor(colorDics[visibleInfo.EffetcId]);
                shaderManager.SetOutLineSize(AuraOutLineSize);
            }
        }

        /// <summary>
        /// 削除.
        /// </summary>
        public void Remove(BattleEffectModelAuraBuf instance)
        {
            // Removing an unregistered instance changes no bucket, but the visible search below
            // still runs.
            if (auraRef.ContainsKey(instance.EffectId))
            {
                var info = auraRef[instance.EffectId];
                info.Remove(instance);
                if (info.IsEmpty())
                {
                    // Dropping empty buckets keeps IsEmpty and the visible search limited to ids
                    // that still have instances.
                    auraRef.Remove(instance.EffectId);
                }
            }

            var visibleInfo = new List<AuraInfo>(auraRef.Values).Find((info) => { return info.IsVisible(); });
            // 全部無効なので戻す.
            if (visibleInfo == null && isUsedShader)
            {
                isUsedShader = false;
                shaderManager.ResetShader();
            }
            else if (visibleInfo != null && isUsedShader && colorDics.ContainsKey(visibleInfo.EffetcId))
            {
                shaderManager.SetOutLineColor(colorDics[visibleInfo.EffetcId]);
            }
        }

        /// <summary>
        /// 空かどうか.
        /// </summary>
        public bool IsEmpty()
        {
            // True once every registered buff has been released.
            return auraRef.Count == 0;
        }

        static BattleEffectModelAuraManager()
        {
            // Custom colours are given as 0–255 channel values divided by 255, since Unity's Color
            // takes channels in the 0–1 range.
            colorDics = new Dictionary<EffectId, Color>
            {
                                                    {EffectId.AuraEffectRed, Color.red },
                                                    {EffectId.AuraEffectGreen, Color.green },
                                                    {EffectId.AuraEffectPurple, new Color(107f/255.0f, 22f/255.0f, 85f/255.0f) },
                                                    {EffectId.AuraEffectBlue, Color.blue },
                                                    {EffectId.AuraEffectYellow, Color.yellow },
                                                    {EffectId.AuraEffectWhite, Color.white },
                                                    {EffectId.AuraEffectLightBlue, new Color(0f/255.0f, 160f/255.0f, 233f/255.0f) },
                                                    {EffectId.AuraEffectOrange, new Color(235f/255.0f, 97f/255.0f, 0f/255.0f) }
                                                };
        }
    }
}

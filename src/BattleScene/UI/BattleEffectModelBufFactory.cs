/*
 * Maps a buff group to the effect object that shows it. Heal, auto-recover and stun become looping
 * effects, the four buff up/down groups become status effects, and the aura group becomes a shader
 * aura. The root transform and shader manager given at construction are passed on. A single aura
 * manager is created on first need and shared by every aura buff from this factory. Any other
 * group logs an error and yields null.
 */
using static BattleScene.Logic.BattleResourceManager;
using UnityEngine;

using static App.Model.AbilityDetail;
using BattleScene.Logic;

namespace BattleScene.UI
{
    public class BattleEffectModelBufFactory
    {
        private readonly Transform rootTransform;
        private readonly ShaderManager shaderManager;
        private BattleEffectModelAuraManager auraManager = null;

        public BattleEffectModelBufFactory(Transform root, ShaderManager shaderManager)
        {
            rootTransform = root;
            this.shaderManager = shaderManager;
        }

        public IBattleEffectModelBuf CreateBuf(BattleEffectModelBufs.BufGroup bufGroup, EffectId effectId)
        {
            switch (bufGroup)
            {
                case BattleEffectModelBufs.BufGroup.Heal:       //!< HP回復.
                case BattleEffectModelBufs.BufGroup.AutoRecover:        //!< 自動回復.
                case BattleEffectModelBufs.BufGroup.Stun:               //!< スタン.
                    return new BattleEffectModelLoopBuf(effectId, rootTransform);
                case BattleEffectModelBufs.BufGroup.BufUpA:             //!< バフ(上昇)タイプA.
                case BattleEffectModelBufs.BufGroup.BufUpB:             //!< バフ(上昇)タイプB.
                case BattleEffectModelBufs.BufGroup.BufDownA:           //!< バフ(下降)タイプA.
                case BattleEffectModelBufs.BufGroup.BufDownB:           //!< バフ(下降)タイプB.

                    return new BattleEffectModelStatusBuf(effectId, rootTransform);
                case BattleEffectModelBufs.BufGroup.Aura:               //!< オーラ.
                    // Created on the first aura request only; every later aura buff reuses it, so
                    // they all share one shader state.
                    if (auraManager == null)
                    {
                        auraManager = new BattleEffectModelAuraManager(shaderManager);
                    }

                    return new BattleEffectModelAuraBuf(effectId, auraManager);
                default:
                    // The message shows the effect id rather than the unmatched group; the caller
                    // gets null back.
                    Debug.LogErrorFormat("Invalid effectId[{0}].", effectId);
                    break;
            }

            return null;
        }
    }
}

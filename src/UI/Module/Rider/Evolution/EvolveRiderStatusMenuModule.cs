/*
 * Shows a rider's status after evolution. It reuses the base status menu for the evolved unit and
 * marks which stats rise and whether the skills change. SetEvolve hides the extra rank stars
 * first, so an Evolve that is not ready leaves the earlier unit data on screen but no stars.
 */
using App;
using App.Model;
using App.Model.UnitUpdate.Evolve;
using UI.Module.Rider.Common;
using UI.Parts.Unit.Common;
using UI.Parts.Unit.Enhance.Icon;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Module.Rider.Evolution
{
    public class EvolveRiderStatusMenuModule : RiderStatusMenuModule
    {
        // Variable
        [SerializeField] protected Image hpUp;
        [SerializeField] protected Image attackUp;
        [SerializeField] protected Image moveSpeedUp;
        [SerializeField] protected Image skillChange;
        [SerializeField] protected EnhanceRankIcons rankIconEnhanced;

        protected readonly Color colorCommon = Color.white;
        protected readonly Color ColorUpdate = Color.yellow;

        // === Public methods ===
        public void SetEvolve(Evolve e)
        {
            // あらかじめ全ての星を表示しない
            rankIconEnhanced.HideRanks();
            if (e == null || !e.IsReady() || !e.GetBase().unit.CanEvolve()) return;
            SetUnit(e.GetEvolvedUnit(), true);
            // Stats that rise are drawn yellow and the rest white; the arrow images and the
            // skill-change marker appear only for the stats or skills that change.
            hp.color = e.IsHpUp() ? ColorUpdate : colorCommon;
            attack.color = e.IsAttackUp() ? ColorUpdate : colorCommon;
            moveSpeed.color = e.IsMoveSpeedUp() ? ColorUpdate : colorCommon;
            hpUp.enabled = e.IsHpUp();
            attackUp.enabled = e.IsAttackUp();
            moveSpeedUp.enabled = e.IsMoveSpeedUp();
            skillChange.enabled = e.IsSkillsUpdate();
            // CEC-7005 ベース進化時には進化後か進化前でで星のランクを変えて表示する
            if (e.GetBase().unit.IsFinalEvolve())
            {
                // Only for final evolution: stars are shown above the base maximum rank up to the
                // evolved rank. For example, a base maximum of 5 and an evolved rank of 7 show
                // stars 6 and 7.
                rankIconEnhanced.SetRanks(UserRider.GetRankMaxBase(), e.GetEvolvedUnit().rank);
            }
        }
    }
}

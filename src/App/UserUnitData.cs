/*
 * Stores the user's riders in a list and answers lookups by user rider id, by unit_id, by emblem
 * equipment state and by evolution state. RemoveById and UpdateUnit both find their target through
 * TryGetById and only log a warning when it is absent; RemoveById also resets the shared rider
 * book cache. The query methods scan the whole list and return either the first match or all
 * matches, in list order.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace App
{
    public class UserUnitData : BaseUserData<Model.UserRider>
    {
        public bool TryGetById(int id, out Model.UserRider unit)
        {
            // Linear search: when no rider has this id, the method returns false and unit is null.
            unit = this.FindById(id);
            return ( unit != null );
        }

        public Model.UserRider FindById(int id)
        {
            return list.Find(model => {
                return model.id == id;
            });
        }

        public void RemoveById(int id)
        {
            Model.UserRider removeTarget;
            if ( !this.TryGetById(id, out removeTarget ) ) {
                UnityEngine.Debug.LogWarningFormat("not exist. id = {0}", id);
                return;
            }
            // OnRemove is called on the rider before it is taken out of the list.
            removeTarget.OnRemove ();
            list.Remove(removeTarget);

            // ライダー図鑑キャッシュリセット
            UserData.RiderBookList = null;
        }

        public void UpdateUnit(Model.UserRider updatedUnit)
        {
            Model.UserRider target;
            if ( !this.TryGetById(updatedUnit.id, out target ) ) {
                UnityEngine.Debug.LogWarningFormat("not exist. id = {0}", updatedUnit.id);
                return;
            }
            // Replacing at the same index keeps the list order; the old instance is no longer in
            // the list after this.
            var index = list.IndexOf(target);
            list[index] = updatedUnit;
        }

        /// <summary>
        ///  進化可能なライダーを返す 見つからなければnullを返す
        /// </summary>
        /// <returns></returns>
        public Model.UserRider GetCanEvolveUnit()
        {
            // One Evolve object is reused and re-based on each rider in turn; the first rider in
            // list order that can evolve is returned.
            var param = new Model.UnitUpdate.Evolve.Evolve();
            foreach (var unit in List) {
                param.SetBase(unit);
                if (param.CanEvolve())
                    return unit;
            }
            return null;
        }

        /// <summary>
        /// 紋章を外せるユーザーunitが存在するか
        /// </summary>
        /// <returns><c>true</c>, if exist can unequip emblem unit was ised, <c>false</c> otherwise.</returns>
        public bool IsExistCanUnequipEmblemUnit()
        {
            return list.Any(m => m.CanUneuipEmblems());
        }

        /// <summary>
        /// 紋章を外せるユーザーunitのリストを返す
        /// </summary>
        /// <returns>The list can unequip emblems.</returns>
        public List<Model.UserRider> GetListCanUnequipEmblems()
        {
            return list.FindAll(m => m.CanUneuipEmblems());
        }

        /// <summary>
        /// 指定された紋章を装着できる、紋章の空きスロットを持つユーザーライダーの一覧を返す
        /// </summary>
        /// <returns>The list can equip emblem.</returns>
        /// <param name="emblem">Emblem.</param>
        public List<Model.UserRider> GetListCanEquipEmblem(Model.Emblem emblem)
        {
            return list.FindAll(m => m.CanEquipEmblem(emblem));
        }

        /// <summary>
        /// 特定IDのユーザーライダー一覧を取得する
        /// </summary>
        /// <returns>The list by unit identifier.</returns>
        /// <param name="unitId">Unit identifier.</param>
        public List<Model.UserRider> GetListByUnitId(long unitId)
        {
            // Matches the master unit_id, so several user riders of the same unit can be returned.
            return list.FindAll(m => m.unit_id == unitId);
        }

        /// <summary>
        /// 指定したライダーを所持しているか.
        /// </summary>
        public bool Has(long unitId)
        {
            return list.Any(m => m.unit_id == unitId);
        }

        /// <summary>
        /// 低確率ライダーを持っているか
        /// </summary>
        public bool IsExistHasDliverUnit()
        {
            return list.Any(m => m.unit.HasDliver());
        }

        /// <summary>
        /// ライダーIDが指定BGMIDのユニットリスト取得.
        /// </summary>
        /// <returns>The have ex bgm unit.</returns>
        /// <param name="bgmId">Bgm identifier.</param>
        public List<Model.UserRider> GetHaveExBgmUnit(int bgmId)
        {
            // Compares the bgm_id of each rider's master unit, not a field of the user rider
            // itself.
            return list.FindAll(unit => { return unit.unit.bgm_id == bgmId; });
        }

        /// <summary>
        /// 特殊なスキル演奏進化を破棄しているかどうか
        /// </summary>
        /// <returns>The abort special skill evolution.</returns>
        public Model.UserRider GetAbortSpecialSkillEvolution()
        {
            // Returns the first rider whose evolution_special_skill_candidate_id is nonzero, or
            // null when none is.
            return list.Find( m => m.evolution_special_skill_candidate_id != 0 );
        }
    }
}

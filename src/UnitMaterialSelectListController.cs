/*
 * Decides which units and items can be picked as materials for a unit update, based on the base
 * rider and on what is already selected. Once the selection is full, only already selected entries
 * stay effective. SetUpdateData must be called before these checks, since IsBase and
 * IsEffectiveItem use updateData directly.
 */
using System.Linq;
using UnityEngine;
using App.Model.UnitUpdate;

public class UnitMaterialSelectListController : UnitScrollSelectListController
{
	/// <summary>
	/// Rank-up items are checked only against bases whose rarity is at least this value.
	/// </summary>
	const int ThresholdRankupItemRarity = 7;

	protected UpdateBase updateData;
	/// <summary>
	/// ノードを押して素材を選択する前に呼ばれるコールバック
	/// </summary>
	/// <remarks>
	/// 現在ノードを押せばキャンセルできるので押されたときのリアクションを行いたい場合に使用
	/// </remarks>
	public System.Action<UnitMaterial> onPreSelectNode;

	/// <summary>
	/// Null when no update data is set or it has no base.
	/// </summary>
	protected App.Model.UserRider Base { get { return updateData != null && updateData.HasBase() ? updateData.GetBase() : null; } }

	public void SetUpdateData(UpdateBase update)
	{
		updateData = update;
	}

	public override bool IsBase(UnitMaterial mat)
	{
		return mat.IsUnit && this.updateData.IsBase(mat);
	}

	public override bool IsEffectiveUnit(UnitMaterial mat)
	{
		if (this.IsMax())
			return this.IsSelected(mat);

		if (this.Base == null)
			return false;

		if (!base.IsEffectiveUnit(mat) ||
			 this.IsBase(mat) ||
			 mat.unit.IsProtected())
			return false;

		// A fully maxed base accepts a unit only if one of its limited emblems can still migrate;
		// count is the number of selected units holding the same emblem id in the same slot.
		if (this.Base.IsAllMax()) {
			foreach (var emb in mat.unit.GetEmblems().Where(ue => ue != null && ue.Emblem.IsLimited())) {
				var count = this.GetSelectUnitList().Count(um => um.unit.GetEmblem(emb.slot_no) != null && um.unit.GetEmblem(emb.slot_no).emblem_id == emb.emblem_id);
				if (Base.CanMigrateLimitedEmblem(emb, count))
					return true;
			}
			return false;
		}

		// At max level the checks run in order: an unmaxed special skill accepts any unit, a max
		// rank rejects all, and otherwise the unit must share the base's resource_unit_id.
		if (this.Base.IsMaxLevel()) {
			if (this.Base.HasSpecialSkill() && !this.Base.IsSpecialSkillMax())
				return true;
			if (this.Base.IsMaxRank())
				return false;
			if (this.Base.resource_unit_id != mat.unit.resource_unit_id)
				return false;
		}
		return true;
	}

	public override bool IsInvalidButAcceptClick(UnitMaterial mat)
	{
		if (mat != null && !IsMax()) {
			if (mat.IsItem) {
				if (mat.item.Item.IsRankUp()) {
					if (Base != null) {
						// Example: a rarity 7 base with an item not usable at rarity 7 gives true;
						// a rarity 6 base always gives false.
						return Base.unit.rarity >= ThresholdRankupItemRarity && !mat.item.Item.IsUsableRankUpRarity(Base.unit.rarity);
					}
				}
			}
		}
		return false;
	}

	public override bool IsEffectiveItem(UnitMaterial mat)
	{
		if (this.IsMax())
			return this.IsSelected(mat);
		if (!base.IsEffectiveItem(mat) ||
			 !this.updateData.HasBase())
			return false;

		if (mat.item.Item.IsExp()) {
			var baseUnit = this.Base;
			if (baseUnit.IsMaxLevel())
				return false;
			//スキルレベル補正後の最大経験値
			var enhance = this.updateData as App.Model.UnitUpdate.Enhance.Enhance;
			// Only unselected exp items are checked: the selection is synced into the enhance's
			// materials, and once the total exp reaches the growth value at max level, further exp
			// items are rejected.
			if(enhance != null && !IsSelected(mat))
			{
				UnitMaterial.SyncListToConsumeMaterial(GetSelectUnitList(), enhance.GetMaterials());
				if (enhance.CalcTotalExp() >= App.Data.Growth.GetValueByKeys(baseUnit.unit.exp_growth_id, baseUnit.GetMaxLevel()))
					return false;
			}
		}

		if (mat.item.Item.IsRankUp()) {
			if (!mat.item.Item.IsUsableRankUp(this.Base)){
				return false;
			}

			// A new rank-up item is rejected once the selected rank-up items reach
			// GetCanRankupNum, for example 2 selected against a limit of 2.
			if (!this.GetSelectUnitList().Contains(mat)) {
				if (this.Base.GetCanRankupNum() <= GetSelectUnitList().Count(m => m.IsItem && m.item.Item.IsRankUp())) {
					return false;
				}
			}

			return true;
		}

		if (mat.item.Item.IsSpecialUp())
			if (!this.Base.HasSpecialSkill() || this.Base.IsSpecialSkillMax() || !mat.item.Item.IsSpecialUp(this.Base.unit.battle_style))
				return false;

		if (mat.item.Item.IsSpecialLimitBreak()) {

			// Only one limit-break item can be picked: it stays effective if already selected, or
			// if none is selected yet.
			if (Base.CanSpecialSkillLimitBreak())
				return this.GetSelectUnitList().Contains(mat) || this.GetSelectUnitList().Count(m => m.IsItem && m.item.Item.IsSpecialLimitBreak()) == 0;

			return false;
		}
		return true;
	}

	protected override void OnUpdateNode(int index, GameObject obj)
	{
		UnitScrollSelectListNode comp = obj.GetComponent<UnitScrollSelectListNode>();

		// Nodes without the list node component are logged and skipped.
		if (comp == null) {
			Debug.LogError("invalid list node.");
			return;
		}
		comp.onPreClickIconCallback = this.onPreSelectNode;
		base.OnUpdateNode(index, obj);
	}
}

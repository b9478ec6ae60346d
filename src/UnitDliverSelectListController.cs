/*
 * Narrows a unit selection list to unit materials that pass the base check and whose unit reports
 * HasDliver. Each updated node gets the shared expiration emblem effect syncer before the base
 * update runs.
 */
using UnityEngine;
using App;
using App.Model;
using App.Model.UnitUpdate;

/// <summary>
/// バディちゃん(リンクカード装着)
/// </summary>
public class UnitDliverSelectListController : UnitScrollSelectListController {
	[SerializeField]
	private UI.Module.Common.LoopEffectSyncer expirationEmblemEffectSyncer;

	public override bool IsEffective(UnitMaterial mat){
		// Null and non-unit materials are never effective.
		if(mat == null || mat.IsUnit == false) {
			return false;
		}
		return IsEffectiveUnit(mat);
	}
	public override bool IsEffectiveUnit(UnitMaterial mat){
		return base.IsEffectiveUnit(mat) && mat.unit.unit.HasDliver();
	}

	protected override void OnUpdateNode(int index, GameObject obj) {
		obj.GetComponent<UnitScrollSelectListNode>().SetExpirationEmblemEffectSyncer(this.expirationEmblemEffectSyncer);

		base.OnUpdateNode(index, obj);
	}
}

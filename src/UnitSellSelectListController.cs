/*
 * Sell selection list. Once the selection is full, only already selected units and items stay
 * effective. Before that, units must pass the base check and be unprotected, and items must pass
 * the base check.
 */
using UnityEngine;
using App.Model;
using App.Model.UnitUpdate;

/// <summary>
/// 売却
/// </summary>
public class UnitSellSelectListController : UnitScrollSelectListController {
	[SerializeField]
	private UI.Module.Common.LoopEffectSyncer expirationEmblemEffectSyncer;

	public override bool IsEffectiveUnit(UnitMaterial mat){
		if(IsMax ()) {
			return IsSelected (mat);
		}

		return base.IsEffectiveUnit (mat) && mat.unit.IsProtected() == false;
	}
	public override bool IsEffectiveItem(UnitMaterial mat){
		if(IsMax ()) {
			return IsSelected (mat);
		}
		return base.IsEffectiveItem (mat);
	}

	protected override void OnUpdateNode(int index, GameObject obj) {
		// Each node gets the shared emblem effect syncer before the base update.
		obj.GetComponent<UnitScrollSelectListNode>().SetExpirationEmblemEffectSyncer(this.expirationEmblemEffectSyncer);

		base.OnUpdateNode(index, obj);
	}
}

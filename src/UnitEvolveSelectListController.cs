/*
 * Evolution selection list: a unit material is effective only if it passes the base check and its
 * unit can evolve. Each node gets the shared emblem effect syncer before the base update.
 */
using UnityEngine;
using App.Model;
using App.Model.UnitUpdate;

/// <summary>
/// 進化
/// </summary>
public class UnitEvolveSelectListController : UnitScrollSelectListController
{
	[SerializeField]
	private UI.Module.Common.LoopEffectSyncer expirationEmblemEffectSyncer;

	public override bool IsEffectiveUnit(UnitMaterial mat)
	{
		return base.IsEffectiveUnit(mat) && mat.unit.unit.CanEvolve();
}

	protected override void OnUpdateNode(int index, GameObject obj)
	{
		obj.GetComponent<UnitScrollSelectListNode>().SetExpirationEmblemEffectSyncer(this.expirationEmblemEffectSyncer);

		base.OnUpdateNode(index, obj);
	}
}

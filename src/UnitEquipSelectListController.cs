/*
 * Equipment selection list that keeps the base unit check unchanged. It gives each node the shared
 * expiration emblem effect syncer before the base node update runs.
 */
using UnityEngine;
using App;
using App.Model;
using App.Model.UnitUpdate;

/// <summary>
/// 装備
/// </summary>
public class UnitEquipSelectListController : UnitScrollSelectListController
{
	[SerializeField]
	private UI.Module.Common.LoopEffectSyncer expirationEmblemEffectSyncer;

	public override bool IsEffectiveUnit(UnitMaterial mat)
	{
		return base.IsEffectiveUnit(mat);
	}

	protected override void OnUpdateNode(int index, GameObject obj)
	{
		obj.GetComponent<UnitScrollSelectListNode>().SetExpirationEmblemEffectSyncer(this.expirationEmblemEffectSyncer);

		base.OnUpdateNode(index, obj);
	}
}

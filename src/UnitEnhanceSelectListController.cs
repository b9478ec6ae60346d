/*
 * Selection list for picking an enhancement base: marks entries that are already among the
 * enhance's materials, and gives each node the shared syncer for expiration emblem effects before
 * the base node update runs.
 */
using UnityEngine;
using UI.Module.Common;

public class UnitEnhanceSelectListController : UnitScrollSelectListController
{
	[SerializeField] LoopEffectSyncer expirationEmblemEffectSyncer;

	protected App.Model.UnitUpdate.Enhance.Enhance enhance;

	public void SetEnhance(App.Model.UnitUpdate.Enhance.Enhance e)
	{
		this.enhance = e;
	}

	public override bool IsMaterial(App.Model.UnitUpdate.UnitMaterial mat)
	{
		// Before SetEnhance is called, no entry counts as a material.
		return this.enhance != null && this.enhance.IsInMaterial(mat);
	}

	public override bool IsEffectiveUnit(App.Model.UnitUpdate.UnitMaterial mat)
	{
		return base.IsEffectiveUnit(mat);
	}

	protected override void OnUpdateNode(int index, GameObject obj)
	{
		obj.GetComponent<UnitScrollSelectListNode>().SetExpirationEmblemEffectSyncer(expirationEmblemEffectSyncer);
		base.OnUpdateNode(index, obj);
	}
}

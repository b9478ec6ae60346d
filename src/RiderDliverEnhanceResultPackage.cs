/*
 * Shows the enhance result: OnCreate fills the status module with the updated rider and shows the
 * icons for the stats that changed. Closing returns to nextScene with that rider passed as "Unit",
 * which the enhance screen's OnCreate uses to reselect it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UI.Parts.Unit.Common;
using UI.Module.Rider.Powerup;

public class RiderDliverEnhanceResultPackage : PackageBase {
	[SerializeField] protected ResultRiderStatusModule resultStatus;
	[SerializeField] protected UpdatedInfoIcons updatedInfoIcons;

	protected App.Model.UnitUpdate.Dliver.Enhance enhance;
	protected SceneLabel nextScene = SceneLabel.RiderDliverEnhance;

	public RiderDliverEnhanceResultPackage () : base() {
	}

	public override IEnumerator OnCreate(System.Collections.Hashtable sceneParams)
	{
		enhance = sceneParams["Update"] as App.Model.UnitUpdate.Dliver.Enhance;

		resultStatus.Initialize();
		resultStatus.closeButtonCallback = OnClose;
		resultStatus.SetUnit(enhance.GetUpdated(), true);
		updatedInfoIcons.UpdateView(enhance);

		yield break;
	}

	public override void OnStart()
	{
		base.OnStart();
	}

	public void OnClose()
	{
		resultStatus.Hide();

		System.Collections.Hashtable sceneParams = new System.Collections.Hashtable() {
			{"Unit", enhance.GetUpdated()},
		};
		Singleton<SceneManager>.Instance.NextScene(
			nextScene,
			true,
			UI.TransitionEffect.EffectType.None,
			sceneParams
		);
	}
}

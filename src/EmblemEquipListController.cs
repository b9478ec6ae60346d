/*
 * Drives the emblem list for one Equip and keeps an EmblemNewIconChecker whose checked state is
 * loaded in Awake and saved in OnDestroy or through SaveNewIconChecker, with IsChecked and Checked
 * forwarding to it. Callers set the Equip through Initialize(Equip), and UpdateNodesView asks each
 * list entry's node to redraw.
 */
using UnityEngine;
using UI.Module.Rider.Common;
using App.Model.UnitUpdate;
using UI.Module.MyData;

public class EmblemEquipListController : ListController<EmblemEquip> {
	#region Field

	EmblemNewIconChecker newIconChecker = new EmblemNewIconChecker();

	#endregion

	#region Property
	public Equip Equip { get; protected set; }
	#endregion

	protected override void Awake() {
		LoadNewIconChecker();
	}
	public void LoadNewIconChecker() {
		newIconChecker.Load();
	}
	public void SaveNewIconChecker() {
		newIconChecker.Save();
	}

	/* 本当はAwake, Startで初期化したいが、二重に処理が走るので外部からやることにした */

	public void Initialize(Equip e) {
		Equip = e;
		Initialize();
	}


	public void UpdateNodesView() {
		foreach (GameObject obj in list) {
			EmblemEquipListNode node = obj.GetComponent<EmblemEquipListNode>();
			// Entries without an EmblemEquipListNode are skipped rather than failing.
			if (node == null) { continue; }
			node.SetNode();
		}
	}

	public bool IsChecked(EmblemEquip ee) {
		return newIconChecker.IsChecked(ee);
	}
	public void Checked(EmblemEquip ee) {
		 newIconChecker.Checked(ee);
	}

	public void OnDestroy() {
		newIconChecker.Save();
	}
}

/*
 * Screen module for choosing an emblem to equip: it builds the EmblemEquipListController's data
 * from the Equip, routes node clicks and the confirm button to callbacks, and owns a sort popup.
 * InitializeEquip must run first, since the other methods use equip and sortPopup; Destroy saves
 * the checker, destroys the sort popup and clears the header hook. Every list it builds starts
 * with a dummy entry at index 0, followed by the filtered, sorted entries, and the sort choice is
 * kept in a static field shared by all instances.
 */
using UnityEngine;
using UI.Module.Rider.Common;
using System.Collections.Generic;
using App.Model.UnitUpdate;
using UI.Parts.Unit.Common;
using UI.Module.Common.Popup;
using UI.Parts.Common.Icon;
using System;
using System.Linq;

namespace UI.Module.Rider.Emblem {
	public class UnitEmblemListModule : ModuleBase {
		#region Field
		[SerializeField]
		protected EmblemEquipListController list;

		protected UnitEmblemSortPopup sortPopup;

		protected Equip equip;
		protected int baseUnitIdCache = 0;
		protected static EmblemEquip.Sort sortCache;
		#endregion

		#region Property
		/// <summary> 編成アイコン選択イベント </summary>
		public UnityEngine.Events.UnityAction<EmblemEquip> OnClickIconCallback { get; set; }
		/// <summary> 確定イベント </summary>
		public UnityEngine.Events.UnityAction OnClickConfirmCallback { get; set; }
		#endregion

		#region Method
		public void InitializeEquip(Equip equip) {
			this.equip = equip;
			base.Initialize();

			list.Initialize(equip);
			list.onClickNode = OnClickListNode;

			sortPopup = ModuleFactory.CreateModule<UnitEmblemSortPopup>();
			sortPopup.onChangeSortCallback = OnChangeSortCallback;

			// After the data popup closes, the checker is reloaded from what OnClickHaveListButton
			// saved, and the nodes are redrawn with any checked state written in the meantime.
			Singleton<SceneManager>.Instance.Header.onCloseMyDataPopup = (_) => {
				list.LoadNewIconChecker();
				list.UpdateNodesView();
			};
		}

		public override void Destroy() {
			list.OnDestroy();
			base.Destroy();
			if (sortPopup != null) {
				sortPopup.Destroy();
				GameObject.Destroy(sortPopup.gameObject);
			}
			Singleton<SceneManager>.Instance.Header.onCloseMyDataPopup = null;
		}

		public void UpdateList() {
			if (!equip.HasBase()) { return; }

			list.UpdateNodesView();
		}

		public void ReloadList() {
			if (!equip.HasBase()) { return; }

			list.CreateList(GetEmblemEquipList());
			baseUnitIdCache = equip.GetBase().id;
		}

		private List<EmblemEquip> GetEmblemEquipList() {
			// A base id different from the one cached by the last ReloadList tells GetList the
			// base has changed; the cache starts at 0.
			bool isBaseChanged = baseUnitIdCache != equip.GetBase().id;

			List<EmblemEquip> targetList = equip.GetList(isBaseChanged);

			//持ち込み状態なら持ち込みスロットのカテゴリに合うものだけ
			if (equip.IsSelectedSlot() && !equip.IsSelectedAllSlot()) {
				targetList = targetList.FindAll(ee => ee.emblem.CanEquip(equip.GetBase().unit_id, equip.GetSelectedSlotCategory()));
			}

			switch (sortPopup.GetChoice()) {
				case EmblemEquip.Sort.InsDate:
					targetList = targetList.OrderByDescending(ee => ee.GetSortValueInsDate()).ToList();
					break;
				case EmblemEquip.Sort.Level:
					targetList = targetList.OrderByDescending(ee => ee.level).ToList();
					break;
			}

			// The dummy at index 0 is the empty first slot.
			targetList.Insert(0, EmblemEquip.CreateDummy());

			return targetList;
		}

		protected void OnClickListNode(int id) {
			if (OnClickIconCallback == null) { return; }

			EmblemEquip ee = list.GetDataAtIndex(id);
			// Dummy entries pass through; a real emblem the equip cannot take is logged and
			// ignored.
			if (ee == null || (ee.IsEmblem && !equip.CanEquip(ee))) {
				Debug.LogWarningFormat("model missing or disabled, idx = {0}", id);
				return;
			}

			OnClickIconCallback(ee);
		}

		public void OnClickSortButton() {
			// The popup opens with the last sort choice, which is kept across instances.
			sortPopup.UpdateView(sortCache.ToString());
			Singleton<SceneManager>.Instance.AddPopup(sortPopup, Singleton<LocaleTextManager>.Instance.GetText("POPUP_TITLE_SORT"), null, CanvasLabel.Overlay, null);
		}

		protected void OnChangeSortCallback() {
			sortCache = sortPopup.GetChoice();

			ReloadList();
		}

		public void OnClickConfirmButton() {
			if (OnClickConfirmCallback != null) { OnClickConfirmCallback(); }
		}

		public void OnClickHaveListButton() {
			list.SaveNewIconChecker();
			Singleton<SceneManager>.Instance.Header.ShowMyDataPopup(UI.Module.MyData.MyDataPopup.ContentType.Emblem);
		}

		/// <summary> 装着操作中のエンブレムを目立たせる </summary>
		public void PrepareEmblemWaitSelect(EmblemEquip targetEmblemEquip) {
			if(targetEmblemEquip == null || targetEmblemEquip.emblem == null) { return; }

			List<EmblemEquip> targetList = GetEmblemEquipList();
			// FindIndex gives -1 when nothing matches; only matches at index 2 or later are moved
			// to index 1, since 0 is the dummy and 1 already leads.
			int findIndex = targetList.FindIndex(t => t != null && t.IsMatch(targetEmblemEquip));

			//見つからなかった/スワップ不能なら無視
			if(!(1 < findIndex && findIndex < targetList.Count)) { return; }

			EmblemEquip swapTarget = targetList[findIndex];
			//１個目（0番目が１個目の空白）のデータと入れ替える
			targetList[findIndex] = targetList[1];
			targetList[1] = swapTarget;
			list.CreateList(targetList);
		}
		#endregion

	}
}

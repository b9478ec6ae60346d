/*
 * Keeps a row of tab buttons in sync, giving each a 1-based id from its list position and
 * reporting the previous and new id through OnChangeSelect. Once InitScrollPosStack has supplied a
 * scroll list, the scroll position is saved per tab when leaving it and restored when returning.
 * Initialize must run first, and InitScrollPosStack before any scroll save or restore.
 */
namespace UI.Module.Common {
	using System.Collections.Generic;
	using UnityEngine;
	using App.Model;
	using UI.Module.Common;
	using System;

	public class TabButtonController : ModuleBase {

		[SerializeField]
		public int defaultButtonNumber = 1;	// Inspectorから指定する基本ボタンの番号、デフォルトは1
		[SerializeField]
		public List<TabStateButton> tabButtons;
		public System.Action<int, int> OnChangeSelect;

		protected int lastSelectedButtonId;		// TabButtonの保持..
		protected float[] tabScrollPos;
		protected ScrollListController scrollListController;

		public override void Initialize() {
			base.Initialize();

			// When the list is not set in the Inspector, the buttons are gathered from the
			// children in hierarchy order.
			if(tabButtons == null || tabButtons.Count <= 0){
				// リインスタンス対策.
				List<TabStateButton> childrenTabButtons = new List<TabStateButton>(GetComponentsInChildren<TabStateButton>());
				tabButtons = childrenTabButtons;
			}
			// A zero or negative default is treated as 1, the first button.
			defaultButtonNumber = defaultButtonNumber > 0 ? defaultButtonNumber : 1;
			lastSelectedButtonId = 0;
			if(tabButtons.Count > 0){
				// ソートされていることが前提になる.
				// 反転表示効果はここで見せておく.. 
				for(int tabButtonNumberOrderBy = 1; tabButtonNumberOrderBy <= tabButtons.Count; tabButtonNumberOrderBy++){
					var item = tabButtons[tabButtonNumberOrderBy - 1];
					if(item == null) continue;
					if(defaultButtonNumber == tabButtonNumberOrderBy){
						item.UpdateStateView(TabStateButton.State.Selected);
					}

					// 番号の登録
					item.SetId(tabButtonNumberOrderBy);
					// クリック時の処理を登録
					item.SetOnSelectedTabButton(OnSelectedTabButton);
				}

			}
		}


		/// <summary>
		/// スクロールリストの制御用クラスを初期化します
		/// </summary>
		/// <param name="scrollListController">表示制御クラス</param>
		public void InitScrollPosStack( ScrollListController scrollListController ){
			this.scrollListController = scrollListController;
			lastSelectedButtonId = defaultButtonNumber;
			// The array has one slot per id plus slot 0, which holds the position while no tab is
			// recorded as selected; for 4 tabs it is 5 long, and -1 marks a slot with nothing
			// stored.
			tabScrollPos = new float[ tabButtons.Count + 1 ];
			for ( int i = 0; i < tabScrollPos.Length; i++ ) {
				tabScrollPos[i] = -1;
			}
		}



		// パブリック化
		public void SelectTab(int tabId){
			// 状態全ボタン変更
			if( scrollListController != null ) {
				tabScrollPos[lastSelectedButtonId] = scrollListController.GetScrollPos();
			}
			foreach(var item in tabButtons){
				if(item == null) continue;
				TabStateButton.State state = (tabId == item.GetId()) ? (TabStateButton.State.Selected) : TabStateButton.State.Normal;
				item.UpdateStateView(state);
			}

			// OnSelected..
			if(OnChangeSelect != null){
				OnChangeSelect(lastSelectedButtonId,tabId);
			}
			if( scrollListController != null ) {
				scrollListController.SetScrollPos( tabScrollPos[tabId] );
			}
			lastSelectedButtonId = tabId;
		}



		// ボタンのタイトル文の修正
		public void SetTitleText(int index,string title){
			// Throws if no button has the given id, since Find then returns null.
			tabButtons.Find( t => t.GetId() == index).SetText(title);
		}

		// 各ボタン押下時の処理を走らせる側.
		void OnSelectedTabButton(int id){
			// 他のボタンの解除.
			if(tabButtons.Count > 0){
				if( scrollListController != null ) {
					tabScrollPos[lastSelectedButtonId] = scrollListController.GetScrollPos();
				}
				foreach(var item in tabButtons){
					if(item == null) continue;
					// The pressed button is left as it is; this method only resets the others.
					if(item.GetId() == id) continue;	// 自分は除く
					item.UpdateStateView(TabStateButton.State.Normal);
				}
			}
				
			// OnSelected..
			if(OnChangeSelect != null){
				OnChangeSelect(lastSelectedButtonId,id);
			}
			// A slot still at -1 means the tab was never left, so the current scroll position is
			// kept.
			if( scrollListController != null && tabScrollPos[id] >= 0) {
				scrollListController.SetScrollPos( tabScrollPos[id] );
			}
			lastSelectedButtonId = id;
		}

		public void InitLastSelectedButtonId() {
			lastSelectedButtonId = 0;
		}

		private void OnDisable(){
			// After the controller is re-enabled, scroll saves go to slot 0 until a tab is chosen
			// again.
			InitLastSelectedButtonId();
		}

		/// <summary>
		/// 選択中のタブに対応した表示位置を復元します
		/// </summary>
		public void RestoreScrollPosition(){
			if( scrollListController != null && tabScrollPos[lastSelectedButtonId] >= 0  ) {
				scrollListController.SetScrollPos( tabScrollPos[lastSelectedButtonId] );
			}
		}

		/// <summary>
		/// 現在の表示位置を保持しておきます
		/// </summary>
		public void StoreScrollPosition(){
			if( scrollListController != null ) {
				tabScrollPos[lastSelectedButtonId] = scrollListController.GetScrollPos();
			}
		}
	}

}

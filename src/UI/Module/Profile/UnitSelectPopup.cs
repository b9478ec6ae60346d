/*
 * Popup for choosing one favorite rider from the user's riders. When shown, it marks the current
 * favorite as selected. Each tap toggles a rider, and selecting a different rider clears the
 * previous one and its node, so at most one stays selected. Confirm hides the popup and passes the
 * selection, possibly null, to onChangeFavorite only when it differs from the user's current
 * favorite_id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Profile
{
	public class UnitSelectPopup : PopupBase
	{
		#region Action
		public Action<UserRider> onChangeFavorite = null;
		#endregion Action

		#region UnityEditor
		[SerializeField]
		private ScrollListController scrollListController = null;

		[SerializeField]
		private Button confirmButton = null;

		[SerializeField]
		private Text confirmButtonText = null;
		#endregion UnityEditor

		private UserRider selectedRider = null;
		private UserUnitIconNode selectedNode = null;


		// ========================================
		// 初期化
		// ========================================
		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize ()
		{
			// Stops a second Initialize from adding the confirm listener twice.
			if( IsInitialize )
			{
				return;
			}
			base.Initialize();

			ShowFinishCallBack = OnShowFinishCallBack;

			this.confirmButton.onClick.AddListener(this.OnConfirm);

			this.scrollListController.Initialize();
			this.scrollListController.onSelectNode = this.OnSelectRider;
		}


		// ========================================
		// 更新処理
		// ========================================
		public override void UpdateView (Hashtable datas)
		{
			base.UpdateView (datas);

			// The selection is reset on every view update; OnShowFinishCallBack then restores it
			// from the current favorite.
			this.selectedRider = null;
			this.selectedNode = null;
		}


		// ========================================
		// ライダー情報
		// ========================================
		#region RiderData

		private void OnShowFinishCallBack()
		{
			List<UserRider> riderList = new List<UserRider> (UserData.Unit.List);
			int selectIndex = -1;

			// リストから選択中ライダー情報を取り出す
			for( int i = 0 ; i < riderList.Count ; i++ )
			{
				var rider = riderList [i];

				// The selection flag starts equal to the saved favorite flag, so confirming
				// without changes triggers no callback.
				rider.IsSelectedFavorite = rider.IsFavorite ();

				// お気に入りだったらnodeに渡す
				if( rider.IsFavorite () )
				{
					// If several riders report IsFavorite, the last one in the list becomes the
					// selection.
					this.selectedRider = rider;
					selectIndex = i;
				}
			}

			this.scrollListController.UpdateList (riderList);

			if( selectIndex == -1 )
			{
				return;
			}

			// Looked up after UpdateList so that the favorite's node exists; with no favorite,
			// selectedNode stays null.
			this.selectedNode = this.scrollListController.GetScrollListNodeAtIndex<UserUnitIconNode> (selectIndex);
		}


		private void OnConfirm()
		{
			if( this.onChangeFavorite == null )
			{
				Debug.LogError ("onChangeFavorite is null.");
				return;
			}

			// The popup is hidden before the callback runs, and it is also hidden when nothing
			// changed.
			this.Hide ();

			// お気に入りが変わったかどうかチェックする
			if( this.IsChangeFavorite () )
			{
				this.onChangeFavorite( this.selectedRider );
			}
		}

		// お気に入りが変わったかどうかチェックする
		private bool IsChangeFavorite()
		{
			int ownFavorite = UserData.OwnUser.favorite_id;
			if( this.selectedRider == null )
			{
				// With nothing selected, a change means the user currently has a favorite, that
				// is, favorite_id is not 0.
				return ownFavorite != 0;
			}

			// Example: favorite_id 12 with a selected rider of id 12 means no change, so
			// onChangeFavorite is skipped.
			return ownFavorite != this.selectedRider.id;
		}

		#endregion RiderData


		#region ListNode

		private void OnSelectRider( int index, object obj, ScrollListNode node )
		{
			UserRider rider = obj as UserRider;
			UserUnitIconNode riderNode = node as UserUnitIconNode;
			// Both casts must succeed; data that is not a UserRider, or a node of another type, is
			// logged and ignored.
			if(rider == null || riderNode == null)
			{
				Debug.LogError ("select obj or node is null.");
				return;
			}

			this.ToggleSelect( rider, riderNode );
		}

		private void ToggleSelect( UserRider rider, UserUnitIconNode node )
		{
			// ライダーの選択状態を操作する
			rider.IsSelectedFavorite = !rider.IsSelectedFavorite;
			// ノードの選択状態を操作する
			node.SetSelectEnabled( rider.IsSelectedFavorite );

			// 他に選択中のライダーがあったら
			if( this.selectedRider != null && this.selectedRider.id != rider.id )
			{
				// 選択中のライダー情報を空にする
				this.selectedRider.IsSelectedFavorite = false;
				// 他に選択しているノードチェック
				if( this.selectedNode != null && this.selectedNode != node )
				{
					// 選択しているノードに指をはずすイベントを起す
					this.selectedNode.SetSelectEnabled( false );
				}

				// The confirm button is enabled and its text turned white only when the selection
				// moves from one rider to a different one.
				this.confirmButton.interactable = true;
				this.confirmButtonText.color = Color.white;
			}

			// お気に入りライダーを保存する
			if( rider.IsSelectedFavorite )
			{
				this.selectedRider = rider;
				this.selectedNode = node;
			}
			else
			{
				// Tapping the selected rider again deselects it and leaves nothing selected.
				this.selectedRider = null;
				this.selectedNode = null;
			}
		}

		#endregion ListNode
	}
}

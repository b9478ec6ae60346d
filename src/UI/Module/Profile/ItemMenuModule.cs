/*
 * Shows the user's active items in a scroll list, ordered by resource type and then id, and lets a
 * tapped item be deleted. Deletion runs through a confirm popup, a server request and a notice
 * popup. Tapping a node sets isDeleteProcessing, and the flag stays set through OnSelectNode,
 * DeleteItemConfirm, the DeleteItem coroutine and DeleteItemNotice. It is cleared on cancel, on a
 * failed request, or when the notice closes, and while it is set further taps are ignored. Both
 * popups are created on first use and reused, and OnClose destroys them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Parts;
using App;
using App.Model;
using App.Service;

namespace UI.Module.Profile
{
	public class ItemMenuModule : ModuleBase
	{
		//リストコントローラー
		[SerializeField]
		protected ScrollListController scrollListController;

		//確認用のポップアップ
		protected ConfirmPopup deleteConfirmPopup;
		protected CommonPopup deleteNoticePopup;

		/// <summary>
		/// Guard for the whole delete flow; while true, OnSelectNode returns early, so a second tap
		/// cannot open another confirm or send a second request.
		/// </summary>
		private bool isDeleteProcessing;

		/// <summary>
		/// モジュールの初期化処理
		/// </summary>
		public override void Initialize()
		{
			// モジュールの初期化が終わっている場合はこれ以上処理しない
			if (IsInitialize) { return; }

			//初期化
			base.Initialize();

			//リストコントローラーの初期化
			scrollListController.Initialize(null);
			// Node taps are routed here, so Initialize must run before the list can start a
			// delete.
			scrollListController.onSelectNode = OnSelectNode;

			isDeleteProcessing = false;
		}

		/// <summary>
		/// リストの更新
		/// </summary>
		public void UpdateList()
		{

			//アイテムリストを種類、ID順に表示
			List<UserItem> sortedItemList = UserData
				.Item.ActiveList
				.OrderBy(item => item.Item.resource_type)		//種類でソート(昇順)
				.ThenBy(item => item.Item.id)                   //idでソート
				.ToList();                                      //listに変換する
			//リストの更新
			scrollListController.UpdateList(sortedItemList);
		}

		public void OnClose()
		{
			// Either popup may still be null if no delete was attempted, hence the checks before
			// destroying the module and its GameObject.
			if (deleteConfirmPopup != null) {
				deleteConfirmPopup.Destroy();
				Destroy(deleteConfirmPopup.gameObject);
			}
			if (deleteNoticePopup != null) {
				deleteNoticePopup.Destroy();
				Destroy(deleteNoticePopup.gameObject);
			}
		}


		/// <summary>
		/// アイテムノードを選択したときの処理
		/// </summary>
		/// <param name="index">インデックス</param>
		/// <param name="obj">データ</param>
		void OnSelectNode(int index, object obj, ScrollListNode node)
		{
			//処理中なら処理しない
			if (this.isDeleteProcessing) { return; }
			// Set before the confirm popup opens, so taps made while it is showing are dropped.
			this.isDeleteProcessing = true;

			UserItem itemModel = obj as UserItem;
			//削除確認ポップアップ
			DeleteItemConfirm(index, itemModel);
		}

		/// <summary>
		/// 削除確認処理
		/// </summary>
		/// <param name="index">index</param>
		/// <param name="itemModel">選ばれているアイテムのモデル</param>
		void DeleteItemConfirm(int index, UserItem itemModel)
		{
			if (this.deleteConfirmPopup == null) {
				this.deleteConfirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
			}
			// Starts from the SimpleWideMessage preset and overrides only the Note entry, filled
			// with the item's name and count.
			Hashtable param = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleWideMessage);
			//内容
			param[ConfirmPopup.keys.Note] =
				string.Format(
					Singleton<LocaleTextManager>.Instance.GetText("ITEM_DELETE_CONFIRM_POPUP_LABEL"),
					itemModel.Item.name,
		            itemModel.count);
			//表示
			Singleton<SceneManager>.Instance.AddPopup(
				deleteConfirmPopup,
				Singleton<LocaleTextManager>.Instance.GetText("ITEM_DELETE_CONFIRM_POPUP_TITLE"),
				(p) => {
					// Runs when the confirm popup closes. OK starts the delete coroutine, which
					// keeps the flag set. Any other close clears the flag so the list accepts taps
					// again.
					if(this.deleteConfirmPopup.IsOk()) {
						StartCoroutine(DeleteItem(index, itemModel));
					}
					else {
						this.isDeleteProcessing = false;
					}
				},
				param
			);
		}

		/// <summary>
		/// アイテム削除処理
		/// </summary>
		/// <param name="index">index</param>
		/// <param name="itemModel">選ばれているアイテムのモデル</param>
		IEnumerator DeleteItem(int index, UserItem itemModel)
		{
			//リクエスト
			ItemService itemService = new ItemService();
			// Waits for the request to finish before reading ItemDelete; the service reports
			// errors itself, so this method only resets the flag on failure.
			yield return StartCoroutine(itemService.RequestDelete(itemModel.Item.id));

			//エラーはサービスでハンドリングしています。
			CommonResponse itemDeleteResponse = itemService.ItemDelete;
			// A null or error response ends the coroutine with the flag cleared. On success the
			// model is removed from UserData.Item.List and the node is removed at the index
			// captured on tap, so the list shrinks without being re-sorted through UpdateList.
			if (itemDeleteResponse == null || itemDeleteResponse.IsError) {
				//処理中解除
				this.isDeleteProcessing = false;
				yield break;
			}
			//削除を反映する
			UserData.Item.List.Remove(itemModel);

			//リストから削除する
			scrollListController.RemoveAtIndex(index);

			//削除通知のポップアップ
			DeleteItemNotice(itemModel);
		}

		/// <summary>
		/// 削除したときに出す通知
		/// </summary>
		/// <param name="itemModel">選ばれているアイテムのモデル</param>
		void DeleteItemNotice(UserItem itemModel)
		{
			// Created once and reused for later deletions, like the confirm popup.
			if (this.deleteNoticePopup == null) {
				this.deleteNoticePopup = ModuleFactory.CreateModule<CommonPopup>();
			}
			Hashtable param = new Hashtable();
			// Uses the model captured before removal, so the name and count still describe the
			// deleted item.
			param.Add("MainText", string.Format(Singleton<LocaleTextManager>.Instance.GetText("ITEM_DELETE_NOTICE_POPUP_LABEL"), itemModel.Item.name, itemModel.count));
			// Closing this notice is the last step of a successful delete and the only place that
			// clears the flag on that path.
			Singleton<SceneManager>.Instance.AddPopup(
				deleteNoticePopup,
				Singleton<LocaleTextManager>.Instance.GetText("ITEM_DELETE_NOTICE_POPUP_TITLE"),
				(p) => {
					//処理中解除
					this.isDeleteProcessing = false;
				},
				param
			);
		}
	}
}

/*
 * Shows one guild board message in a popup with a delete button, which is enabled only when the
 * caller passes IsDeletable as true. Pressing delete starts a coroutine that sends the delete
 * request, calls onDeleteSuccess or onDeleteFailure, then hides the popup. isInputDisabled blocks
 * repeated presses while a request is pending. The popup slides in from animationStartPos to its
 * original position over 0.3 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UI.Module.Common.Popup;
using UI.Parts;
using App.Model;

namespace UI.Module.Guild
{
	/// <summary>
	/// メッセージ削除ポップアップ.
	/// </summary>
	public class GuildBoardDeletePopup : PopupBase
	{
		#region Serialize->
		[SerializeField]
		Button deleteButton = null;

		[SerializeField]
		GuildBoardMessage guildBoardMessage = null;
		#endregion <-Serializev

		/// <summary>
		/// Used as enum keys in the Hashtable, so callers must add these enum values, not their
		/// names as strings.
		/// </summary>
		public enum Keys
		{
			GuildBoard = 0,
			IsDeletable
		}

		/// <summary>
		/// 削除に成功した時のイベント
		/// </summary>
		public System.Action<GuildBoard> onDeleteSuccess = null;
		/// <summary>
		/// 削除に失敗した時のイベント
		/// </summary>
		public System.Action onDeleteFailure = null;

		App.Service.GuildService service = new App.Service.GuildService ();

		/// <summary>
		/// ギルド掲示板
		/// </summary>
		GuildBoard guildBoard;

		/// <summary>
		/// 削除できるか
		/// </summary>
		bool isDeletable = false;

		/// <summary>
		/// 入力不可設定
		/// </summary>
		bool isInputDisabled = false;

		#region Override 

		public override void Initialize ()
		{
			// 既に初期化していたら処理しない
			if (IsInitialize) {
				return;
			}

			base.Initialize ();

			this.deleteButton.onClick.AddListener (OnDelete);
		}

		public override void UpdateView (Hashtable datas)
		{
			base.UpdateView (datas);

			guildBoard = datas [Keys.GuildBoard] as GuildBoard;
			// Unboxing throws if IsDeletable is missing or is not a bool.
			isDeletable = (bool) datas [Keys.IsDeletable];
			
			// A null board is logged, and the previous drawing and button state are left
			// unchanged.
			if (guildBoard == null)
			{
				UnityEngine.Debug.LogError ("guild board is null.");
				return;
			}

			// Each show resets the guard, so a fresh popup accepts one press.
			isInputDisabled = false;
			guildBoardMessage.Draw (guildBoard);
			deleteButton.interactable = isDeletable;
		}

		IEnumerator RequestDelete ()
		{
			if (guildBoard == null)
			{
				UnityEngine.Debug.LogError ("guild board is null.");
				yield break;
			}

			yield return service.RequestGuildMbDelete (guildBoard.id);

			var result = service.GuildCommonResponse;
			// A null response is treated as a failure.
			if (result == null || result.IsError)
			{
				if (onDeleteFailure != null)
				{
					onDeleteFailure ();
				}
			}
			else
			{
				if (onDeleteSuccess != null)
				{
					onDeleteSuccess (guildBoard);
				}
			}

			// The guard is released and the popup hides on both success and failure.
			isInputDisabled = false;
			Hide ();
		}

		void OnDelete ()
		{
			// Guards against a call while deletion is not allowed, even though the button is not
			// interactable in that case.
			if (!isDeletable)
			{
				UnityEngine.Debug.LogError ("cant delete.");
				return;
			}

			// Ignores presses while a request is pending.
			if (isInputDisabled)
			{
				return;
			}

			isInputDisabled = true;

			StartCoroutine (RequestDelete ());
		}

		#region barrier show.

		protected override void OnStartShow ()
		{
			base.OnStartShow ();

			// Restores the window size before the slide-in animation.
			contentTopRect.sizeDelta = originWindowSize;
		}

		protected override IEnumerator ShowAnimation ()
		{
			contentTop.transform.localPosition = new Vector3 (
				animationStartPos.x,
				animationStartPos.y,
				contentTop.transform.localPosition.z
			);

			iTween.MoveTo (contentTop, iTween.Hash (
				   "x", originWindowPos.x,
				   "y", originWindowPos.y,
				   "time", 0.3f,
				   "isAnchors", true
				));
			// The wait matches the tween time, so the coroutine ends when the slide finishes.
			yield return new WaitForSeconds (0.3f);
		}
		#endregion
		#endregion
	}
}

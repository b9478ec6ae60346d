using UnityEngine;
using UnityEngine.UI;
using App;
using UI.Parts;
using UI.Parts.Common.Icon;

namespace UI.Module.Profile
{
	/// <summary>
	/// List node for one selectable user icon; the icon image is set only for owned icons, unowned
	/// ones show the frame instead.
	/// </summary>
	public class UserIconNode : ScrollListNode
	{
		// セット済み
		[SerializeField]
		private GameObject setIcon;

		// 新着
		[SerializeField]
		private GameObject newIcon;

		// 登録済み
		[SerializeField]
		private GameObject iconImage;

		// 未登録
		[SerializeField]
		private Image iconFrame;

		// タップ時マスク
		[SerializeField]
		private GameObject maskFrame;

		// ボタン押下
		[SerializeField]
		private Button button;

		// アイコン
		[SerializeField]
		private IconContent iconContent;

		// ユーザーアイコンデータ
		private App.Model.UserIcon userIcon;

		// 押下操作有効フラグ
		private bool isClickable;

		/// <summary>
		/// 初期化
		/// </summary>
		private void Awake()
		{
			button.onClick.AddListener(this.OnClickIcon);
		}

		/// <summary>
		/// ノードの更新
		/// </summary>
		/// <param name="data">ユーザーアイコンデータ</param>
		protected override void UpdateNodeInner(object data)
		{
			// Non-UserIcon data logs an error and leaves the node showing its previous state.
			this.userIcon = data as App.Model.UserIcon;
			if (this.userIcon == null) {
				Debug.LogError("user icon is null.");
				return;
			}

			// 持っているアイコンと持っていないアイコンで画像を切り替え
			if(this.userIcon.IsOwn) {
				this.iconContent.SetIconContent(this.userIcon.icon_id);
				this.iconFrame.enabled = false;
			} else {
				// The frame is enabled only for unowned icons and disabled for owned ones.
				this.iconFrame.enabled = true;
			}
			// 主に左の表示部分を更新
			this.UpdateIcon();
		}

		/// <summary>
		/// 左の表示部分を更新
		/// </summary>
		public void UpdateIcon()
		{
			// Reads the fields set by UpdateNodeInner, so it must not run before a UserIcon has
			// been assigned.
			this.newIcon.SetActive(this.userIcon.IsNew);
			this.setIcon.SetActive(this.userIcon.IsSet);
			this.iconImage.SetActive(this.userIcon.IsOwn);
			this.maskFrame.SetActive(this.userIcon.IsSelected);
		}

		/// <summary>
		/// マスクの表示/非表示を切り替え
		/// </summary>
		public void ChangeVisibleMask(bool isVisible) 
		{
			this.maskFrame.SetActive(isVisible); ;
		}

		/// <summary>
		/// アイコン選択
		/// </summary>
		private void OnClickIcon()
		{
			// アイコンを持っていて、選択済みではない場合
			bool isClickable = this.userIcon != null
				&& this.userIcon.IsOwn
				&& !this.userIcon.IsSet;
			// Unowned icons and the one already set play the reject sound and never reach
			// SelectNode.
			if (!isClickable) {
				// 選択不可音
				Singleton<SoundManager>.Instance.PlaySE(App.SeId.Unselectable);
				return;
			}
			// 選択可能音
			Singleton<SoundManager>.Instance.PlaySE("SE", "SE0012");
			base.SelectNode();
		}
	}
}

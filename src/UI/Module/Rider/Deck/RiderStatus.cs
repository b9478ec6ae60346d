/*
 * Shows one stat of the rider in the public rider field on a deck card, chosen by the card display
 * type. For HP, attack and move speed it shows the lower status row with the value and a matching
 * icon loaded from the spriteset by name, and fills the background to half. For level and
 * attribute it hides the whole status area. A null rider makes SetDisplay do nothing, leaving
 * whatever was shown before.
 */
namespace UI.Module.Rider.Deck
{
	using UnityEngine;
	using UnityEngine.UI;
	using UI.Module.Common;
	using App.Model;

	/// <summary>
	/// ライダー情報の表示を行うコントローラ.
	/// </summary>
	public class RiderStatus : Controller
	{
		/// <summary>
		/// ステータス情報のルートGameObject.
		/// </summary>
		[SerializeField] private GameObject statusRootObject;

		/// <summary>
		/// ステータスのBGImage.
		/// </summary>
		[SerializeField] private Image statusBG;

		/// <summary>
		/// 上昇ステータスのルートGameObject.
		/// </summary>
		[SerializeField] private GameObject statusUpRootObject;

		/// <summary>
		/// 上昇ステータスのアイコンImage.
		/// </summary>
		[SerializeField] private Image statusUpIcon;

		/// <summary>
		/// 上昇ステータスのTextコンポーネント.
		/// </summary>
		[SerializeField] private Text statusUpText;

		/// <summary>
		/// 下降ステータスのルートGameObject.
		/// </summary>
		[SerializeField] private GameObject statusDownRootObject;

		/// <summary>
		/// 下降ステータスのアイコンImage.
		/// </summary>
		[SerializeField] private Image statusDownIcon;

		/// <summary>
		/// 下降ステータスのTextコンポーネント.
		/// </summary>
		[SerializeField] private Text statusDownText;

		/// <summary>
		/// ステータスの表示の際に用いるアイコン画像.
		/// </summary>
		[SerializeField] private ScriptableSpriteset spriteset;

		/// <summary>
		/// 表示対象のライダー.
		/// ステータスを表示しないことをnullで表現する.
		/// </summary>
		public UserRider rider;

		/// <summary>
		/// 表示形式をセットする. 
		/// </summary>
		/// <param name="display">ライダーの表示形式</param>
		public void SetDisplay(CardDisplayType display)
		{
			if (this.rider == null)
			{
				return;
			}
			// Display types not listed here leave the current status display unchanged.
			switch (display)
			{
				case CardDisplayType.Lv:
					//デッキ画面でのライダーの表示タイプがレベルのときはライダーのステータスは表示しない
					SetStatusAllVisible(false);
					break;
				case CardDisplayType.Hp:
					ShowStatusDownObject();
					statusDownText.text = this.rider.GetHp().ToString();
					// Icons are picked by sprite name from the spriteset; HP, attack and speed
					// each use their own name.
					this.spriteset.LoadSpriteByName(this.statusDownIcon, "DeckStatIconHP");
					break;
				case CardDisplayType.Atk:
					ShowStatusDownObject();
					statusDownText.text = this.rider.GetAttack().ToString();
					this.spriteset.LoadSpriteByName(this.statusDownIcon, "DeckStatIconAtk");
					break;
				case CardDisplayType.Attr:
					SetStatusAllVisible(false);
					break;
				case CardDisplayType.Speed:
					ShowStatusDownObject();
					statusDownText.text = this.rider.GetMoveSpeed().ToString();
					this.spriteset.LoadSpriteByName(this.statusDownIcon, "DeckStatIconMSpeed");
					break;
			}
		}
		
		/// <summary>
		/// ステータス表示の可視性をセットする.
		/// </summary>
		/// <param name="visible">可視の場合はtrue，非可視の場合はfalse</param>
		public void SetStatusAllVisible(bool visible)
		{
			this.statusRootObject.SetActive(visible);
			this.statusUpRootObject.SetActive(visible);
			this.statusDownRootObject.SetActive(visible);
			// The background is reset to full even when hiding, so a later
			// SetStatusAllVisible(true) shows a full background rather than the half fill of the
			// single-row layout.
			this.statusBG.fillAmount = 1f;
		}
		
		/// <summary>
		/// 下降ステータスを表示させる
		/// </summary>
		private void ShowStatusDownObject()
		{
			this.statusRootObject.SetActive(true);
			// Only one row is shown, so the upper row is hidden and the background is halved to
			// 0.5 to fit it.
			this.statusUpRootObject.SetActive(false);
			this.statusDownRootObject.SetActive(true);
			this.statusBG.fillAmount = 0.5f;
		}
	}
}

/*
 * Recommendation popup that forwards each button's integer type to a registered callback and then
 * closes. The popup slides in horizontally from animationStartPos to originWindowPos and slides
 * out to animationEndPos. Each animation coroutine waits out the tween's duration.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using App;
using App.Model;
using UI.Module.Common.Popup;

namespace UI.Module.Rider.Deck
{
	public class RecommendPopup : PopupBase
	{

		public delegate void SelectRecommendButton(UserRider.RecommandType recommendType);

		private SelectRecommendButton selectRecommendButton;


		public override void Initialize ()
		{
			base.Initialize ();
		}

		/// <summary>
		/// 各おすすめ先ボタンクリック時のCallbackiを設定
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void SetClickRecommendButtonCallback(SelectRecommendButton callback){
			this.selectRecommendButton = callback;
		}

		/// <summary>
		/// The int is cast straight to UserRider.RecommandType with no range check. The popup
		/// closes whether or not a callback was registered.
		/// </summary>
		public void OnClickRecommendButton(int recommendType){
			if (this.selectRecommendButton != null)
				this.selectRecommendButton ((UserRider.RecommandType)recommendType);
			this.OnClickClose ();
		}

		protected override void OnStartShow() {
			base.OnStartShow ();

			// Restores the content to originWindowSize before each show.
			contentTopRect.sizeDelta = originWindowSize;
		}

		protected override IEnumerator ShowAnimation() {

			// 表示開始座標へ移動
			contentTop.transform.localPosition = new Vector3 (this.animationStartPos.x, contentTop.transform.localPosition.y, 0);

			float animationDuration = 0.4f;

			iTween.MoveTo(this.contentTop, iTween.Hash(
				"x", this.originWindowPos.x,
				"y", this.originWindowPos.y,
				"time", animationDuration,
				"isAnchors", true));

			// Waits exactly the tween time, so the coroutine ends when the slide does.
			yield return new WaitForSeconds (animationDuration);

		}

		protected override IEnumerator HideAnimation() {
			float animationDuration = 0.4f;

			// Hiding changes only x and keeps the current y.
			iTween.MoveTo(this.contentTop, iTween.Hash(
				"x", this.animationEndPos.x,
				"y", this.contentTop.transform.localPosition.y,
				"time", animationDuration,
				"isAnchors", true));

			yield return new WaitForSeconds (animationDuration);
		}

	}
}

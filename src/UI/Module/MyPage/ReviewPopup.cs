using System.Collections;
using App.Service;
using UI.Module.Common.Popup;
using UnityEngine;

namespace UI.Module.MyPage
{
	/// <summary>
	/// Asks the player to review the app in the store. Showing it is reported to the server;
	/// "review" opens the store page and claims the review reward, "decline" tells the server not to
	/// ask again, "later" only closes.
	/// </summary>
	public class ReviewPopup : PopupBase
	{
		private readonly ReviewService reviewService = new ReviewService();
		private bool isRequest;

		protected override void OnFinishShow()
		{
			base.OnFinishShow();
			isRequest = false;
			StartCoroutine(reviewService.RequestShow());
		}

		public void OnClickReview()
		{
			if (isRequest) return;
			isRequest = true;
			string url = App.Util.Platform.GetStoreUrl();
			if (!string.IsNullOrEmpty(url))
			{
				Application.OpenURL(url);
			}
			StartCoroutine(CloseAfter(reviewService.RequestReward()));
		}

		public void OnClickDecline()
		{
			if (isRequest) return;
			isRequest = true;
			StartCoroutine(CloseAfter(reviewService.RequestDecline()));
		}

		public void OnClickLater()
		{
			if (isRequest) return;
			OnClickClose();
		}

		private IEnumerator CloseAfter(IEnumerator request)
		{
			yield return StartCoroutine(request);
			OnClickClose();
		}
	}
}

/*
 * Fills one carousel slide from an ImgTxtCarouselData. The image is fetched by path under the
 * resource URL through the network manager's web-or-cache loader, and the text shows the
 * description; either is disabled when its string is null or empty. SetSwipe maps a left swipe to
 * next and a right swipe to previous.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts
{
	/// <summary>
	/// ImgTxtCarouselPopup用のデータクラス
	/// </summary>
	public class ImgTxtCarouselData
	{
		/// <summary>
		/// 画像のパス
		/// </summary>
		public readonly string path;

		public readonly string description;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ImgTxtCarouselData(string path, string description)
		{
			this.path = path;
			this.description = description;
		}
	}

	/// <summary>
	/// Imgとテキストを利用したカルーセルのノード
	/// </summary>
	public class ImgTxtCarouselNode : MonoBehaviour
	{
		[SerializeField]
		private Image image;
		[SerializeField]
		private Text text;

		[SerializeField]
		private InputSwiper swiper;

		/// <summary>
		/// ノードごとのスワイプ動作を設定と登録
		/// </summary>
		public void SetSwipe(System.Action onPrev, System.Action onNext)
		{
			swiper.onSwipeLeft = onNext;
			swiper.onSwipeRight = onPrev;
		}

		/// <summary>
		/// バナーのデータを設定し、更新する
		/// </summary>
		public void UpdateBanner(ImgTxtCarouselData data)
		{
			image.enabled = !string.IsNullOrEmpty(data.path);

			if (image.enabled)
			{
				var path = PathManager.Combine(PathManager.GetResourceURL(), data.path);
				Singleton<NetManager>.Instance.GetSpriteFromWebOrCache(path, sp =>
				{
					// The sprite can arrive after the node has been destroyed; Unity's null check
					// on this skips the assignment in that case.
					if (this != null)
					{
						image.sprite = sp;
					}
				});
			}

			text.enabled = !string.IsNullOrEmpty(data.description);
			text.text = data.description;
		}
	}
}

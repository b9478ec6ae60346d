/*
 * Shows a rider's dliver grade and downloads the dliver image. UpdateStatus hides the root when
 * the unit has no dliver; otherwise it shows the grade and starts a load coroutine. The coroutine
 * records the requested id in a shared field and hides the image until a sprite arrives. Its
 * callback drops any response whose id no longer matches the latest request, so after quick
 * repeated updates only the last image appears.
 */
using App;
using App.Model;
using Resource;
using System.Collections;
using System.Collections.Generic;
using UI.Parts;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Dliver
{
	/// <summary>
	/// ドリヴァー表示用パーツ.
	/// </summary>
	public class DliverImageParts : AbstractRiderStatusOptionParts
	{
		/// <summary>
		/// “位置未解放”のグレードに表示する文字列.
		/// </summary>
		private const string GradeBlankString = "--";

		/// <summary>
		/// ドリヴァーImage全体を内包した、本パーツのルートオブジェクト.
		/// </summary>
		[SerializeField]
		protected GameObject rootObject = null;

		/// <summary>
		/// ドリヴァー画像を表示するImageコンポーネント.
		/// </summary>
		[SerializeField]
		protected Image dliverImage = null;

		/// <summary>
		/// ドリヴァーの進化Grade (★1～5)を表示するText.
		/// </summary>
		[SerializeField]
		protected Text gradeText = null;

		/// <summary>
		/// 読み込み開始時点における ドリヴァーID.
		/// </summary>
		private long loadStartResourceDliverId = default(long);

		/// <summary>
		/// ドリヴァー表示用の情報を反映する.
		/// 
		/// 引数に指定したUserRiderがドリヴァーを所有していない場合、このインスタンスの gameObject を
		/// 非表示化する.
		/// </summary>
		/// <param name="unit">ユーザーライダー情報.</param>
		public override void UpdateStatus(UserRider unit)
		{
			if (!unit.unit.HasDliver())
			{
				if (rootObject != null)
				{
					rootObject.SetActive(false);
				}
				return;
			}

			if (rootObject != null)
			{
				rootObject.SetActive(true);
			}

			if (gradeText != null)
			{
				// dliver_level is shown only when a growth tree is selected; otherwise "--" is
				// shown.
				gradeText.text = unit.IsSelectDliverGrowthTree() == true
					? unit.dliver_level.ToString()
					: DliverImageParts.GradeBlankString;
			}

			if (dliverImage != null)
			{
				// Earlier coroutines are not stopped; the id check in the callback decides which
				// result is applied.
				StartCoroutine(
					LoadAndSetDliverImage(unit.unit.GetDliver().icon_id));
			}
		}

		/// <summary>
		/// ライダーステータス画面でのドリヴァー画像を取得、表示する.
		/// </summary>
		/// <param name="resourceId">リソースID (Dliver.icon_idを指定する).</param>
		/// <returns>コルーチン情報.</returns>
		protected IEnumerator LoadAndSetDliverImage(long resourceId)
		{
			// Stored before the first yield, so a later call overwrites it while this load is
			// still pending.
			this.loadStartResourceDliverId = resourceId;
			this.dliverImage.enabled = false;

			// Waits one frame before requesting the sprite.
			yield return null;

			yield return App.Core.Coroutine.BeginCoroutine(
				(new ImageDownloadService()).GetSprite(
					ImageBundleType.Dliver,
					"dlvr_" + resourceId,
					(Sprite sp) =>
					{
						// Unity's overloaded null check catches a part destroyed while the
						// download was running.
						if (this == null || dliverImage == null)
						{
							return;
						}

						// On-Response時、開始時点のリソースIDと異なる場合、
						// 読み込みが開始してから 本メソッドが終了するまでの間に
						// ほかの画像読み込みが行われている.
						// 前回の画像を反映させないためにスルーする.
						if (resourceId != this.loadStartResourceDliverId)
						{
							return;
						}

						this.dliverImage.enabled = true;
						this.dliverImage.sprite = sp;
					},
					errMsg =>
					{
						// On failure the image stays disabled and the resource id is logged.
						Debug.LogError(errMsg + "\n" + "Resource ID = " + resourceId);
					},
					true
				),
				Singleton<ResourceManager>.Instance);
		}
	}
}

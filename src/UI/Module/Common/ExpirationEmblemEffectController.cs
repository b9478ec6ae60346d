/*
 * Plays a highlight on a limited-time emblem: a flash object slides from y = -150 to 150 in 0.75 s
 * while the emblem fades in over 0.4 s, holds for 0.8 s, fades out over 0.4 s and then waits 5 s,
 * so one cycle lasts 6.6 s. Without a LoopEffectSyncer, Play repeats cycles endlessly; with one,
 * Play runs a single cycle and then registers with it. PlayLoopEffectOnce and
 * IsCompletedLoopEffectOnce serve as the owner members for the syncer. isStopEffect is cleared
 * when a cycle starts and set when it ends or when Stop runs.
 */
namespace UI.Module.Common
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// 期間限定アイテムカードのエンブレム演出を行うコントローラ.
	/// </summary>
	public class ExpirationEmblemEffectController : MonoBehaviour ,LoopEffectSyncer.ILoopEffectOwner
	{
		/// <summary>
		/// 光が流れるように差し込む演出のオブジェクト.
		/// </summary>
		[SerializeField]
		private GameObject flashEffectObject;

		/// <summary>
		/// 期間限定のエンブレム画像.
		/// </summary>
		[SerializeField]
		private Image limitedEmblemImage;

		/// <summary>
		/// 光が流れるように差し込む演出時間.
		/// </summary>
		private static readonly float FlashEffectPlayTime = 0.75f;

		/// <summary>
		/// 光が流れるように差し込む演出位置（開始）.
		/// </summary>
		private static readonly float FlashEffectStartPosY = -150f;

		/// <summary>
		/// 光が流れるように差し込む演出位置（終了）.
		/// </summary>
		private static readonly float FlashEffectEndPosY = 150f;
		
		/// <summary>
		/// フェードイン.
		/// </summary>
		private static readonly Color ExpirationEmblemImageStartColor = new Color(1f, 1f, 1f, 0f);

		/// <summary>
		/// フェードアウト.
		/// </summary>
		private static readonly Color ExpirationEmblemImageEndColor = new Color(1f, 1f, 1f, 1f);

		/// <summary>
		/// 期間限定のエンブレムフェードイン・アウト時間
		/// </summary>
		private static readonly float ExpirationEmblemImageFadaTime = 0.4f;

		/// <summary>
		/// 期間限定のエンブレム表示時間
		/// </summary>
		private static readonly float ExpirationEmblemImageDisplayTime = 0.8f;

		/// <summary>
		/// 演出が終了してからループが始まるまでのディレイタイム.
		/// </summary>
		private static readonly float ExpirationEmblemEffectDelayTime = 5f;

		/// <summary>
		/// 演出を同期させるシンクロナイザ.
		/// </summary>
		private LoopEffectSyncer effectSyncer;

		/// <summary>
		/// 演出が終了したかどうか
		/// </summary>
		private bool isStopEffect;

		/// <summary>
		/// 初期化処理を行います.
		/// </summary>
		public void Initialize()
		{
			// Leaves the emblem invisible and not blocking clicks, and the flash hidden, so
			// nothing shows before Play.
			if(this.limitedEmblemImage != null)
			{
				this.limitedEmblemImage.color = ExpirationEmblemImageStartColor;
				this.limitedEmblemImage.raycastTarget = false;
			}
			if(this.flashEffectObject != null)
			{
				this.flashEffectObject.SetActive(false);
			}
		}

		/// <summary>
		/// 演出を再生を行います.
		/// </summary>
		public void Play()
		{
			if(this.flashEffectObject == null || this.limitedEmblemImage == null)
			{
				return;
			}

			// Stopping first clears any running cycle and unregisters from the syncer, so a
			// restart does not overlap a cycle already in progress.
			Stop();

			if(effectSyncer == null)
			{
				StartCoroutine(PlayLoopCoroutine());
			}
			else
			{
				StartCoroutine(PlaySyncCoroutine());
			}
		}

		/// <summary>
		/// 演出を停止を行います.
		/// </summary>
		public void Stop()
		{
			// Set before the null check, so a stopped controller reports completion even when its
			// objects are missing.
			isStopEffect = true;
			if(this.flashEffectObject == null || this.limitedEmblemImage == null)
			{
				return;
			}
			// StopAllCoroutines also ends the outer loop or sync coroutine; the iTween stops halt
			// tweens already in flight.
			StopAllCoroutines();
			iTween.Stop(flashEffectObject);
			iTween.Stop(limitedEmblemImage.gameObject);
			flashEffectObject.transform.localPosition = new Vector3(0, FlashEffectStartPosY, 0);
			this.limitedEmblemImage.color = ExpirationEmblemImageStartColor;
			if(effectSyncer != null)
			{
				effectSyncer.Unregister(this);
			}

			this.flashEffectObject.SetActive(false);
		}

		/// <summary>
		/// 演出をループ再生させるコルーチン.
		/// </summary>
		private IEnumerator PlayLoopCoroutine()
		{
			while(true)
			{
				yield return StartCoroutine(PlayCoroutine());
			}
		}

		/// <summary>
		/// 演出を1回再生し、シンクロナイザに登録するコルーチン.
		/// </summary>
		private IEnumerator PlaySyncCoroutine()
		{
			yield return StartCoroutine(PlayCoroutine());
			effectSyncer.Register(this);
		}

		/// <summary>
		/// 演出の再生コルーチン.
		/// </summary>
		private IEnumerator PlayCoroutine()
		{
			this.isStopEffect = false;

			// Stopping any earlier tween and resetting to the start position before each run keeps
			// repeated cycles from starting mid-slide.
			iTween.Stop(flashEffectObject);
			this.flashEffectObject.transform.localPosition = new Vector3(0, FlashEffectStartPosY, 0);
			this.flashEffectObject.SetActive(true);
			iTween.MoveTo(this.flashEffectObject, iTween.Hash("y", FlashEffectEndPosY
			, "time", FlashEffectPlayTime
			, "easetype", iTween.EaseType.linear
			, "isAnchors", true
			));

			iTween.Stop(this.limitedEmblemImage.gameObject);
			this.limitedEmblemImage.color = ExpirationEmblemImageStartColor;
			iTween.ColorTo(limitedEmblemImage.gameObject, iTween.Hash("a", 1.0f, "time", ExpirationEmblemImageFadaTime, "easetype", iTween.EaseType.linear));

			// Together these two waits last 1.2 s: the 0.4 s fade-in plus the 0.8 s hold.
			yield return new WaitForSeconds(ExpirationEmblemImageFadaTime);

			yield return new WaitForSeconds(ExpirationEmblemImageDisplayTime);

			iTween.Stop(limitedEmblemImage.gameObject);
			// Alpha is forced to full before fading out, so the fade starts from opaque even if
			// the fade-in tween had not quite finished.
			this.limitedEmblemImage.color = ExpirationEmblemImageEndColor;
			iTween.ColorTo(limitedEmblemImage.gameObject, iTween.Hash("a", 0.0f, "time", ExpirationEmblemImageFadaTime, "easetype", iTween.EaseType.linear));

			yield return new WaitForSeconds(ExpirationEmblemImageFadaTime);

			yield return new WaitForSeconds(ExpirationEmblemEffectDelayTime);

			this.isStopEffect = true;

		}

		/// <summary>
		/// エフェクト同期制御.
		/// </summary>
		public void SetExpirationEmblemEffectSyncer(LoopEffectSyncer effectSyncer)
		{
			// Stops first, so a cycle started under the old syncer, or the endless loop, does not
			// carry on under the new one.
			Stop();
			this.effectSyncer = effectSyncer;
		}

		/// <summary>
		/// 1回だけ再生.
		/// </summary>
		public void PlayLoopEffectOnce()
		{
			StartCoroutine(PlayCoroutine());
		}

		/// <summary>
		/// 1回再生完了しているかどうか
		/// </summary>
		public bool IsCompletedLoopEffectOnce()
		{
			return isStopEffect;
		}
	}
}

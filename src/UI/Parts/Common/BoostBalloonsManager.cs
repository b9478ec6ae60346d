/*
 * Base for balloon indicators that cycle through text-and-color patterns that subclasses register
 * with AddPattern. Initialize stops any running cycle, gathers every BoostBalloon under
 * balloonsParent, including inactive ones, and when enabled with at least one pattern shows the
 * first one and starts PlayEffect. That coroutine loops: wait, fade out through an iTween value
 * tween that drives FadeUpdate, switch to the next pattern while invisible, then fade back in.
 */
#pragma warning disable 0108

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI.Parts.Common
{
public abstract class BoostBalloonsManager : MonoBehaviour
{
		[SerializeField]
		private Transform balloonsParent;

		[SerializeField]
		private float waitSec = 1f;
		[SerializeField]
		private float fadeSec = 0.5f;

		/// <summary>
		/// Parallel lists paired by index; AddPattern is the only writer and keeps their lengths
		/// equal.
		/// </summary>
		List<string> textList = new List<string>();
		List<Color> colorList = new List<Color>();

		BoostBalloon[] balloons;
		int dispIndex;

		Coroutine playEffectCoroutine;

		// Method
		public virtual void Initialize(bool enable)
		{
				// コルーチンを止めてから消す
				if (playEffectCoroutine != null)
				{
						StopCoroutine(playEffectCoroutine);
						playEffectCoroutine = null;
				}
				// Stops any fade still running, so it cannot overwrite the alpha reset below.
				iTween.Stop(gameObject);

				// バルーン（コマ＆文言）を取得
				balloons = balloonsParent.GetComponentsInChildren<BoostBalloon>(true);

				// リストが０件の場合は無効にする
				enable = enable && GetTextListCount() > 0;

				// バルーンの表示／非表示を切り替え
				foreach (var balloon in balloons)
				{
						balloon.gameObject.SetActive(enable);
				}

				// 表示インデックスを初期値に戻す
				dispIndex = 0;

				if (enable)
				{
						// 透明度を元に戻して表示を更新
						SetAlphas(1f);
						UpdateViews();

						// コルーチンで自動表示開始
						playEffectCoroutine = StartCoroutine(PlayEffect());
				}
		}

		protected int GetTextListCount()
		{
				return textList.Count;
		}

		protected void AddPattern(string text, Color color)
		{
				textList.Add(text);
				colorList.Add(color);
		}

		// PlayEffect
		IEnumerator PlayEffect()
		{
				while (true)
				{
						// With the defaults, each pattern lasts 1 + 0.5 + 0.5 = 2 seconds; the
						// loop ends only through StopCoroutine or the component's coroutines being
						// halted.
						yield return new WaitForSeconds(waitSec);

						StartFade(true);
						yield return new WaitForSeconds(fadeSec);

						// The text is swapped while the balloons sit at alpha 0, so the change is
						// not visible.
						UpdateViews();
						StartFade(false);
						yield return new WaitForSeconds(fadeSec);
				}
		}

		// UpdateViews
		void UpdateViews()
		{
				// 表示文言ひとつと同色の表示色の組み合わせを、すべてのバルーン（コマ＆文言）に渡す
				var text = textList.ElementAtOrDefault(dispIndex);
				var color = colorList.ElementAtOrDefault(dispIndex);
				balloons.ToList().ForEach(balloon => { balloon.SetText(text, color); balloon.SetImageColor(color); });

				// 表示インデックスが最後に達していたら０に戻す
				dispIndex++;
				// Wraps around: two patterns go 0, 1, 0, 1…, and a single pattern stays at 0.
				if (dispIndex >= GetTextListCount())
				{
						dispIndex = 0;
				}
		}

		void SetAlphas(float alpha)
		{
				foreach (var balloon in balloons)
				{
						balloon.SetAlpha(alpha);
				}
		}

		// StartFade
		void StartFade(bool isFadeOut)
		{
				// iTween calls "onUpdate" by method name, so renaming FadeUpdate silently stops
				// the fade from reaching the balloons.
				iTween.ValueTo(gameObject, iTween.Hash(
								"from", isFadeOut ? 1f : 0f
								, "to",  isFadeOut ? 0f : 1f
								, "time", fadeSec
								, "easetype", "easeOutCubic"
								, "onUpdate", "FadeUpdate"
								));
		}

		// FadeUpdate
		void FadeUpdate(float fade)
		{
				SetAlphas(fade);
		}
}
}

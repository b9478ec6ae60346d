/*
 * Collects the notices for one page, sorts them and turns them in a coroutine. UpdateBroadcast
 * rebuilds a private queue from UserData.Broadcasts and restarts TickerRoutine. Each turn the
 * routine takes the head of the queue and marks it viewed. A repeating notice goes back on the
 * tail. Any other notice is also removed from UserData.Broadcasts, so later calls no longer
 * collect it. HideAnimation stops the routine. SlideHeight offsets the strip from the position
 * that Initialize records, so Initialize has to run before SlideHeight.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common.Header
{
	/// <summary>
	/// Ticker of the notices (UserData.Broadcasts) for one page. Notices are shown one after another,
	/// unviewed first and by priority; a notice that does not repeat is shown once and then dropped.
	/// </summary>
	public class BroadcastModule : ModuleBase
	{
		/// <summary>1件の表示時間（秒）</summary>
		private const float DisplayTime = 5f;

		/// <summary>上下スライド量</summary>
		private const float SlideDistance = 80f;

		/// <summary>
		/// Seconds the animated slide of SlideHeight takes.
		/// </summary>
		private const float SlideTime = 0.3f;

		[SerializeField]
		private Text broadcastText = null;

		[SerializeField]
		private GameObject root = null;

		private readonly List<Broadcast> broadcasts = new List<Broadcast>();
		private Broadcast.ViewPage viewPage;
		private Coroutine tickerRoutine;
		/// <summary>
		/// Anchored position captured in Initialize; it stays Vector2.zero if there was no
		/// RectTransform then.
		/// </summary>
		private Vector2 basePosition;

		public override void Initialize()
		{
			base.Initialize();
			if (RectTransform != null)
			{
				basePosition = RectTransform.anchoredPosition;
			}
		}

		/// <summary>
		/// 指定ページの告知を集め直して流し始める
		/// </summary>
		public void UpdateBroadcast(Broadcast.ViewPage page)
		{
			viewPage = page;
			broadcasts.Clear();
			broadcasts.AddRange(UserData.Broadcasts.FindAll(b => b.view_page == (int)page && b.IsInSession()));
			broadcasts.Sort((a, b) => a.ComparePriority(b));

			// Any running ticker is stopped before a new one starts, so two routines never take
			// from the same list.
			if (tickerRoutine != null)
			{
				StopCoroutine(tickerRoutine);
				tickerRoutine = null;
			}
			root.SetActive(broadcasts.Count > 0);
			// Unity cannot start a coroutine on an inactive object. In that case the root is shown
			// but nothing turns until UpdateBroadcast is called again while active.
			if (broadcasts.Count > 0 && gameObject.activeInHierarchy)
			{
				tickerRoutine = StartCoroutine(TickerRoutine());
			}
		}

		private IEnumerator TickerRoutine()
		{
			while (broadcasts.Count > 0)
			{
				// The list works as a rotating queue. For [A repeating, B not] it shows A and the
				// list becomes [B, A]. It then shows B, which is dropped, leaving [A]. From then
				// on A is shown every DisplayTime seconds.
				var broadcast = broadcasts[0];
				broadcasts.RemoveAt(0);
				broadcastText.text = broadcast.text;
				broadcast.Viewed = true;
				if (broadcast.IsRepeat())
				{
					broadcasts.Add(broadcast);
				}
				else
				{
					UserData.Broadcasts.Remove(broadcast);
				}
				yield return new WaitForSeconds(DisplayTime);
			}
			// Reached only once every notice left in the queue was non-repeating.
			root.SetActive(false);
			tickerRoutine = null;
		}

		/// <summary>
		/// 画面の演出に合わせて上下にずらす。isUp で上に退避、false で元の位置
		/// </summary>
		public void SlideHeight(bool isUp, bool isAnimation)
		{
			if (RectTransform == null)
			{
				return;
			}
			// For a base y of 20, the raised target is y 100.
			var target = isUp ? basePosition + new Vector2(0f, SlideDistance) : basePosition;
			if (!isAnimation)
			{
				RectTransform.anchoredPosition = target;
				return;
			}
			iTween.MoveTo(gameObject, iTween.Hash("x", target.x, "y", target.y, "time", SlideTime, "isAnchors", true));
		}

		protected override IEnumerator HideAnimation()
		{
			if (tickerRoutine != null)
			{
				StopCoroutine(tickerRoutine);
				tickerRoutine = null;
			}
			root.SetActive(false);
			yield break;
		}
	}
}

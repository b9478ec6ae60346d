/*
 * Shows a running patrol with a coin shortcut and a cancel. UpdateView computes the remaining
 * minutes once and caches them. The label, the cost shown and the cost passed on all come from
 * that cached value, so they don't count down while the popup stays open. The shortcut hands the
 * popup, a close action and the cost to OnShortcutPatrol. Cancel runs the OnCancelPatrol coroutine
 * to its end, then closes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Patrol
{
	/// <summary>
	/// Shows a patrol in progress with its remaining time. The shortcut ends it at once for coins
	/// (OnShortcutPatrol gets the cost), the cancel button calls it back (OnCancelPatrol).
	/// </summary>
	public class PatrolStatusPopup : PatrolPopupBase
	{
		[SerializeField]
		private Text remainingText = null;

		[SerializeField]
		private Text shortcutCoinText = null;

		[SerializeField]
		private Button shortcutButton = null;

		public Action<PatrolStatusPopup, Action, int> OnShortcutPatrol;

		public Func<App.Model.Patrol, IEnumerator> OnCancelPatrol;

		/// <summary>
		/// Set only in UpdateView.
		/// </summary>
		private int remainingMin;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			if (this.Patrol == null)
			{
				return;
			}
			this.remainingMin = this.Patrol.user_patrol.GetCompleteRemainingMin();
			if (remainingText != null)
			{
				remainingText.text = string.Format(LocaleTextManager.Instance.GetText("PATROL_REMAINING_MIN"), this.remainingMin);
			}
			if (shortcutCoinText != null)
			{
				shortcutCoinText.text = GetShortcutCoin().ToString();
			}
			if (shortcutButton != null)
			{
				// ショートカットはユーザーレベルで開放
				shortcutButton.interactable = UserData.OwnUser.level >= App.Data.Constant.GetIntValue(App.Model.Constant.PatrolUnlockLevel, 0);
			}
		}

		/// <summary>
		/// 残り時間 patrol_shortcut_m 分ごとに patrol_shortcut_n コイン（端数切り上げ）
		/// </summary>
		public int GetShortcutCoin()
		{
			int m = App.Data.Constant.GetIntValue(App.Model.Constant.PatrolShortcutM, 1);
			int n = App.Data.Constant.GetIntValue(App.Model.Constant.PatrolShortcutN, 1);
			// The m check avoids a division by zero. No time left means the shortcut is free.
			if (m <= 0 || this.remainingMin <= 0)
			{
				return 0;
			}
			// 125 minutes left with m = 60 and n = 10 gives CeilToInt(2.08) = 3, so 30 coins.
			return Mathf.CeilToInt(this.remainingMin / (float)m) * n;
		}

		public void OnClickShortcut()
		{
			if (this.OnShortcutPatrol != null)
			{
				this.OnShortcutPatrol(this, this.OnClickClose, GetShortcutCoin());
			}
		}

		public void OnClickCancel()
		{
			if (this.OnCancelPatrol == null)
			{
				return;
			}
			StartCoroutine(CancelRoutine());
		}

		private IEnumerator CancelRoutine()
		{
			// Waits for the caller's cancel work to finish before closing.
			yield return StartCoroutine(this.OnCancelPatrol(this.Patrol));
			this.OnClickClose();
		}
	}
}

/*
 * Reads the ResponseComplete, writes the achieved level and builds the reward text one line per
 * reward kind from locale formats. Without a result, the texts keep what they showed before.
 */
using System.Collections;
using System.Text;
using App.Service;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common.Popup;

namespace UI.Module.Patrol
{
	/// <summary>
	/// Lists what one finished patrol brought back (the ResponseComplete under Keys.Result).
	/// </summary>
	public class PatrolResultPopup : PopupBase
	{
		public enum Keys
		{
			Result,
		}

		[SerializeField]
		private Text rewardText = null;

		[SerializeField]
		private Text levelText = null;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			if (datas == null || !datas.ContainsKey(Keys.Result))
			{
				return;
			}
			var result = datas[Keys.Result] as ResponseComplete;
			if (result == null)
			{
				return;
			}
			if (levelText != null)
			{
				levelText.text = result.achived_level.ToString();
			}
			if (rewardText != null)
			{
				var text = new StringBuilder();
				var rewards = result.patrol_rewards;
				if (rewards != null)
				{
					// Only a positive cash or exp amount gets a line. The item line shows how many
					// items came back, not which ones. For cash 0, exp 50 and two items, the text
					// has two lines.
					if (rewards.cash > 0) text.AppendLine(string.Format(LocaleTextManager.Instance.GetText("PATROL_RESULT_CASH"), rewards.cash));
					if (rewards.exp > 0) text.AppendLine(string.Format(LocaleTextManager.Instance.GetText("PATROL_RESULT_EXP"), rewards.exp));
					if (rewards.user_items != null) text.AppendLine(string.Format(LocaleTextManager.Instance.GetText("PATROL_RESULT_ITEM"), rewards.user_items.Length));
				}
				// When patrol_rewards is null the builder is empty, which clears any earlier text.
				rewardText.text = text.ToString();
			}
		}
	}
}

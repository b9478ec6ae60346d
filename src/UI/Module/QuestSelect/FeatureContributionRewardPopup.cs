using System.Collections;
using System.Collections.Generic;
using App;
using App.Service;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// The rewards of a finished guild-battle rival (FeatureService.ResponseGvgDone under
	/// Keys.Result): what everyone got, what the player got for their own contribution, and the
	/// top-contributor rewards.
	/// </summary>
	public class FeatureContributionRewardPopup : PopupBase
	{
		public enum Keys
		{
			Result,
		}

		[SerializeField]
		private Text rewardText = null;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			var result = datas != null ? datas[Keys.Result] as FeatureService.ResponseGvgDone : null;
			if (result == null || !result.HasRewards())
			{
				rewardText.text = string.Empty;
				return;
			}
			// The plate has already received these; the popup only lists them.
			var received = new List<IReceivable>();
			foreach (var rewards in new[] { result.all_rewards, result.own_rewards, result.rank1_rewards, result.rank2_rewards })
			{
				if (rewards != null && rewards.rewards != null)
				{
					foreach (var reward in rewards.rewards)
					{
						received.Add(Receivable.Create(reward));
					}
				}
			}

			var lines = new List<string>();
			foreach (var r in received)
			{
				lines.Add(string.Format("{0} ×{1}", r.GetName().Replace("#n", ""), r.Count));
			}
			rewardText.text = string.Join("\n", lines.ToArray());
		}
	}
}

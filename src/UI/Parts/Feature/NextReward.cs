/*
 * Shows the EP still needed for the next reward, its progress gauge and its icon. It returns the
 * first next reward so the caller can choose between the reward and rank displays; with none, the
 * icon keeps its previous contents.
 */
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using UI.Parts.Common.Icon;

namespace UI.Parts.Feature {
   public class NextReward : MonoBehaviour
   {
		#region InspectorData
		[SerializeField]
		private Text nextRewardEpText = null;

		// 次ご褒美のゲージ
		[SerializeField]
		private Image nextRewardGuage = null;

		// 次ご褒美アイコン
		[SerializeField]
		private IconBase nextRewardIcon;

		#endregion

		public Reward UpdateView(UserFeature userFeature)
		{
			if (userFeature == null)
			{
				Debug.LogError("userFeature is null.");
				return null;
			}
			// 次ご褒美の残りEP
			nextRewardEpText.text = userFeature.next_reward_ep.ToString();
			// 次ご褒美のゲージ
			nextRewardGuage.fillAmount = userFeature.next_reward_ep_rate;

			// 次ご褒美アイコン
			var nextReward = userFeature.GetNextRewardFirst();
			if (nextReward != null)
			{
				var addIconData = Receivable.Create(nextReward);
				addIconData.SetIcon(nextRewardIcon);
			}

			return nextReward;
		}
	}
}

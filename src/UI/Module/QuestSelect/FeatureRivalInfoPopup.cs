using System.Collections;
using System.Collections.Generic;
using App.Model;
using App.Service;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// A feature rival and who has damaged it (FeatureService.RivalInfoPopupData under Keys.Data):
	/// the rival's remaining health and each contributor's share of the damage dealt, largest first.
	/// </summary>
	public class FeatureRivalInfoPopup : PopupBase
	{
		public enum Keys
		{
			Data,
		}

		[SerializeField]
		private ScrollListController contributionList = null;

		[SerializeField]
		private Text healthText = null;

		private bool isListInitialized;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			var data = datas != null ? datas[Keys.Data] as FeatureService.RivalInfoPopupData : null;
			if (data == null)
			{
				Debug.LogError("rival info is null.");
				return;
			}

			var contributions = data.contributions != null ? new List<UserFeatureContribution>(data.contributions) : new List<UserFeatureContribution>();
			contributions.Sort((a, b) => b.damage - a.damage);

			// The bars show each share of the damage dealt so far.
			int defeatedHealth = data.rival != null ? data.rival.defeated_health : data.rivalDefeatedHealth;
			if (data.rivalDefeatedHealth > defeatedHealth)
			{
				defeatedHealth = data.rivalDefeatedHealth;
			}
			if (defeatedHealth <= 0)
			{
				foreach (var c in contributions)
				{
					defeatedHealth += c.damage;
				}
			}

			if (healthText != null)
			{
				healthText.text = data.rival != null ? string.Format("{0}/{1}", data.rival.health - defeatedHealth, data.rival.health) : string.Empty;
			}

			if (!isListInitialized)
			{
				isListInitialized = true;
				contributionList.Initialize();
			}
			foreach (var node in contributionList.GetNodeList<FeatureRivalContributeListNode>())
			{
				node.defeatedHealth = defeatedHealth > 0 ? defeatedHealth : 1;
				node.isAnimated = false;
			}
			contributionList.UpdateList(contributions);
			contributionList.Refresh();
		}
	}
}

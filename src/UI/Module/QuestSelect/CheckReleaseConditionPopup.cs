/*
 * Fills a condition list for a locked stage. UpdateView passes the optional deck to the list
 * first, then fills the list with the conditions. The first fill calls Initialize and later fills
 * call UpdateList, tracked per instance because the popup is shown again with new data.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;
using UnityEngine;
using UI.Module.Common.Popup;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// Lists what a locked stage needs (Keys.ReleaseConditions), each marked met or not for the deck
	/// under Keys.SelectedDeck.
	/// </summary>
	public class CheckReleaseConditionPopup : PopupBase
	{
		public enum Keys
		{
			ReleaseConditions,
			SelectedDeck,
		}

		[SerializeField]
		private StageReleaseConditionListController listController = null;

		/// <summary>
		/// Keeps the list from being initialized twice when the same popup is reused.
		/// </summary>
		private bool isListInitialized = false;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			if (datas == null || !datas.ContainsKey(Keys.ReleaseConditions))
			{
				return;
			}
			var conditions = datas[Keys.ReleaseConditions] as List<StageReleaseConditionInformation>;
			// The deck is set before the rows are filled so each row is judged against it. A
			// missing entry passes null.
			listController.SetDeck(datas.ContainsKey(Keys.SelectedDeck) ? datas[Keys.SelectedDeck] as Deck : null);
			if (!isListInitialized)
			{
				isListInitialized = true;
				listController.Initialize(conditions);
			}
			else
			{
				listController.UpdateList(conditions);
			}
		}
	}
}

/*
 * Fills the sale result popup from the Hashtable passed to UpdateView: the SellResult under
 * Keys.Result gives the cash figure and the list of rewards, whose names are written one per line.
 */
using System.Collections;
using System.Text;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Sell
{
	/// <summary>
	/// After a sale: the cash received and anything else the sold units gave back.
	/// </summary>
	public class UnitSellResultPopup : PopupBase
	{
		public enum Keys
		{
			Result,
		}

		[SerializeField]
		private Text cashText = null;

		[SerializeField]
		private Text rewardsText = null;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			if (datas == null || !datas.ContainsKey(Keys.Result))
			{
				return;
			}
			var result = datas[Keys.Result] as App.Model.UnitUpdate.Sell.SellResult;
			if (result == null)
			{
				return;
			}
			cashText.text = result.cash.ToString();
			if (rewardsText != null)
			{
				var text = new StringBuilder();
				if (result.rewards != null)
				{
					foreach (var reward in result.rewards)
					{
						// The #n markers are removed rather than turned into line breaks, so each
						// reward name takes exactly one line.
						text.AppendLine(reward.GetName().Replace("#n", ""));
					}
				}
				rewardsText.text = text.ToString();
				// Nothing appended means the rewards text is hidden, so a null or empty rewards
				// list leaves no blank box.
				rewardsText.gameObject.SetActive(text.Length > 0);
			}
		}
	}
}

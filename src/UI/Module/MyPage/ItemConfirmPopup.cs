/*
 * Turns datas["Reward"] into an IReceivable through Receivable.Create, which sets the icon and
 * supplies the name. If there is no reward it logs an error and leaves the previous contents.
 */
using System.Collections;
using App;
using App.Model;
using UI.Module.Common.Popup;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.MyPage
{
	/// <summary>
	/// Shows one received reward (datas["Reward"]): icon, name and count. Any tap closes it.
	/// </summary>
	public class ItemConfirmPopup : PopupBase
	{
		[SerializeField]
		private IconBase icon = null;

		[SerializeField]
		private Text nameText = null;

		[SerializeField]
		private Text countText = null;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			// Indexing a Hashtable with a missing key yields null, so an absent entry reaches the
			// error path instead of throwing.
			var reward = datas != null ? datas["Reward"] as Reward : null;
			if (reward == null)
			{
				Debug.LogError("reward is null.");
				return;
			}
			IReceivable receivable = Receivable.Create(reward);
			receivable.SetIcon(icon);
			// The "#n" marker in names becomes a real line break.
			nameText.text = receivable.GetName().Replace("#n", "\n");
			countText.text = string.Format("×{0}", reward.count);
		}

		public void OnClickScreen()
		{
			OnClickClose();
		}
	}
}

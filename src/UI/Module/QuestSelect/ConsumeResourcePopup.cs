using System.Collections;
using App;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common.Popup;
using UI.Parts.Common.Icon;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// Detail of the resource a stage consumes (the IReceivable under Keys.Receivable): icon, name,
	/// description and how many are needed against how many the player has.
	/// </summary>
	public class ConsumeResourcePopup : PopupBase
	{
		public enum Keys
		{
			Receivable,
		}

		[SerializeField]
		private IconBase icon = null;

		[SerializeField]
		private Text nameText = null;

		[SerializeField]
		private ScrollText descriptionText = null;

		[SerializeField]
		private ConsumeResource consumeResource = null;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			if (datas == null || !datas.ContainsKey(Keys.Receivable))
			{
				return;
			}
			var receivable = datas[Keys.Receivable] as IReceivable;
			if (receivable == null)
			{
				Debug.LogError("receivable is null.");
				return;
			}
			receivable.SetIcon(icon);
			nameText.text = receivable.GetName().Replace("#n", "\n");
			descriptionText.SetTextWithAnimation(receivable.GetDescription());
			if (consumeResource != null)
			{
				consumeResource.UpdateView(receivable);
			}
		}
	}
}

using App;
using UnityEngine;
using UnityEngine.UI;
using UI.Parts.Common.Icon;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// What a stage consumes to enter: the resource's icon and title with "needed / owned".
	/// </summary>
	public class ConsumeResource : MonoBehaviour
	{
		[SerializeField]
		private IconBase icon = null;

		[SerializeField]
		private Text titleText = null;

		[SerializeField]
		private Text countText = null;

		/// <summary>A stage that consumes nothing gives no receivable: the view stays blank.</summary>
		public void UpdateView(IReceivable receivable)
		{
			if (receivable == null)
			{
				return;
			}
			receivable.SetIcon(icon);
			titleText.text = receivable.GetConsumeTitle();
			countText.text = string.Format("{0}/{1}", receivable.ConsumeCount, receivable.GetUserCount());
			// 足りない時は赤字
			countText.color = receivable.CanConsume() ? Color.white : Color.red;
		}
	}
}

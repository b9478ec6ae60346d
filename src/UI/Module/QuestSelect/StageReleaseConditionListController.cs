using App.Model;
using UnityEngine;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// List of a stage's release conditions. Each node asks it whether its condition is met by the
	/// deck chosen on the sortie window.
	/// </summary>
	public class StageReleaseConditionListController : ScrollListController
	{
		private Deck selectedDeck;

		public void SetDeck(Deck deck)
		{
			this.selectedDeck = deck;
		}

		public bool IsReleased(StageReleaseConditionInformation info)
		{
			return info.IsReleased(this.selectedDeck);
		}

		protected override void OnUpdateNode(int index, GameObject obj)
		{
			var node = obj.GetComponent<StageReleaseConditionListNode>();
			if (node != null)
			{
				node.SetController(this);
			}
			base.OnUpdateNode(index, obj);
		}
	}
}

using App.Model;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.SpecialSkillEvolution
{
	/// <summary>
	/// One evolution item row: the item's icon, its cost and how many the player owns; rows the
	/// player cannot afford are greyed out.
	/// </summary>
	public class SpecialSkillEvolutionItemNode : ScrollListNode
	{
		[SerializeField]
		private Button button = null;

		[SerializeField]
		private IconBase icon = null;

		[SerializeField]
		private Text costText = null;

		[SerializeField]
		private Text ownText = null;

		public App.Model.SpecialSkillEvolution Evolution { get; private set; }

		void Awake()
		{
			button.onClick.AddListener(SelectNode);
		}

		protected override void UpdateNodeInner(object data)
		{
			this.Evolution = data as App.Model.SpecialSkillEvolution;
			if (this.Evolution == null)
			{
				gameObject.SetActive(false);
				return;
			}
			UserItem userItem;
			int own = UserData.Item.TryGetById(this.Evolution.id, out userItem) ? userItem.count : 0;
			if (userItem != null)
			{
				icon.SetIcon(userItem.Item);
			}
			costText.text = this.Evolution.cost.ToString();
			ownText.text = own.ToString();
			icon.SetEnable(own >= this.Evolution.cost);
		}
	}
}

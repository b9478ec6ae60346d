/*
 * Shows an item's icon and the user's owned count for an item id; id 0 leaves the node unchanged.
 */
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
	public class CollectionItemListNode : MonoBehaviour
	{
		[SerializeField]
		private IconBase itemIcon;
		[SerializeField]
		private Text count;

		public void UpdateNode(int item_id)
		{
			if (item_id == 0)
			{
				return;
			}

			var item = App.Data.Item.GetByKey(item_id);
			this.itemIcon.SetIcon(item);
			this.count.text = UserData.Item.GetCount(item_id).ToString();
		}
	}
}

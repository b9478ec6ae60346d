using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Shop
{
	/// <summary>
	/// A start-dash unit in ShopStartDashUnitPopup's list; tapping it chooses the unit.
	/// </summary>
	public class ShopStartDashUnitListNode : SimpleUnitIconListNode
	{
		[SerializeField]
		private Button button = null;

		void Awake()
		{
			button.onClick.AddListener(SelectNode);
		}
	}
}

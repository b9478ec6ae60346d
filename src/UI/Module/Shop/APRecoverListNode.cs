using UnityEngine;
using UnityEngine.UI;
using UI.Parts.Common.Icon;

namespace UI.Module.Shop
{
	/// <summary>
	/// Row of the AP recovery popup: a stone or AP medicine with how many the player has and how
	/// many one recovery uses.
	/// </summary>
	public class APRecoverListNode : ScrollListNode
	{
		[SerializeField]
		private Button button = null;

		[SerializeField]
		private IconBase icon = null;

		[SerializeField]
		private Text nameText = null;

		[SerializeField]
		private Text countText = null;

		void Awake()
		{
			button.onClick.AddListener(SelectNode);
		}

		protected override void UpdateNodeInner(object data)
		{
			var item = data as APRecoverItem;
			if (item == null)
			{
				gameObject.SetActive(false);
				return;
			}
			if (item.IsStone())
			{
				icon.SetIcon(IconType.Empty);
				nameText.text = Singleton<LocaleTextManager>.Instance.GetText("COIN");
			}
			else
			{
				var master = item.GetItem();
				icon.SetIcon(master);
				nameText.text = master != null ? master.name : string.Empty;
			}
			countText.text = string.Format("{0}/{1}", item.GetRecoverItemUseNum(), item.GetRecoverItemNum());
			button.interactable = item.Active;
			icon.SetEnable(item.Active);
		}
	}
}

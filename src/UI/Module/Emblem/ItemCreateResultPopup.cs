/*
 * Shows the item that was just created or exchanged, with a subtitle chosen by whether the recipe
 * is normal. The confirm button hides it, and whatever ShowFinishCallBack the opener set runs
 * after that.
 */
namespace UI.Module.Emblem {
	using System.Collections;

	using UnityEngine;
	using UnityEngine.UI;

	using App.Model;

	using UI.Module.Common.Popup;

	public class ItemCreateResultPopup : PopupBase {
		public enum Keys {
			ItemCreate,
		}

		[SerializeField]
		private ItemCreateListNode itemNode;
		[SerializeField]
		private Button confirmButton;
		[SerializeField]
		private Text subtitle;
		[SerializeField]
		private Text ExchangeRestockText;
		
		public override void Initialize() {
			base.Initialize();

			confirmButton.onClick.AddListener(OnConfirm);
		}

		public override void UpdateView(Hashtable datas) {
			var itemCreate = datas[Keys.ItemCreate] as ItemCreate;
			if (itemCreate == null) {
				Debug.LogError("data is null.");
				return;
			}
			itemNode.Draw(itemCreate, false);

			// Normal recipes get the creation-success text, all others the exchange result text.
			if (itemCreate.recipe.IsNormal()) {
				subtitle.text = Singleton<LocaleTextManager>.Instance.GetText("ITEM_CREATE_SUCCESS");
			} else {
                subtitle.text = Singleton<LocaleTextManager>.Instance.GetText("ITEM_EXCHANGE_RESULT_SUBTITLE");
			}
		}

		private void OnConfirm() {
			Hide();
		}
	}
}

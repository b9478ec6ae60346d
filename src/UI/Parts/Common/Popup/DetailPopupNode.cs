/*
 * Row in a detail popup with a title, a main line and a detail line: UpdateView fills all three
 * with the main line in white, and UpdateEmpty shows the localized no-data text in gray with an
 * empty detail.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Common.Popup {
	public class DetailPopupNode : MonoBehaviour {
		#region Field
		[SerializeField]
		Text title = null;
		[SerializeField]
		Text main = null;
		[SerializeField]
		Text detail = null;
		#endregion

		#region Method

		public void UpdateView(string titleText, string mainText, string detailText) {
			title.text = titleText;
			main.text = mainText;
			main.color = Color.white;
			detail.text = detailText;
		}

		public void UpdateEmpty(string titleText) {
			title.text = titleText;
			main.text = Singleton<LocaleTextManager>.Instance.GetText("NO_DATA_TEXT");
			main.color = Color.gray;
			detail.text = string.Empty;
		}

		#endregion Method
	}
}

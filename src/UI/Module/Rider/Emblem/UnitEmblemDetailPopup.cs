/*
 * Popup listing a unit's equipped emblems, one DetailPopupNode per slot, from a List<UserEmblem>
 * passed under the "Emblems" key. Slots are titled counting from one; filled entries show name,
 * level and a level-based description, and null entries show the empty state. OnStartShow sets the
 * state to Show directly, and the window slides from its start position to its origin over 0.3
 * seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common.Popup;
using UI.Parts.Common.Popup;
using App.Model;

namespace UI.Module.Rider.Emblem {
	public class UnitEmblemDetailPopup : PopupBase {
		#region Field

		[SerializeField]
		protected List<DetailPopupNode> nodes = null;
		#endregion

		//--------------------------------------------------------------------
		// ### PopupBase ###

		#region PopupBase
		public override void UpdateView(Hashtable datas) {
			if(!datas.ContainsKey("Emblems")) {
				return;
			}

			List<UserEmblem> equipEmblems = (List<UserEmblem>)datas["Emblems"];
			// The list length must equal the node count, for example 3 emblems for 3 nodes;
			// otherwise nothing is drawn.
			if (equipEmblems.Count != nodes.Count) {
				Debug.LogWarning("nodes num mismatch");
				return;
			}

			for (int i = 0; i < equipEmblems.Count; i++) {
				UserEmblem ue = equipEmblems[i];
				string titleText = string.Format(Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_SLOT"), (i + 1));
				if (ue != null) {									
					string mainText = string.Format(Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_STATUS"), ue.Emblem.name, ue.level);
					string detailText = ue.Emblem.GetDescription(ue.level);
					nodes[i].UpdateView(titleText, mainText, detailText);
				} else {
					nodes[i].UpdateEmpty(titleText);
				}
			}
		}
		protected override void OnStartShow() {
			State = PopupState.Show;
		}

		protected override IEnumerator ShowAnimation() {
			//ウインドウを出現させる
			contentTop.transform.localPosition = new Vector3(animationStartPos.x, animationStartPos.y,contentTop.transform.localPosition.z);
			iTween.MoveTo(contentTop, iTween.Hash("x",originWindowPos.x,"y",originWindowPos.y,"time",0.3f,"isAnchors",true));

			//時間まち
			yield return new WaitForSeconds(0.3f);
		}
		#endregion
	}
}

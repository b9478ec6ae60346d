/*
 * Shows one popup several times in sequence and then closes itself. UpdateView reads the popup
 * from the "popup" key and a list of data tables from the "list" key. A coroutine adds the popup
 * once per table and checks every end of frame until its OnClose fires. An empty list closes this
 * popup at once.
 */
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common.Popup;
using UnityEngine;

namespace UI.Module.Common.Popup
{
	public class ContinuousPopup : PopupBase
	{
		public const string Popup = "popup";
		public const string HashList = "list";

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			var popup = datas[Popup] as PopupBase;
			var hashList = datas[HashList] as List<Hashtable>;
			StartCoroutine(WaitForAllPopupClose(popup, hashList));
		}

		private IEnumerator WaitForAllPopupClose(PopupBase popup, List<Hashtable> hashList)
		{
			foreach (var hash in hashList)
			{
				Singleton<SceneManager>.Instance.AddPopup(popup, hash);
				bool closeWait = true;
				// Each pass replaces OnClose and captures a new closeWait, so only the current
				// showing ends the wait.
				popup.OnClose = (p) => { closeWait = false; };
				while (closeWait)
				{
					yield return new WaitForEndOfFrame();
				}
			}

			OnClickClose();
		}
	}
}

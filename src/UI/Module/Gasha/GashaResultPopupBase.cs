/*
 * Shared base for draw result popups. It holds the play data, whether another draw is possible,
 * and gashaAgain, which callers read after the popup hides to learn whether the user chose to draw
 * again. SetGashaExist and SetGashaPlayData must be called before UpdateView, because subclasses
 * read them there to set up the again button through SetActiveAgain.
 */
using UnityEngine;
using System;
using UI.Module.Common.Popup;

namespace UI.Module.Gasha {
	public class GashaResultPopupBase : PopupBase {
		[SerializeField]
		private GameObject againButtonRoot;

		protected bool gashaAgain;
		public bool GashaAgain {
			get {
				return gashaAgain;
			}
		}

		protected Action gashaPlayDataChangeCallback = null;
		public Action GashaPlayDataChangeCallback {
			set {
				gashaPlayDataChangeCallback = value;
			}
		}

		protected App.View.Direction.GashaPlayData gashaPlayData;
		public App.View.Direction.GashaPlayData GashaPlayData {
			get {
				return gashaPlayData;
			}
		}

		public void SetGashaPlayData(App.View.Direction.GashaPlayData gashaPlayData) {
			this.gashaPlayData = gashaPlayData;
		}

		protected bool isGashaExist;
		public void SetGashaExist(bool isExist) {
			isGashaExist = isExist;
		}
		protected void SetActiveAgain(bool enabled) {
			againButtonRoot.SetActive(enabled);
		}
		public virtual void OnConfirmButton() {
			Hide();
		}
		public virtual void OnAgainButton() {
			// The flag is set before Hide, so it is already readable when the hide finishes.
			gashaAgain = true;
			Hide();
		}
	}
}

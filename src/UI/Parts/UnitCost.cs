/*
 * Shows the owned unit count and max_unit, refreshing them on Awake. The extend button opens a
 * DeckExtendModule that is created on first use. A successful extension refreshes the counts and
 * then runs onSuccessDeckExtendCallback. The module is released when this object is destroyed.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using App;

namespace UI.Parts
{
	public class UnitCost : Controller
	{
		[SerializeField]
		protected Text currentUnitCount;

		[SerializeField]
		protected Text maxUnitCount;

		[SerializeField]
		protected Button expandButton;

		public Action onSuccessDeckExtendCallback;

		protected DeckExtendModule deckExtendModule;

		protected override void Awake ()
		{
			UpdateView ();
		}

		/**
		 * 情報の更新
		 */
		public void UpdateView ()
		{
			this.currentUnitCount.text = UserData.OwnUser.GetUnitNum ().ToString ();
			this.maxUnitCount.text = UserData.OwnUser.max_unit.ToString ();
		}

		public void OnClickExtendButton ()
		{
			// Created on the first click and reused afterwards; its success handler is bound only
			// at creation.
			if (this.deckExtendModule == null) {
				this.deckExtendModule = new DeckExtendModule ();
				this.deckExtendModule.OnSuccessDeckExtend = this.OnSuccessDeckExtend;
			}

			this.deckExtendModule.ShowDeckExtendPopup ();
		}

		void OnSuccessDeckExtend ()
		{
			this.UpdateView ();
			if (this.onSuccessDeckExtendCallback != null) {
				this.onSuccessDeckExtendCallback ();
			}
		}

		void OnDestroy ()
		{
			// Released only if a click ever created the module.
			if (this.deckExtendModule != null) {
				this.deckExtendModule.Release ();
			}
		}

		public void Disable ()
		{
			expandButton.interactable = false;
		}

	}
}

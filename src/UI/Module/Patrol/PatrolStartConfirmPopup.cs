/*
 * Lets the player pick a free deck and a duration for the patrol that the base class loaded.
 * UpdateView collects the decks with searching == 0 and resets both choices to the first entry.
 * UpdateSelection then republishes DeckId and the labels. The deck buttons cycle with wrap-around.
 * OnClickStart passes the popup, whose DeckId and Duration the caller reads, and OnClickClose, so
 * the caller decides when to close it. With no free deck, DeckId is 0 and the start button is
 * disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Patrol
{
	/// <summary>
	/// Confirms a patrol start: the player picks a deck that is not already out and a duration, and
	/// the start button hands the choice to OnStart with an action that closes the popup.
	/// </summary>
	public class PatrolStartConfirmPopup : PatrolPopupBase
	{
		/// <summary>選べる見回り時間（分）</summary>
		private static readonly int[] Durations = { 60, 180, 480 };

		[SerializeField]
		private Text descriptionText = null;

		[SerializeField]
		private Text deckNameText = null;

		[SerializeField]
		private Text durationText = null;

		[SerializeField]
		private Button startButton = null;

		/// <summary>
		/// Recollected on every UpdateView, so a deck that went out since the last showing drops
		/// off.
		/// </summary>
		private List<Deck> decks = new List<Deck>();
		private int deckIndex;
		private int durationIndex;

		/// <summary>
		/// Receives this popup and an action that closes it.
		/// </summary>
		public Action<PatrolStartConfirmPopup, Action> OnStart;

		public int DeckId { get; private set; }

		/// <summary>
		/// Minutes from the Durations table; OnClickDuration keeps durationIndex in range.
		/// </summary>
		public int Duration { get { return Durations[durationIndex]; } }

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			if (this.Patrol != null && descriptionText != null)
			{
				descriptionText.text = this.Patrol.description;
			}
			// 見回り中のデッキは選べない
			decks = UserData.Deck.List.FindAll(d => d.searching == 0);
			deckIndex = 0;
			durationIndex = 0;
			UpdateSelection();
		}

		public void OnClickNextDeck()
		{
			if (decks.Count == 0) return;
			deckIndex = (deckIndex + 1) % decks.Count;
			UpdateSelection();
		}

		public void OnClickPrevDeck()
		{
			if (decks.Count == 0) return;
			// Adding Count before subtracting keeps the value non-negative. Index 0 of 3 decks
			// gives (0 + 3 - 1) % 3 = 2, the last deck.
			deckIndex = (deckIndex + decks.Count - 1) % decks.Count;
			UpdateSelection();
		}

		public void OnClickDuration(int index)
		{
			// An out-of-range index is ignored and the current duration stays.
			if (index < 0 || index >= Durations.Length) return;
			durationIndex = index;
			UpdateSelection();
		}

		public void OnClickStart()
		{
			if (decks.Count == 0 || this.OnStart == null)
			{
				return;
			}
			this.OnStart(this, this.OnClickClose);
		}

		private void UpdateSelection()
		{
			// 0 when no deck is free.
			this.DeckId = decks.Count > 0 ? decks[deckIndex].deck_id : 0;
			if (deckNameText != null)
			{
				deckNameText.text = this.DeckId.ToString();
			}
			if (durationText != null)
			{
				durationText.text = string.Format(LocaleTextManager.Instance.GetText("PATROL_DURATION_MIN"), this.Duration);
			}
			if (startButton != null)
			{
				startButton.interactable = decks.Count > 0;
			}
		}
	}
}

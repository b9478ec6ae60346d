/*
 * Shows the background-music title of the current deck and opens a popup for choosing another
 * track. Initialize subscribes to the deck-BGM change event and OnDestroy removes it, so each
 * Initialize call adds one subscription. UpdateByDeckId records which deck is shown, refreshes the
 * title and enables the button only for a non-empty deck. The popup is created on first click,
 * reused afterwards, and receives the deck through a Hashtable under BgmPopup.Keys.Deck.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using App.Service;
using UI.Parts;
using UI.Module.Common.Popup;

namespace App.View.Common
{
    public class BgmInfo : MonoBehaviour
    {
        [SerializeField] private ScrollText bgmText;
        [SerializeField] private Button bgmButton;
        [SerializeField] private Text bgmButtonOnText;
        private BgmPopup bgmPopup = null;
        private int currentDeckId = 0;

        public void Initialize()
        {
            UserData.OnChangeDeckBgm += UpdateBgmTitle;
        }

        private void OnDestroy()
        {
            UserData.OnChangeDeckBgm -= UpdateBgmTitle;
            if (bgmPopup != null) {
                Destroy(bgmPopup.gameObject);
            }
        }

        public void OnClickBgmButton()
        {
            var deck = UserData.Deck.FindById(currentDeckId);
            if (deck.IsEmpty()) {
                return;
            }
            // Created once and kept, so later clicks reopen the same popup instance, which
            // OnDestroy cleans up.
            if (bgmPopup == null) {
                bgmPopup = ModuleFactory.CreateModule<BgmPopup>();
            }

            var args = new Hashtable();
            args.Add(BgmPopup.Keys.Deck, deck);
            Singleton<SceneManager>.Instance.AddPopup(bgmPopup, args, null);
        }
        
        public void UpdateByDeckId(int deckId)
        {
            currentDeckId = deckId;
            UpdateBgmTitle(deckId);

            var enableBgmButton = !UserData.Deck.FindById(currentDeckId).IsEmpty();
            if (bgmButton != null)
            {
                bgmButton.interactable = enableBgmButton;
            }
            if (bgmButtonOnText != null)
            {
                // Text colour follows the button state: white when usable, the shared disabled
                // grey otherwise.
                bgmButtonOnText.color = enableBgmButton == true ? Color.white : Colors.Disable;
            }
        }
        
        private void UpdateBgmTitle(int deckId) 
        {
            // The change event fires for any deck, so changes to decks other than the one
            // displayed are ignored.
            if (currentDeckId == deckId) {
                var bgm = UserData.Deck.FindById(currentDeckId).GetCurrentBgm();
                if (bgm != null) {
                    bgmText.SetTextWithAnimation(bgm.name);
                }
            }
        }
    }
}

/*
 * Builds a horizontal, scrollable row of deck views from a deck list and pages between them with
 * prev and next buttons. CreateList instantiates one DeckModule per deck and passes on the display
 * type, card prefab, drag callbacks and combo callbacks, so those must be set before it runs. It
 * then selects the user's active deck. The selected index drives the scroll position, the button
 * states and OnChangeDeckList, and the index-based update methods forward to the deck module at
 * that position.
 */
using System.Collections.Generic;
using UnityEngine;
using UI.Parts.DragNode;

namespace UI.Module.Common {

    public class DeckListModule : ModuleBase {

        private DragNodeBase.DragBeginCallback onDragBegin;
        private DragNodeBase.DragEndCallback onDragEnd;
        private DragNodeBase.DropCallback onDrop;

        [SerializeField]
        private DeckModule deckPrefab;

        [SerializeField]
        private CardModule cardPrefab;

        [SerializeField]
        private Transform parent;

        [SerializeField]
        private UnityEngine.UI.ScrollRect rect;

        [SerializeField]
        private UnityEngine.UI.RectMask2D mask;

        [SerializeField]
        private UnityEngine.UI.Button prevButton;

        [SerializeField]
        private UnityEngine.UI.Button nextButton;

        [SerializeField]
        private LoopEffectSyncer expirationEmblemEffectSyncer;

        private CardDisplayType dispType;

        private List<App.Model.Deck> decks; // デッキリスト
        /// <summary>
        /// Parallel to decks: element i shows decks[i], because both are filled in the same loop.
        /// </summary>
        private List<DeckModule> deckModules = new List<DeckModule>();
        private int index;

        // カードサイズ変更に合わせて、変更できるようにしておく
        [SerializeField]
        private Vector3 cardScale = Vector3.one;

        public System.Action<App.Model.Deck> OnChangeDeckList;
        public System.Action<App.Model.UserRider> onSelectRider;
        public System.Action<int, List<CardComboUIController.CardComboInfomation> > OnChangeComboDisplayType;

        public List<DeckModule> DeckModules { get { return this.deckModules; } }

        public void SetDispType(CardDisplayType dispType) {
            this.dispType = dispType;
        }

        public void SetCardPrefab(CardModule cardPrefab) {
            this.cardPrefab = cardPrefab;
        }

        public void SetDragNodeCallback(DragNodeBase.DragBeginCallback onDragBegin, DragNodeBase.DragEndCallback onDragEnd, DragNodeBase.DropCallback onDrop) {
            this.onDragBegin = onDragBegin;
            this.onDragEnd = onDragEnd;
            this.onDrop = onDrop;
        }

        public void CreateList(List<App.Model.Deck> decks) {
            this.decks = decks;

            foreach(var item in this.decks) {
                // カードだったりリーダーだったり
                var m = GameObject.Instantiate(deckPrefab);
                // Passing false keeps the prefab's local layout instead of its world position.
                m.transform.SetParent(parent.transform, false);
                m.transform.localScale = Vector3.one;

                var deck = m.GetComponent<DeckModule>();
                deck.Initialize();

                item.Refresh();
                deck.SetDeck(item);

                deck.SetDispType(this.dispType);

                deck.onSelectRider = this.onSelectRider;
                deck.SetDragNodeCallback(onDragBegin, onDragEnd, onDrop);

                // コンボ演出用
                deck.OnChangeComboDisplayType = this.OnChangeComboDisplayType;

                // Scales the shared prefab itself, so every card instantiated from it afterwards
                // carries cardScale.
                cardPrefab.transform.localScale = this.cardScale;
                deck.SetCardPrefab(cardPrefab);

                deck.CreateList(this.expirationEmblemEffectSyncer);

                deckModules.Add(deck);
            }

            // active_deck is treated as 1-based: deck 3 gives index 2, and any value of 1 or less
            // gives 0.
            this.index = Mathf.Max(0, UserData.OwnUser.active_deck - 1);
            // Set now and again at the end of the frame by InitDeckPosition.
            this.rect.horizontalNormalizedPosition = GetTarget();

            StartCoroutine(InitDeckPosition());

            // Initialize 時に、一発描画されてしまって、
            // インジケーターが残ってしまう問題を対応
            if(null != mask && !mask.enabled) {
                mask.enabled = true;
            }

            UpdateDeckButtonEnable();
        }

        // 最初の 1 回目をコルーチンで動作させる
        System.Collections.IEnumerator InitDeckPosition() {
            yield return new WaitForEndOfFrame();

            rect.horizontalNormalizedPosition = GetTarget();

            // An active deck beyond the list is reported only after positioning; the index is left
            // as it is.
            if(index >= decks.Count) {
                Debug.LogError("invalid active deck id.");
            }
        }

        public void UpdateList() {
            foreach(var item in deckModules) {
                item.UpdateList();
            }
        }

        public void UpdateAtIndex(int deckIndex) {
            deckModules[deckIndex].UpdateList();
        }

        public void UpdateAtIndex(int deckIndex, int cardIndex) {
            deckModules[deckIndex].UpdateAtIndex(cardIndex);
        }

        public void UpdateComboDisplayTypeAtIndex(int deckIndex) {
            deckModules[deckIndex].SetComboDisplayType();
        }

        public void ChangeDispType(CardDisplayType dispType) {
            foreach(var item in deckModules) {
                item.ChangeDispType(dispType);
            }
        }

        public void OnClickNext() {
            // Clamped to the last deck, so at the end the index stays put, while Scroll and
            // OnChangeDeckList still run.
            index = Mathf.Min(index + 1, deckModules.Count - 1);

            // Stops any scroll still in progress, and InitDeckPosition if pending, before starting
            // a new one.
            this.StopAllCoroutines();
            this.StartCoroutine(Scroll());

            UpdateDeckButtonEnable();

            if(null != OnChangeDeckList) {
                OnChangeDeckList(decks[index]);
            }
        }

        public void OnClickPrev() {
            index = Mathf.Max(index - 1, 0);

            this.StopAllCoroutines();
            this.StartCoroutine(Scroll());

            UpdateDeckButtonEnable();

            if(null != OnChangeDeckList) {
                OnChangeDeckList(decks[index]);
            }
        }

        private void UpdateDeckButtonEnable() {
            if(null != prevButton) {
                prevButton.interactable = index != 0;
            }

            if(null != nextButton) {
                nextButton.interactable = index != deckModules.Count - 1;
            }
        }

        // 現在選ばれているデッキを取得する
        public App.Model.Deck GetSelectedDeck() {
            return decks[index];
        }

        // 現在選ばれているデッキ以外を取得する
        public List<App.Model.Deck> GetNotSelectedDecks() {
            // Compares by reference, so every entry that is the same object as the selected deck
            // is excluded.
            return decks.FindAll((App.Model.Deck d) => d != decks[index]);
        }

        private float GetTarget() {
            // Maps the index to a 0..1 scroll position: index 2 of 5 decks gives 0.5, and a single
            // deck gives 0.
            return deckModules.Count > 1 ? (float)index / (float)(deckModules.Count - 1) : 0f;
        }

        private System.Collections.IEnumerator Scroll() {
            var target = GetTarget();
            var now = rect.horizontalNormalizedPosition;
            // Already at the target, so there is nothing to animate.
            if(Mathf.Abs(target - now) < float.Epsilon) {
                yield break;
            }

            float targetTime = 0.2f;
            float t = 0f;

            // Mathf.Lerp clamps its fraction, so the position reaches the target after 0.2 s of
            // accumulated time while the loop keeps yielding until t reaches 1.
            while(t < 1f) {
                t += Time.deltaTime;
                rect.horizontalNormalizedPosition = Mathf.Lerp(now, target, t / targetTime);

                yield return new WaitForFixedUpdate();
            }

            // Snaps exactly onto the target after the loop ends.
            rect.horizontalNormalizedPosition = target;

            yield break;
        }
    }
}

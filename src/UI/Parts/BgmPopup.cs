/*
 * Popup for choosing a deck's background music from the user's tracks, grouped by series.
 * Initialize runs once and wires list selection plus the show and hide callbacks. UpdateView takes
 * the deck from the args, and when showing finishes CreateBgmList rebuilds the list and preselects
 * the current track. OnSelectBgm tracks the chosen row, and OnClickOk checks it and starts
 * RequestDeckBgm. On success that coroutine updates the deck, raises the change notification and
 * closes. isInputDisabled blocks further taps while a request or close is in progress, and
 * HideCallBack clears it.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using App;
using App.Model;
using App.Service;
using UI.Module.Common.Popup;
using UI.Module.Common;

namespace UI.Parts
{
    public class BgmPopup : PopupBase {

        public enum Keys
        {
            Deck
        }

        [SerializeField] private BgmListController scrollListController = null;

        private DeckService deckService = new DeckService();

        private bool isInputDisabled = false;
        private ConfirmPopup errorPopup = null;
        /// <summary>
        /// Both indices point into the flattened list, header rows included. lastSelected keeps the
        /// row selected when the list was built.
        /// </summary>
        int lastSelected = 0;
        int currentSelect = 0;

        private Deck userDeck;

        public override void Initialize()
        {
            if (this.IsInitialize) return;

            base.Initialize();
            this.scrollListController.Initialize(null);
            this.scrollListController.onSelectNode = OnSelectBgm;

            // The list is rebuilt each time showing finishes, so it reflects the user's tracks at
            // that moment.
            this.HideFinishCallBack = new CallbackEvent(HideCallBack);
            this.ShowFinishCallBack = new CallbackEvent(CreateBgmList);
        }

        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);

            // A missing deck logs and returns before isInputDisabled is reset.
            userDeck = (datas != null ? datas[Keys.Deck] as Deck : null);
            if (userDeck == null) {
                Debug.LogError("deck is empty");
                return;
            }
            isInputDisabled = false;
        }

        private void CreateBgmList()
        {
            ResetBgmList();
            var userBgmList = UserData.Bgm.GetUserBgmBySeries();

            // Series are ordered by key, and tracks within one by priority and then id. For
            // example, (priority 2, id 5), (1, 9) and (1, 3) become ids 3, 9, 5.
            foreach (var bgmList in userBgmList.OrderBy(bgmList => bgmList.Key)) {
                var sortedList = bgmList.Value.OrderBy((bgm) => bgm.priority).ThenBy((bgm) => bgm.id).ToList();
                // An entry with id 0 carrying only the series id is inserted as the first row of
                // each series group.
                var category = new Bgm {id = 0, series_id = bgmList.Key};
                sortedList.Insert(0, category);
                this.scrollListController.AddList(sortedList, true);
            }

            // With no current track, both indices start from the first entry as on a fresh opening.
            lastSelected = 0;
            currentSelect = 0;
            Bgm currentBgm = userDeck.GetCurrentBgm();
            if (currentBgm != null)
            {
                int nowBgmId = currentBgm.id;
                // Both indices start at the row found for the current track's id, so OK without a
                // new selection closes without a request.
                int listIndex = scrollListController.CheckMatchedBgmId(nowBgmId);
                lastSelected = listIndex;
                currentSelect = listIndex;
            }
        }

        private void ResetBgmList()
        {
            scrollListController.RemoveAll();
            scrollListController.Clear();
        }

        private void OnSelectBgm(int index, object data, ScrollListNode node)
        {
            var cell = node as BgmListNode;

            // 同じのが選択されているか、カテゴリだった時は何もしない
            if (currentSelect == index || cell.isCategoryNode()) {
                return;
            }

            currentSelect = index;
        }

        private IEnumerator RequestDeckBgm(Bgm bgm)
        {
            int deckId = userDeck.deck_id;
            // Waits for the request to finish, then reads the outcome from deckService.Common.
            yield return StartCoroutine(deckService.RequestBgm(deckId, bgm.id));
            CommonResponse result = deckService.Common;
            // On failure the popup stays open and input is re-enabled so the user can retry.
            if (result == null || result.IsError) {
                Debug.LogError("api error.");
                isInputDisabled = false;
                yield break;
            }
            // The local deck is updated before the notification, so listeners that re-read the
            // deck see the new id.
            userDeck.bgm_id = bgm.id;
            UserData.NotifyChangeDeckBgm(deckId);
            // Must be cleared before OnClickClose, which returns early while input is disabled.
            isInputDisabled = false;

            OnClickClose();
        }
        
        public void OnClickOk()
        {
            if (isInputDisabled) {
                return;
            }
            // With no current track and no tap, both indices are 0 and the check below just
            // closes.
            var bgm = scrollListController.GetDataAtIndex<Bgm>(currentSelect);

            // 選択先と最初選択されていたものが、同じなら即close
            if (lastSelected == currentSelect || userDeck.bgm_id == bgm.id)
            {
                OnClickClose();
                return;
            }
            // A locked extra track gets its own message, and any other locked track gets a message
            // naming its series title.
            if (userDeck.CanUseBgm(bgm) == false) {
                if (bgm.IsExBgm()) {
                    BgmErrorPopup(Singleton<LocaleTextManager>.Instance.GetText("BGM_POPUP_EXUNIT_ERROR_TEXT"));
                    return;
                }
                var series = App.Data.Series.GetByKey(bgm.series_id);
                BgmErrorPopup(string.Format(Singleton<LocaleTextManager>.Instance.GetText("BGM_POPUP_SERIES_ERROR_TEXT"), series.title));
                return;
            }
            // Set before the coroutine starts, so taps during the request are ignored.
            isInputDisabled = true;
            StartCoroutine(RequestDeckBgm(bgm));
        }

        public override void OnClickClose()
        {
            if (isInputDisabled) {
                return;
            }
            // Blocks repeated close taps, and HideCallBack clears the flag once hiding completes.
            isInputDisabled = true;
            base.OnClickClose();
        }

        protected void HideCallBack()
        {
            // The error popup is destroyed along with this one and created again on the next
            // error.
            if (errorPopup != null) {
                Destroy(errorPopup.gameObject);
                errorPopup = null;
            }
            isInputDisabled = false;
        }

        private void BgmErrorPopup(string note) {
            // Created on the first error and reused for later errors while this popup stays open.
            if (errorPopup == null)
            {
                errorPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }
            var args = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            args[ConfirmPopup.keys.Note] = note;
            Singleton<SceneManager>.Instance.AddPopup(errorPopup, Singleton<LocaleTextManager>.Instance.GetText("ERROR"), null, args);
        }

    }
}

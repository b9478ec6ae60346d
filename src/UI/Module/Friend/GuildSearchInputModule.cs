/*
 * Collects optional guild search criteria, sends them to the server, and hands the results to the
 * search list screen while hiding itself. Cancel returns to that list without searching. isRequest
 * blocks repeat submits and cancel while a search runs, and it is cleared on failure or after the
 * results are shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using App.Service;
using UI.Module.Common;

namespace UI.Module.Friend
{
    public class GuildSearchInputModule : ModuleBase
    {
        [SerializeField] private GuildInputCommon guildNameInput;
        [SerializeField] private GuildActivityStyleSelect guildActivityStyleSelect;
        [SerializeField] private GuildRiderSeriesSelect guildRiderSeriesSelect;
        [SerializeField] private Button guildSubmitButton;
        [SerializeField] private Button guildCancelButton;
        [SerializeField] private GameObject guildSearchListMenu;
        [SerializeField] private GuildSearchListModule guildSearchListModuleScript;

        private GuildService guildService = new GuildService();

        private ConfirmPopup commonPopup = null;

        private bool isRequest = false;

        public override void Initialize()
        {
            base.Initialize();

            guildActivityStyleSelect.Initialize(true);
            guildRiderSeriesSelect.Initialize();
        }

        public void Release()
        {
            guildRiderSeriesSelect.Release();

            if (commonPopup != null) {
                Destroy(commonPopup.gameObject);
                commonPopup = null;
            }
        }

        public void Init()
        {
            guildNameInput.SetInputEnable(true);
            guildNameInput.SetText(string.Empty);

            // Unlike the establish form, the style and series selections are cleared here instead
            // of set to defaults.
            guildActivityStyleSelect.SelectClear();
            guildRiderSeriesSelect.SelectClear();
        }

        public void OnClickCancelButton()
        {
            // Cancel is ignored during a search, so this screen cannot close while a pending
            // result would still open the list.
            if (isRequest) {
                return;
            }

            gameObject.SetActive(false);
            guildSearchListModuleScript.RestartSearchList();
        }

        public void OnClickSubmitButton()
        {
            if (isRequest) {
                return;
            }
            isRequest = true;

            StartCoroutine(GuildSearchRequest());
        }

        // ギルド検索
        private IEnumerator GuildSearchRequest()
        {
            string guildName = guildNameInput.GetText();
            int guildActivityStyleId = guildActivityStyleSelect.GetActivityStyleId();
            int guildRiderSeriesId = guildRiderSeriesSelect.GetSeriesId();
            bool guildActivityStyleValid = guildActivityStyleSelect.IsActivityStyleValid();
            bool guildRiderSeriesValid = guildRiderSeriesSelect.IsSeriesValid();

            // The name is always sent, even when empty, while style_id and series_id are sent only
            // when their selection is valid. For example, name "abc" with only series 5 valid
            // sends name=abc and series_id=5.
            var datas = new Dictionary<string, string>();
            datas.Add("name", guildName);
            if (guildActivityStyleValid) {
                datas.Add("style_id", guildActivityStyleId.ToString());
            }
            if (guildRiderSeriesValid) {
                datas.Add("series_id", guildRiderSeriesId.ToString());
            }

            yield return StartCoroutine(guildService.RequestGuildSearch(datas));

            var response = guildService.GuildSearchResponse;
            // On failure this screen stays open with the flag cleared so the user can submit
            // again.
            if(response == null || response.IsError) {
                isRequest = false;
                yield break;
            }

            // 検索結果メニューを開く
            gameObject.SetActive(false);
            guildSearchListMenu.SetActive(true);
            // The results arrive as Search mode, replacing the list's search cache and title.
            guildSearchListModuleScript.SetSearchResponse(response.guild_list, GuildSearchListModule.Mode.Search);

            isRequest = false;
        }

        // エラーポップアップ
        private void ShowErrorPopup(string title, string text)
        {
            // Created on first use and destroyed by Release.
            if (commonPopup == null) {
                commonPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }
            Hashtable args = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            args.Add(ConfirmPopup.keys.Note, text);

            Singleton<SceneManager>.Instance.AddPopup(
                commonPopup,
                title,
                null,
                args);
        }
    }
}

/*
 * Shows guilds in one of two modes, server recommendations or the results of a search made on the
 * input screen, and keeps the last list of each mode in memory. Init shows recommendations and
 * asks the server only when none are cached. Tapping a guild opens the information screen with a
 * GuildCommon built from the player's state and that guild. The search button swaps to the input
 * screen, which returns results through SetSearchResponse, and returning from either screen shows
 * this one again through RestartSearchList. Release drops both caches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using App.Model;
using App.Service;

namespace UI.Module.Friend
{
    public class GuildSearchListModule : ModuleBase
    {
        public enum Mode
        {
            Search,
            Recommend,
        }

        [SerializeField] private Button guildSearchButton;
        [SerializeField] private ScrollListController scrollListController;
        [SerializeField] private GameObject textNoList;
        [SerializeField] private Text textSearchTitle;
        [SerializeField] private GameObject guildSearchInputMenu;
        [SerializeField] private GuildSearchInputModule guildSearchInputModuleScript;
        [SerializeField] private GameObject guildInformationMenu;
        [SerializeField] private GuildInformationModule guildInformationModuleScript;

        private GuildService guildService = new GuildService();

        private GuildCommon guildCommon = null;

        // 検索結果キャッシュ
        private List<GuildInfo> recommendListCache = null;
        /// <summary>
        /// Each cache lasts until Release or ClearListCaches, so reopening the screen shows it
        /// without a new request.
        /// </summary>
        private List<GuildInfo> searchListCache = null;

        private bool isRequest = false;

        public override void Initialize()
        {
            if (IsInitialize) {
                return;
            }

            base.Initialize();

            scrollListController.Initialize(null);
            scrollListController.onSelectNode = OnClickNode;
        }

        public void Release()
        {
            // キャッシュ破棄
            ClearListCaches();
        }

        public void Init(GuildCommon guild)
        {
            guildCommon = guild;

            StartCoroutine(GuildRecommandRequest());
        }

        /// <summary>
        /// backArg is ignored. The parameter lets the method serve as the information screen's
        /// cancel callback, while the input screen calls it with no argument.
        /// </summary>
        public void RestartSearchList(GuildCommon backArg = null)
        {
            gameObject.SetActive(true);
            // Redraws the list's current contents. The mode and title stay as they were.
            scrollListController.Refresh();
        }

        public void OnClickSearchButton()
        {
            if (isRequest) {
                return;
            }
            // The flag is set and cleared within this one call, so it only rejects a tap that
            // arrives while another action holds it.
            isRequest = true;

            // ギルド検索メニューを開く
            gameObject.SetActive(false);
            guildSearchInputMenu.SetActive(true);

            isRequest = false;
        }

        // リストノード選択
        private void OnClickNode(int index, object obj, ScrollListNode node)
        {
            if (guildCommon == null) {
                return;
            }

            if (isRequest) {
                return;
            }
            isRequest = true;

            // isScout is left false here, unlike the scout list.
            var selectGuildCommon = GuildCommon.Create(guildCommon.guildState, obj as GuildInfo, false, null, guildCommon.updateAction);

            // ギルド情報を表示するメニューを開く
            gameObject.SetActive(false);
            guildInformationMenu.SetActive(true);
            guildInformationModuleScript.Init(selectGuildCommon);
            guildInformationModuleScript.SetInfo(GuildInformationModule.Mode.Other);
            guildInformationModuleScript.OnCancelButtonCallback = RestartSearchList;

            isRequest = false;
        }

        private IEnumerator GuildRecommandRequest()
        {
            // キャッシュが残っていた場合は、そのデータを表示する
            if (recommendListCache == null) {
                // おすすめリクエスト
                yield return StartCoroutine(guildService.RequestGuildRecommandlist());

                var response = guildService.GuildSearchResponse;
                // On failure the previous list and title stay on screen. isRequest is cleared even
                // though Init never set it.
                if (response == null || response.IsError) {
                    isRequest = false;
                    yield break;
                }

                // レスポンス情報をキャッシュ
                recommendListCache = response.guild_list;
            }

            // 表示を更新
            UpdateList(Mode.Recommend);
        }

        /// <summary>
        /// Stores the list in the given mode's cache and then shows that mode. A null list shows
        /// the empty label.
        /// </summary>
        public void SetSearchResponse(List<GuildInfo> guildList, Mode searchMode)
        {
            // レスポンス情報をキャッシュ
            switch (searchMode) {
                case Mode.Search:
                    searchListCache = guildList;
                    break;
                case Mode.Recommend:
                    recommendListCache = guildList;
                    break;
                default:break;
            }

            // 表示を更新
            UpdateList(searchMode);
        }

        /// <summary>
        /// The count comes from the cache of the mode shown, and a null cache counts as 0. For
        /// example, a search that returned an empty list gives a count of 0 and shows the no-list
        /// label.
        /// </summary>
        public void UpdateList(Mode updateMode)
        {
            int count = 0;
            switch (updateMode) {
                case Mode.Search:
                    scrollListController.UpdateList(searchListCache);
                    count = searchListCache != null ? searchListCache.Count : 0;
                    textSearchTitle.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_SEARCH_LIST_MODE_TITLE_SEARCH");
                    break;
                case Mode.Recommend:
                    scrollListController.UpdateList(recommendListCache);
                    count = recommendListCache != null ? recommendListCache.Count : 0;
                    textSearchTitle.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_SEARCH_LIST_MODE_TITLE_RECOMMEND");
                    break;
                default:
                    break;
            }

            textNoList.SetActive(count == 0);
        }

        public void ClearListCaches()
        {
            recommendListCache = null;
            searchListCache = null;
        }

        public void OnRankingButton()
        {
            // Taps during a scene change are ignored.
            if (Singleton<SceneManager>.Instance.IsSceneChanging) {
                return;
            }

            if (isRequest) {
                return;
            }
            isRequest = true;

            // The flag is cleared only when the webview callback runs, so guild taps and the
            // search button stay blocked until then.
            Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl("webview/guild/dailyranking", () =>
            {
                isRequest = false;
            });
        }
    }
}

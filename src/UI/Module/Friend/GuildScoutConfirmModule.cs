/*
 * Lists the guilds that have sent scout requests, loads further pages from the server as the user
 * pulls at the bottom, and opens a guild's information screen when one is tapped. Init empties the
 * list, builds a fresh paginator, loads the first page and marks the latest scout as confirmed.
 * When the information screen's cancel returns here, Restart either drops the shown guild from the
 * list or refreshes it, depending on the GuildCommon it receives.
 */
using System;
using UnityEngine;
using App.Model;
using App.Service;

namespace UI.Module.Friend
{
    public class GuildScoutConfirmModule : ModuleBase
    {
        [SerializeField] private ScrollListController scrollListController;
        [SerializeField] private GameObject textNoList;
        [SerializeField] private GameObject guildInformationMenu;
        [SerializeField] private GuildInformationModule guildInformationModuleScript;

        private GuildService guildService = new GuildService();

        private Action paginationAction = null;

        private GuildCommon guildCommon = null;

        private bool isRequest = false;

        public override void Initialize()
        {
            // Guards against a second Initialize, which would set up the scroll list's handlers
            // again.
            if (IsInitialize) {
                return;
            }

            base.Initialize();

            scrollListController.Initialize(null);
            scrollListController.onSelectNode = OnClickNode;

            scrollListController.onStartPullToRefresh = OnStartPullToRefresh;
        }

        public void Release()
        {
        }

        public void Init(GuildCommon guild)
        {
            guildCommon = guild;

            scrollListController.RemoveAll();
            textNoList.SetActive(false);

            // A new closure restarts paging at page 1. Reusing the old one would continue from
            // where the last visit stopped.
            paginationAction = CreatePaginationAction();
            paginationAction();

            UserData.LastGuildScout.SetConfirmed();
        }

        public void Restart(GuildCommon backArg)
        {
            gameObject.SetActive(true);

            // A non-null argument with isScout false removes its guild and updates the empty
            // label. A null or scout-flagged argument only refreshes the list.
            if (backArg != null && !backArg.isScout) {
                scrollListController.Remove<GuildInfo>(backArg.guildInfo);
                textNoList.SetActive(scrollListController.GetListCount() <= 0);
            }
            else {
                scrollListController.Refresh();
            }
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

            // Combines the player's member record with the tapped guild and sets isScout to true,
            // so Restart can tell this instance apart.
            var selectGuildCommon = GuildCommon.Create(guildCommon.guildState, obj as GuildInfo, false, null, guildCommon.updateAction, true);

            // ギルド情報を表示するメニューを開く
            gameObject.SetActive(false);
            guildInformationMenu.SetActive(true);
            guildInformationModuleScript.Init(selectGuildCommon);
            guildInformationModuleScript.SetInfo(GuildInformationModule.Mode.Other);
            guildInformationModuleScript.OnCancelButtonCallback = Restart;

            isRequest = false;
        }

        private Action CreatePaginationAction ()
        {
            // page and lastPage are captured by the closure and persist across calls, and lastPage
            // -1 means no page has arrived yet. For example, once page 3 arrives with last_page 3,
            // page becomes 4, and the next call only ends the pull indicator without sending a
            // request.
            int page = 1;
            int lastPage = -1;
            return () =>
            {
                if (lastPage != -1 && page > lastPage) {
                    scrollListController.isPullToRefresh = false;
                    return;
                }

                StartCoroutine(guildService.RequestGuildGetScouts(page, (response) =>
                {
                    // On failure page is not advanced, so the next pull retries the same page. The
                    // indicator is cleared either way.
                    if (response != null && !response.IsError) {
                        scrollListController.AddList<GuildInfo>(response.list, true);
                        page++;
                        lastPage = response.last_page;
                        textNoList.SetActive(response.total <= 0);
                    }
                    scrollListController.isPullToRefresh = false;
                }));
            };
        }

        private void OnStartPullToRefresh (bool direction)
        {
            if (!direction) {
                // Clearing the flag ends the indicator that the controller started for the upward
                // pull.
                scrollListController.isPullToRefresh = false;
                return; // このタブは上スクロールによるloadingをしない
            }
            if (paginationAction != null) {
                paginationAction();
            }
        }
    }
}

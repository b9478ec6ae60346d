/*
 * Runs a tabbed popup that shows friend lists, user search and guild screens, one panel at a time.
 * Each tab index equals a Mode value. A change in the tab controller's selection is converted back
 * to a Mode, and SelectTab hides every panel before it shows and initializes the chosen one.
 * UpdateView starts a coroutine that loads guild info when none is passed, shows the member or
 * non-member tab set, picks a mode and waits for the show animation before selecting the tab.
 * Guild modules report changes through the stored GuildCommon's update action, which runs the same
 * path again with Mode.None. Modules are initialized in Initialize, reset on show, and destroyed
 * or released after hide.
 */
using System.Collections;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common;
using App.Service;
using UI.Module.Profile;

using Model = App.Model;

namespace UI.Module.Friend
{
    public class FriendPopup : PopupBase
    {
        /// <summary>
        /// The values double as tab indexes. None sits below the first tab, and End marks the
        /// highest valid one.
        /// </summary>
        public enum Mode
        {
            None,
            Follow,
            Follower,
            Recommend,
            Search,
            GuildSearch,
            GuildEstablish,
            GuildScoutConfirm,
            GuildInfo,
            GuildReward,
            GuildConfig,
            End = GuildConfig,
        }
        private Mode nowMode = Mode.None;

        [SerializeField]
        private GameObject subTitle;
        [SerializeField]
        private Text textSubTitle;
        [SerializeField]
        private Text textFollowNum;

        [SerializeField]
        private GameObject goSearchMenu;
        [SerializeField]
        private GameObject goList;

        [SerializeField]
        private FriendSearchModule friendSearchModuleScript;
        [SerializeField]
        private FriendListModule friendListModuleScript;
        [SerializeField]
        private TabButtonController tabButtonController;

        [SerializeField]
        private GameObject guildNotBelongTabs;
        [SerializeField]
        private GameObject guildBelongTabs;

        [SerializeField]
        private GameObject guildEstablishMenu;
        [SerializeField]
        private GameObject guildScoutConfirmMenu;
        [SerializeField]
        private GameObject guildSearchListMenu;
        [SerializeField]
        private GameObject guildSearchInputMenu;
        [SerializeField]
        private GameObject guildInformationMenu;
        [SerializeField]
        private GameObject guildAdministerMenuMenu;
        [SerializeField]
        private GuildEstablishModule guildEstablishModuleScript;
        [SerializeField]
        private GuildScoutConfirmModule guildScoutConfirmModuleScript;
        [SerializeField]
        private GuildSearchListModule guildSearchListModuleScript;
        [SerializeField]
        private GuildSearchInputModule guildSearchInputModuleScript;
        [SerializeField]
        private GuildInformationModule guildInformationModuleScript;
        [SerializeField]
        private GuildAdministerMenuModule guildAdministerMenuModuleScript;
        [SerializeField]
        private AchievementMenuModule achievementMenuModule;

        /// <summary>
        /// True from the end of the show animation to the end of the hide animation;
        /// UpdateViewRoutine waits on it.
        /// </summary>
        private bool isShowPopup = false;

        private GuildService service = new GuildService();
        private GuildCommon guildCommon = new GuildCommon();

        public override void Initialize()
        {
            base.Initialize();

            isShowPopup = false;
            ShowFinishCallBack = () => { isShowPopup = true; };
            HideFinishCallBack = () => { isShowPopup = false; };

            friendSearchModuleScript.Initialize();
            // Search results always get the scout check. List rows get none for a null friend or a
            // friend with the Other relation, and that hides the profile popup's scout button.
            // CanGuildScout is handed over as a delegate and runs only when the profile popup
            // calls it.
            friendSearchModuleScript.funcCheckGuildScout = (friend) => { return CanGuildScout; };
            friendListModuleScript.Initialize();
            // An API error in a list follow request closes the popup through the same guarded
            // close the button uses.
            friendListModuleScript.onApiError = OnClickClose;
            friendListModuleScript.funcCheckGuildScout = (friend) =>
            {
                if (friend == null || friend.IsOther()) { return null; }
                return CanGuildScout;
            };

            // TabController
            tabButtonController.Initialize();
            tabButtonController.OnChangeSelect = OnChangeSelect;

            // GuildModules
            guildEstablishModuleScript.Initialize();
            guildScoutConfirmModuleScript.Initialize();
            guildSearchListModuleScript.Initialize();
            guildSearchInputModuleScript.Initialize();
            guildInformationModuleScript.Initialize();
            guildAdministerMenuModuleScript.Initialize();
            achievementMenuModule.Initialize();
        }

        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);
            StartCoroutine(UpdateViewRoutine(datas));
        }

        /// <summary>
        /// 各種変更時にタブモジュールから呼び出します
        /// </summary>
        private void UpdateGuildInfo(GuildCommon guild)
        {
            // Mode.None lets UpdateViewRoutine pick GuildInfo or GuildSearch from the new
            // membership.
            Hashtable datas = new Hashtable();
            datas.Add("guildCommon", guild);
            datas.Add("showTabMode", Mode.None);
            UpdateView(datas);
        }

        /// <summary>
        /// ギルド加入状態でタブ表示制御
        /// ギルドに加入していなければギルド情報を取得しにいく
        /// タブ表示モード
        /// NONE=ギルド情報の状態を判断して表示
        /// </summary>
        private IEnumerator UpdateViewRoutine(Hashtable datas)
        {
            GuildCommon guild = datas["guildCommon"] as GuildCommon;
            // The key must be present and hold a Mode value; a missing entry gives null, and
            // unboxing null throws.
            Mode mode = (Mode)datas["showTabMode"];

            if (guild == null)
            {
                Debug.LogWarning("FriendPopup UpdateView guildCommon is null do intended ?");
                // The request calls back only on success; on failure guild stays null.
                yield return RequestGuildInfo((loaded) => { guild = loaded; });
            }
            guildCommon.Copy(guild);
            // Registered again on every update, so later changes from the guild modules come back
            // through UpdateGuildInfo.
            guildCommon.updateAction = UpdateGuildInfo; 
            bool isGuildBelong = (guildCommon != null && guildCommon.guildInfo != null);

            // 表示タブ制御
            guildNotBelongTabs.SetActive(!isGuildBelong);
            guildBelongTabs.SetActive(isGuildBelong);

            // 表示モード選択
            if ((int)mode > (int)Mode.None && (int)mode <= (int)Mode.End)
            {
                // Example: showTabMode Follower (2) lies in 1..10 and is kept. None (0), or any
                // value past End, falls back to GuildInfo for members and GuildSearch for others.
                nowMode = mode;
            }
            else
            {
                nowMode = isGuildBelong ? Mode.GuildInfo : Mode.GuildSearch;
            }

            // ポップアップ表示アニメ終了までウエイト
            yield return new WaitWhile(() => { return !isShowPopup; });

            // Selecting by index through the controller depends on the tab order matching the Mode
            // values.
            tabButtonController.SelectTab((int)nowMode);
        }

        /// <summary>
        /// Runs nested inside UpdateViewRoutine; onLoaded is not called when the response is
        /// missing or is an error.
        /// </summary>
        private IEnumerator RequestGuildInfo(System.Action<GuildCommon> onLoaded)
        {
            yield return StartCoroutine(service.RequestGuildInfo());

            GuildService.ResponseGuildInfo response = service.GuildInfoResponse;
            if (response == null || response.IsError) { yield break; }
            // The own user's guild membership is updated before the view data is built from the
            // member, guild, master-change and ability parts of the reply.
            UserData.OwnUser.SetJoinGuild(response.guild);

            onLoaded(GuildCommon.Create(response.guild_member, response.guild, response.change_master, response.guild_abilities));
        }

        /// <summary>
        /// タブ切り替え
        /// タブ移動後にタブ内処理を登録します
        /// </summary>
        /// <param name="mode">表示モード</param>
        private void SelectTab(Mode mode)
        {
            // Hides every panel and the follow count first, so each case only turns on what it
            // needs. A mode with no case, such as None, leaves just the subtitle visible with its
            // previous text.
            SetMemuModuleAllHide();
            subTitle.SetActive(true);
            nowMode = mode;

            switch (mode)
            {
                case Mode.Follow:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_FOLLOW_LIST");
                    goList.SetActive(true);
                    // Only the follow and follower lists show the follow count.
                    textFollowNum.gameObject.SetActive(true);
                    friendListModuleScript.UpdateList(FriendListModule.Mode.Follow);
                    break;

                case Mode.Follower:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_FOLLOWER_LIST");
                    goList.SetActive(true);
                    textFollowNum.gameObject.SetActive(true);
                    friendListModuleScript.UpdateList(FriendListModule.Mode.Follower);
                    break;

                case Mode.Recommend:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_RECOMMEND_USER");
                    goList.SetActive(true);
                    friendListModuleScript.UpdateList(FriendListModule.Mode.Recommend);
                    break;

                case Mode.Search:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_SEARCH_USER");
                    goSearchMenu.SetActive(true);
                    friendSearchModuleScript.Init();
                    break;

                case Mode.GuildSearch:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_SEARCH");
                    guildSearchListMenu.SetActive(true);
                    guildSearchListModuleScript.Init(guildCommon);
                    guildSearchInputModuleScript.Init();
                    break;

                case Mode.GuildEstablish:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_ESTABLISH");
                    guildEstablishMenu.SetActive(true);
                    guildEstablishModuleScript.Init(guildCommon);
                    break;

                case Mode.GuildScoutConfirm:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_SCOUT_CONFIRM");
                    guildScoutConfirmMenu.SetActive(true);
                    guildScoutConfirmModuleScript.Init(guildCommon);
                    break;

                case Mode.GuildInfo:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFO");
                    guildInformationMenu.SetActive(true);
                    guildInformationModuleScript.Init(guildCommon);
                    guildInformationModuleScript.SetInfo(GuildInformationModule.Mode.Owner);
                    break;

                case Mode.GuildReward:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_REWARD");
                    achievementMenuModule.gameObject.SetActive(true);
                    achievementMenuModule.UpdateList(AchievementMenuModule.Mode.Guild);
                    break;

                case Mode.GuildConfig:
                    textSubTitle.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_CONFIG");
                    guildAdministerMenuMenu.SetActive(true);
                    guildAdministerMenuModuleScript.Init(guildCommon);
                    // Lets the admin menu jump to the user search tab.
                    guildAdministerMenuModuleScript.userSearchAction = callUserSearch;
                    guildAdministerMenuModuleScript.SetMenu(
                        GuildAdministerMenuModule.MenuMode.AdministerMenu
                        , GuildMemberListController.ListType.None);
                    break;
            }
        }

        private void OnChangeSelect(int lastTab, int currentTab)
        {
            // Enum.ToObject does not check the range, so an index outside the enum reaches
            // SelectTab as a value that matches no case.
            Mode mode = (Mode) System.Enum.ToObject(typeof(Mode), currentTab);
            SelectTab(mode);
        }

        private void SetMemuModuleAllHide()
        {
            subTitle.SetActive(false);
            goList.SetActive(false);
            goSearchMenu.SetActive(false);
            textFollowNum.gameObject.SetActive(false);

            guildEstablishMenu.SetActive(false);
            guildScoutConfirmMenu.SetActive(false);
            guildSearchListMenu.SetActive(false);
            guildSearchInputMenu.SetActive(false);
            guildInformationMenu.SetActive(false);
            guildAdministerMenuMenu.SetActive(false);
            achievementMenuModule.gameObject.SetActive(false);
        }

        /// <summary>
        /// Every showing starts with all panels hidden and all tab buttons drawn in their normal
        /// state, before any tab is selected.
        /// </summary>
        protected override void OnStartShow()
        {
            base.OnStartShow();
            SetMemuModuleAllHide();

            // 念のためスプライトを戻しておく
            foreach (var it in tabButtonController.tabButtons)
            {
                it.UpdateStateView(TabStateButton.State.Normal);
            }
        }

        /// <summary>
        /// Once the hide animation ends, the friend modules are destroyed, the guild modules are
        /// released and the achievement list cache is cleared.
        /// </summary>
        protected override void OnFinishHide()
        {
            base.OnFinishHide();

            friendSearchModuleScript.Destroy();
            friendListModuleScript.Destroy();

            guildEstablishModuleScript.Release();
            guildScoutConfirmModuleScript.Release();
            guildSearchListModuleScript.Release();
            guildSearchInputModuleScript.Release();
            guildInformationModuleScript.Release();
            guildAdministerMenuModuleScript.Release();
            achievementMenuModule.ListCacheClear();
        }

        /// <summary>
        /// 閉じるボタン処理
        /// </summary>
        public override void OnClickClose()
        {
            // フォロー絡みの場合は閉じない
            if (friendListModuleScript.IsClickIcon()) { return; }
            if (friendListModuleScript.IsClickFollow()) { return; }
            if (friendSearchModuleScript.IsClickIcon()) { return; }
            if (friendSearchModuleScript.IsClickFollow()) { return; }

            // Reached only when neither friend module has a tap pending; onApiError also ends up
            // here.
            base.OnClickClose();
        }

        /// <summary>
        /// Scouting needs a loaded guild state in which the own user is an administrator. It is
        /// checked on each call, so it reflects the latest guild update.
        /// </summary>
        private bool CanGuildScout()
        {
            return (guildCommon != null
                && guildCommon.guildState != null
                && guildCommon.guildState.IsAdministrator());
        }

        /// <summary>
        /// Switches to the user search tab through the tab controller, using its Mode index.
        /// </summary>
        private void callUserSearch()
        {
            tabButtonController.SelectTab((int)Mode.Search);
        }
    }
}

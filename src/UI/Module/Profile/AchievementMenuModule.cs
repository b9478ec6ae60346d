/*
 * Shows achievement lists for four modes, regular, daily, event and guild, in one scroll list,
 * loading each list through the service and its cache. UpdateList sets the title, except in guild
 * mode, and the filter button. It then starts a mode-specific coroutine that requests the list
 * when the service has no cache for it and passes the result to InitList. Regular lists are also
 * filtered by the active categories and sorted by category, then by id. The active categories live
 * in a static list shared by all instances and are changed through the filter popup. Selecting a
 * row opens a detail popup; both popups are created once and reused.
 */
namespace UI.Module.Profile
{
    using System.Collections;
    using System.Collections.Generic;
    using App.Model;
    using App.Service;
    using App.Util;
    using UnityEngine;
    using UnityEngine.UI;

    public class AchievementMenuModule : ModuleBase
    {
        /// <summary>
        /// サービス.
        /// </summary>
        protected AchievementService service;

        /// <summary>
        /// タイトル.
        /// </summary>
        [SerializeField]
        private Text title;

        /// <summary>
        /// 対象無し表示.
        /// </summary>
        [SerializeField]
        private Text nothing;

        /// <summary>
        /// リスト操作系.
        /// </summary>
        [SerializeField]
        private ScrollListController scrollListController;

        /// <summary>
        /// 絞り込みボタン.
        /// </summary>
        [SerializeField]
        private Button filterButton;

        /// <summary>
        /// 有効カテゴリ.
        /// </summary>
        private static List<Achievement.CategoryType> activeCategoryTypes = new List<Achievement.CategoryType>() { Achievement.CategoryType.user, Achievement.CategoryType.community, Achievement.CategoryType.battle, Achievement.CategoryType.unit, Achievement.CategoryType.item, Achievement.CategoryType.story };

        /// <summary>
        /// カテゴリ絞込みポップアップ.
        /// </summary>
        private AchievementCategoryFilterPopup categoryFilterPopup;

        /// <summary>
        /// チャレンジ詳細ポップアップ.
        /// </summary>
        private AchievementDetailPopup achievementDetailPopup;

        /// <summary>
        /// モード指定.
        /// </summary>
        public enum Mode
        {
            None = 0,

            /// <summary>
            /// レギュラー.
            /// </summary>
            Regular,

            /// <summary>
            /// デイリー.
            /// </summary>
            Daily,

            /// <summary>
            /// イベント.
            /// </summary>
            Event,
            
            Guild
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Repeated calls return early, so the service and its cache are kept.
            if (this.IsInitialize)
            {
                return;
            }

            base.Initialize();

            // サービス生成
            this.service = new AchievementService();

            // スクロール初期化
            this.scrollListController.Initialize(null);
            // Row taps are routed to OnSelectAchive, which opens the detail popup.
            this.scrollListController.onSelectNode = this.OnSelectAchive;
        }

        public void ListCacheClear()
        {
            // Before Initialize there is no service and nothing to clear.
            if (this.service != null)
            {
                this.service.CacheClear();
            }
        }

        /// <summary>
        /// リスト初期化
        /// </summary>
        private void InitList(List<Achievement> list, Mode mode)
        {
            // 一覧更新
            this.scrollListController.UpdateList(list);

            // For a null or empty list, the no-items text appears only in Event mode; other modes
            // show an empty scroll list.
            if (list == null || list.Count <= 0)
            {
                this.nothing.enabled = (mode == Mode.Event);
            }
            else
            {
                this.nothing.enabled = false;
            }
        }

        private List<Achievement.CategoryType> GetActiveCategoryTypes()
        {
            return activeCategoryTypes;
        }

        private bool IsActiveCategory(Achievement.CategoryType category)
        {
            // The category set is static, so a filter chosen in one instance applies to every
            // instance and lasts while the app runs.
            return activeCategoryTypes.Contains(category);
        }
        
        private void SetActiveCategory(List<Achievement.CategoryType> activeCategoryList)
        {
            // The list is cleared and refilled in place rather than replaced, so the same list
            // object stays in use.
            activeCategoryTypes.Clear();
            activeCategoryTypes.AddRange(activeCategoryList);
        }
        
        /// <summary>
        /// サーバ通信してリスト初期化
        /// </summary>
        private IEnumerator InitListRegular(bool isForce = false)
        {
            // isForce requests the list again even when it is cached.
            if (!this.service.IsCache(AchievementService.Type.Regular) || isForce)
            {
                yield return this.StartCoroutine(this.service.RequestList(AchievementService.Type.Regular));
            }

            // Only achievements in active categories are copied into a new list, leaving the
            // service's list untouched.
            List<Achievement> sortedList = new List<Achievement>(this.service.Regulars.FindAll((x) => IsActiveCategory(x.categoryType)));
            // Within the same category the order is by id, otherwise by the enum order of the
            // category; e.g. ids 5 and 3 in one category give 5 - 3 = 2, so id 3 comes first.
            sortedList.Sort((a, b) => a.categoryType == b.categoryType ? a.id - b.id : a.categoryType - b.categoryType);
            InitList(sortedList, Mode.Regular);
            yield break;
        }

        /// <summary>
        /// サーバ通信してリスト初期化
        /// </summary>
        private IEnumerator InitListDaily(bool isForce = false)
        {
            if (!this.service.IsCache(AchievementService.Type.Daily) || isForce)
            {
                yield return this.StartCoroutine(this.service.RequestList(AchievementService.Type.Daily));
            }

            // Daily achievements are shown without category filtering or sorting.
            this.InitList(this.service.Dailies, Mode.Daily);
            yield break;
        }

        /// <summary>
        /// サーバ通信してリスト初期化
        /// </summary>
        private IEnumerator InitListEvent(bool isForce = false)
        {
            if (!this.service.IsCache(AchievementService.Type.Regular) || isForce)
            {
                yield return this.StartCoroutine(this.service.RequestList(AchievementService.Type.Regular));
            }

            this.InitList(this.service.Events, Mode.Event);
            yield break;
        }

        /// <summary>
        /// サーバ通信してリスト初期化
        /// </summary>
        private IEnumerator InitListGuild()
        {
            // Guild mode has no force option, so a cached guild list is always reused.
            if (!this.service.IsCache(AchievementService.Type.Guild))
            {
                yield return this.StartCoroutine(this.service.RequestList(AchievementService.Type.Guild));
            }

            this.InitList(this.service.Guilds, Mode.Guild);
            yield break;
        }

        /// <summary>
        /// リスト更新.
        /// </summary>
        public void UpdateList(Mode mode)
        {
            if (this.filterButton != null)
            {
                // The filter button is shown only for the regular list, because only that list
                // applies the category filter.
                this.filterButton.gameObject.SetActive(mode == Mode.Regular);
            }
            
            switch (mode)
            {
                case Mode.Regular:
                    this.title.text = Singleton<LocaleTextManager>.Instance.GetText("ACHIEVEMENT_TOTAL_CHALLENGE");
                    // The regular list loads on this component, while the other modes run their
                    // coroutines on the GameManager instance.
                    this.StartCoroutine(this.InitListRegular());
                    break;

                case Mode.Daily:
                    this.title.text = Singleton<LocaleTextManager>.Instance.GetText("ACHIEVEMENT_DAILY_CHALLENGE");
                    App.Core.Coroutine.BeginCoroutine(this.InitListDaily(), Singleton<GameManager>.Instance);

                    // The looked-at date is written at most once per app day, on the first daily
                    // view of that day.
                    if (!AppTime.IsSameAppDay(Util.AchievementNoticeIconCheck.DailyAchievementLookedDate))
                    {
                        Util.AchievementNoticeIconCheck.DailyAchievementLookedDate = AppTime.Now;
                    }
                    break;

                case Mode.Event:
                    this.title.text = Singleton<LocaleTextManager>.Instance.GetText("ACHIEVEMENT_EVENT_CHALLENGE");
                    App.Core.Coroutine.BeginCoroutine(this.InitListEvent(), Singleton<GameManager>.Instance);
                    break;
                    
                case Mode.Guild:
                    // Guild mode leaves the title text as it was.
                    App.Core.Coroutine.BeginCoroutine(this.InitListGuild(), Singleton<GameManager>.Instance);
                    break;
            }
        }

        public void OnClickFilter()
        {
            if (this.categoryFilterPopup == null)
            {
                this.categoryFilterPopup = ModuleFactory.CreateModule<AchievementCategoryFilterPopup>();
                // The close callback is set once, at creation; it applies the chosen filters and
                // reloads the regular list.
                this.categoryFilterPopup.OnCloseCallback = this.OnCloseFilterOrSortPopup;
            }

            // SetFilters receives the static category list object itself.
            this.categoryFilterPopup.SetFilters(this.GetActiveCategoryTypes());
            Singleton<SceneManager>.Instance.AddPopup(this.categoryFilterPopup, Singleton<LocaleTextManager>.Instance.GetText("FILTER"), null, CanvasLabel.ForeFront, null);
        }

        protected void OnCloseFilterOrSortPopup()
        {
            SetActiveCategory(this.categoryFilterPopup.GetFilters());
            // With a cached regular list, this only reruns the filtering and sorting.
            this.StartCoroutine(this.InitListRegular());
        }
        
        /// <summary>
        /// 詳細表示.
        /// </summary>
        private void OnSelectAchive(int index, object data, ScrollListNode node)
        {
            // Taps made during a scene change are ignored.
            if (Singleton<SceneManager>.Instance.IsSceneChanging)
            {
                return;
            }
            this.ShowAchievementDetailPopup(data as Achievement, node as AchievementNode);
        }

        /// <summary>
        /// 達成条件詳細ポップアップを表示.
        /// </summary>
        private void ShowAchievementDetailPopup(Achievement data, AchievementNode node)
        {
            if (this.achievementDetailPopup == null)
            {
                this.achievementDetailPopup = ModuleFactory.CreateModule<AchievementDetailPopup>();
            }

            Hashtable tableData = new Hashtable()
                {
                    { AchievementDetailPopup.Keys.Data, data },
                };

            // The popup gets the achievement under its Data key.
            Singleton<SceneManager>.Instance.AddPopup(this.achievementDetailPopup, tableData, null);
        }
    }
}

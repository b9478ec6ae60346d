/*
 * Shows the details of a match in a three-tab popup: rewards for a win, rewards for other
 * outcomes, and the match log. UpdateView reads a MatchDetails stored under the string key
 * "matchDetails". It merges each outcome's base rewards with any non-null extra individual and
 * guild reward lists. It then stores closures that fill the lists later. The win tab is selected
 * only after the show animation finishes. OnChangeTab sends both reward tabs to one list
 * controller and tells the closure which tab's list to use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Model;
using static App.Model.GvgMatch;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Feature
{
    public class FeatureGvgInfoPopup : PopupBase
    {
        public const string KeyMatchDetails = "matchDetails";

        /// <summary>
        /// Win is id 1, Other 2 and Log 3, matching the ids the tab controller passes to
        /// OnChangeTab.
        /// </summary>
        private enum Tab
        {
            Win = 1,
            Other,
            Log,
        }

        [SerializeField] private TabButtonController tabController;
        [SerializeField] private ScrollListController rewardListController;
        [SerializeField] private ScrollListController logListController;
        [SerializeField] private Text noDataText;

        private Action<Tab> onChangeRewardList;
        private Action onChangeLogList;
        private MatchDetails matchDetails;

        public override void Initialize()
        {
            if (IsInitialize)
            {
                return;
            }

            base.Initialize();

            ShowFinishCallBack = OnFinishShowCallback;

            tabController.Initialize();
            tabController.OnChangeSelect = OnChangeTab;

            rewardListController.Initialize(null);
            logListController.Initialize(null);
        }

        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);

            if (!datas.ContainsKey(KeyMatchDetails))
            {
                Debug.LogError("match details not found");
                return;
            }

            matchDetails = datas[KeyMatchDetails] as MatchDetails;

            rewardListController.gameObject.SetActive(false);
            logListController.gameObject.SetActive(false);

            // ToList makes a new list, so the AddRange calls append to it and not to rewards_win.
            // rewards_win must be non-null, since it is not checked. Order is base rewards, then
            // the individual, guild_1 and guild_2 extras, each only when non-null; 2 base rewards
            // plus 1 individual with null guild lists gives 3 rows.
            var rewardsWin = matchDetails.rewards_win.ToList();
            if (matchDetails.rewards_add_win_individual != null)
            {
                rewardsWin.AddRange(matchDetails.rewards_add_win_individual);
            }
            
            if (matchDetails.rewards_add_win_guild_1 != null)
            {
                rewardsWin.AddRange(matchDetails.rewards_add_win_guild_1);
            }

            if (matchDetails.rewards_add_win_guild_2 != null)
            {
                rewardsWin.AddRange(matchDetails.rewards_add_win_guild_2);
            }
            
            // Same merge for the Other tab, built from rewards_lose and the lose extras;
            // rewards_lose must also be non-null.
            var rewardsOther = matchDetails.rewards_lose.ToList();
            if (matchDetails.rewards_add_lose_individual != null)
            {
                rewardsOther.AddRange(matchDetails.rewards_add_lose_individual);
            }
            
            if (matchDetails.rewards_add_lose_guild_1 != null)
            {
                rewardsOther.AddRange(matchDetails.rewards_add_lose_guild_1);
            }

            if (matchDetails.rewards_add_lose_guild_2 != null)
            {
                rewardsOther.AddRange(matchDetails.rewards_add_lose_guild_2);
            }
            
            // Keyed by tab so the single reward closure can pick a list; Log has no entry, and
            // OnChangeTab never passes Log to that closure.
            var rewardsDict = new Dictionary<Tab, List<Reward>>
            {
                {Tab.Win, rewardsWin },
                {Tab.Other, rewardsOther},
            };
            
            onChangeRewardList = CreateChangeRewardListCallback(rewardsDict);
            onChangeLogList = CreateChangeLogListCallback(matchDetails.logs);
        }

        private void OnFinishShowCallback()
        {
            tabController.SelectTab((int) Tab.Win);
        }

        private void OnChangeTab(int lastId, int currentId)
        {
            rewardListController.gameObject.SetActive(false);
            logListController.gameObject.SetActive(false);

            var tab = (Tab) currentId;
            switch (tab)
            {
                case Tab.Win:
                // Both reward tabs share one list controller; only the list passed in differs.
                case Tab.Other:
                    rewardListController.gameObject.SetActive(true);
                    onChangeRewardList(tab);
                    break;
                case Tab.Log:
                    logListController.gameObject.SetActive(true);
                    onChangeLogList();
                    break;
                default:
                    Debug.LogErrorFormat("invalid tab id: {0}.", currentId);
                    break;
            }
        }

        private Action<Tab> CreateChangeRewardListCallback(Dictionary<Tab, List<Reward>> dict)
        {
            return tab =>
            {
                // The indexer throws for a tab with no entry, which is why only Win and Other
                // reach this closure.
                var copy = dict[tab];
                UpdateNoDataText(copy.Count > 0, false);
                rewardListController.UpdateList(copy);
            };
        }

        private Action CreateChangeLogListCallback(List<MatchLog> logs)
        {
            return () =>
            {
                // Sorting by day descending puts the latest day first: days 1,3,2 show as 3,2,1.
                // OrderByDescending is stable, so entries sharing a day keep their order from
                // logs.
                var copy = logs.ToList();
                UpdateNoDataText(copy.Count > 0, true);
                logListController.UpdateList(copy.OrderByDescending(log => log.day).ToList());
            };
        }

        private void UpdateNoDataText(bool hasData, bool isLog)
        {
            noDataText.gameObject.SetActive(false);

            if (!hasData)
            {
                var key = isLog ? "FEATURE_GVG_INFO_POPUP_NO_LOG" : "FEATURE_GVG_INFO_POPUP_NO_REWARD";
                noDataText.text = Singleton<LocaleTextManager>.Instance.GetText(key);
                noDataText.gameObject.SetActive(true);
            }
        }
    }
}

/*
 * Shows a floor's info in a popup with two tabs, rewards and logs. The data comes from a
 * FeatureService.ResponseGcFloorInfo passed to UpdateView. UpdateView hides both lists and builds
 * one closure per tab over the response's lists, but nothing is drawn until the show animation
 * ends. At that point OnFinishShowCallback selects the reward tab. The tab controller then calls
 * OnChangeTab, which shows only the selected tab's list and runs its closure to fill it. Each
 * closure also toggles the shared no-data label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using App.Service;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common;
using System.Linq;
using Service = App.Service.FeatureService;

namespace UI.Module.Feature
{
    public class FeatureGcFloorInfoPopup : Common.Popup.PopupBase
    {
        /// <summary>
        /// Values start at 1 and are matched against the ids the tab controller reports, so Reward
        /// is id 1 and Log is id 2.
        /// </summary>
        private enum Tab
        {
            Reward = 1,
            Log,
        }

        public enum Keys
        {
            FloorInfo,
        }

        [SerializeField] private TabButtonController tabController;
        [SerializeField] private ScrollListController rewardListController;
        [SerializeField] private ScrollListController logListController;
        [SerializeField] private Text noDataText;

        private Action onChangeRewardList;
        private Action onChangeLogList;
        private Service.ResponseGcFloorInfo floorInfo;

        public override void Initialize()
        {
            if (IsInitialize)
                return;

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

            // The key is the enum name as a string ("FloorInfo"), not the enum value itself; when
            // it is missing, the popup keeps the callbacks from any earlier UpdateView.
            if (!datas.ContainsKey(Keys.FloorInfo.ToString()))
            {
                Debug.LogError("floorInfo not found");
                return;
            }
            floorInfo = datas[Keys.FloorInfo.ToString()] as Service.ResponseGcFloorInfo;

            // Both lists stay hidden until a tab is selected, so rows from an earlier show are not
            // visible before the new data is applied.
            rewardListController.gameObject.SetActive(false);
            logListController.gameObject.SetActive(false);

            // The closures capture these lists now, but they are only read when a tab is selected.
            onChangeRewardList = CreateChangeRewardListCallback(floorInfo.rewards);
            onChangeLogList = CreateChangeLogListCallback(floorInfo.logs);
        }

        private void OnFinishShowCallback()
        {
            tabController.SelectTab((int) Tab.Reward);
        }

        private void OnChangeTab(int lastId, int currentId)
        {
            rewardListController.gameObject.SetActive(false);
            logListController.gameObject.SetActive(false);

            switch ((Tab) currentId)
            {
                case Tab.Reward:
                    rewardListController.gameObject.SetActive(true);
                    // Relies on UpdateView having set the callback before any tab is selected.
                    onChangeRewardList();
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

        private Action CreateChangeRewardListCallback(List<Reward> rewards)
        {
            return () =>
            {
                var rewardsCopy = rewards;
                UpdateNoDataText(rewardsCopy.Count > 0, false);
                rewardListController.UpdateList(rewardsCopy);
            };
        }

        private Action CreateChangeLogListCallback(List<GcFloorLog> logs)
        {
            return () =>
            {
                var copy = logs;
                // Shows the no-log text when the captured list is empty, while the list controller
                // still receives the empty list.
                UpdateNoDataText(copy.Count > 0, true);
                
                // Newest first: sorted by round descending, then by floor_id descending within a
                // round; rounds 2,2,1 with floors 3,5,9 come out as (2,5), (2,3), (1,9). The sort
                // builds a new list and leaves the captured list in its order.
                var list = copy
                    .OrderByDescending(log => log.round)
                    .ThenByDescending(log => log.floor_id)
                    .ToList();
                
                logListController.UpdateList(list);
            };
        }

        /// <summary>
        /// The label is hidden first and shown with a tab-specific locale text only for an empty
        /// list, so a tab with data always ends with the label hidden.
        /// </summary>
        private void UpdateNoDataText(bool hasData, bool isLog)
        {
            noDataText.gameObject.SetActive(false);

            if (!hasData)
            {
                var key = isLog ? "FEATURE_GC_INFO_POPUP_TAB_NO_LOG" : "FEATURE_GC_INFO_POPUP_TAB_NO_REWARD";
                noDataText.text = Singleton<LocaleTextManager>.Instance.GetText(key);
                noDataText.gameObject.SetActive(true);
            }
        }
    }
}

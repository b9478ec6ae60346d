/*
 * Runs the quest-select info panel for a feature with a supply mechanic, switching between a
 * Common view (stage list, guild board, floor history, manual) and a Supply view (supply item list
 * with a counter and a supply button). Show must run first, because every handler reads
 * userFeature. The isDisabledInput flag lets only one button action run at a time: each handler
 * returns early while it is set, and each clears it on its own completion path (an onDone delegate
 * or a popup/webview close callback). The supply-list and supply coroutines wait on a
 * FeatureService request, then read the matching result property on the same service. An
 * error-return result reloads the scene; a success merges the returned user feature and refreshes
 * the list. Popups are created on first use, reused after that, and destroyed in Release.
 */
using App.Model;
using App.Service;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Module.QuestSelect
{
    public class FeatureGcInfoPlate : FeatureInfoPlateBase
    {
        [SerializeField] private GameObject commonView = null;
        [SerializeField] private GameObject supplyView = null;
        [SerializeField] private FeatureInfoPlate infoPlate = null; // supplyView切り替え対応していないため流用
        [SerializeField] private FeatureRivalInfoPlate rivalInfoPlate = null;
        [SerializeField] private ScrollListController listStage = null;
        [SerializeField] private ScrollSelectListController listSupply = null;
        [SerializeField] private StageSelectWindowModule stageModule = null;
        [SerializeField] private Button supplyListButton = null;
        [SerializeField] private Button guildBoardButton = null;
        [SerializeField] private GameObject guildBoardNoticeIcon = null;
        [SerializeField] private Button floorHistoryButton = null;
        [SerializeField] private Button infoButton = null;
        [SerializeField] private Button supplyButton = null;
        [SerializeField] private Parts.Feature.SupplyCounter supplyCounter = null;
        [SerializeField] private Text stageSelectTitle = null;

        /// <summary>
        /// Rebuilt on every Show by rivalInfoPlate, so it is tied to the quest and feature passed
        /// to the most recent Show.
        /// </summary>
        private Action<UserFeatureRival> updateRivalInfoCallback = null;
        private FeatureService service = new FeatureService();
        private UserFeature userFeature = null;
        /// <summary>
        /// Shared by all five button handlers: set when an action starts and cleared only through
        /// that action's done path or close callback, so a path that never clears it leaves every
        /// button inert.
        /// </summary>
        private bool isDisabledInput = false;
        private ViewMode currentMode = ViewMode.Common;
        /// <summary>
        /// Null after Show until CreateSupplyList selects an entry; UpdateSupplyButtonActive and
        /// ExecuteSupply both depend on it.
        /// </summary>
        private GcSupplyItem currentSupplyItem = null;
        /// <summary>
        /// Holds the serialized title text so Common mode can restore it after Supply mode replaces
        /// it with the localized supply-list title.
        /// </summary>
        private string stageSelectTitleBase = null;
        /// <summary>
        /// Filled by the first floor-info request and reused for every later open; neither Show nor
        /// Release clears it.
        /// </summary>
        private FeatureService.ResponseGcFloorInfo floorInfoCache = null;
        private ConfirmPopup confirmPopup = null;
        private Guild.GuildBoardPopup guildBoardPopup = null;
        private Guild.GuildBoardTermsPopup guildBoardTermsPopup = null;
        private Feature.FeatureGcFloorInfoPopup floorInfoPopup = null;

        /// <summary>
        /// Prepares the supply list and leaves it hidden, records the base title before SwitchMode
        /// can overwrite it, and hooks counter changes so the supply button state follows the
        /// chosen count.
        /// </summary>
        private void Awake()
        {
            AddButtonListeners();
            this.listSupply.Initialize();
            this.listSupply.onSelectNode = OnSelectSupply;
            this.listSupply.gameObject.SetActive(false);
            this.stageSelectTitleBase = this.stageSelectTitle.text;
            this.supplyCounter.onChangeCount = UpdateSupplyButtonActive;
        }

        private void AddButtonListeners()
        {
            // The supply list, floor history and supply actions await requests or popups, so they
            // run as coroutines on this component; the guild board and manual handlers are plain
            // calls whose waits happen in close callbacks.
            this.supplyListButton.onClick.AddListener(() => StartCoroutine(ShowSupplyList()));
            this.guildBoardButton.onClick.AddListener(() => OnClickGuildBoardButton());
            this.floorHistoryButton.onClick.AddListener(() => StartCoroutine(ShowFloorInfoPopup()));
            this.infoButton.onClick.AddListener(() => ShowInfoWebview());
            this.supplyButton.onClick.AddListener(() => StartCoroutine(ExecuteSupply()));
        }

        /// <summary>
        /// Clears the supply list nodes and destroys each popup created so far, nulling the fields
        /// so the next use creates a fresh instance; the guild board popup also gets its own
        /// Release before it is destroyed.
        /// </summary>
        public override void Release()
        {
            this.listSupply.RemoveAll();

            if (this.confirmPopup != null)
            {
                Destroy(this.confirmPopup.gameObject);
                this.confirmPopup = null;
            }
            
            if (this.guildBoardPopup != null)
            {
                this.guildBoardPopup.Release();
                Destroy(this.guildBoardPopup.gameObject);
                this.guildBoardPopup = null;
            }

            if (this.guildBoardTermsPopup != null)
            {
                Destroy(this.guildBoardTermsPopup.gameObject);
                this.guildBoardTermsPopup = null;
            }

            if (this.floorInfoPopup != null)
            {
                Destroy(this.floorInfoPopup.gameObject);
                this.floorInfoPopup = null;
            }
        }

        /// <summary>
        /// Null quest or feature is logged and leaves every field unchanged.
        /// </summary>
        public override void Show(Quest quest, UserFeature feature)
        {
            if (quest == null || feature == null)
            {
                Debug.LogError("quest or userFeature is null");
                return;
            }

            this.userFeature = feature;
            this.currentSupplyItem = null;
            // this.userFeature is assigned on the line before, so the rival callback is applied to
            // the new feature's rival.
            this.updateRivalInfoCallback = this.rivalInfoPlate.CreateUpdateInfoCallback(this, quest, feature);
            this.updateRivalInfoCallback(this.userFeature.rival);
            // Passing false skips stageModule.UpdateStageList during the initial show.
            SwitchMode(ViewMode.Common, false);
        }

        private bool IsModeCommon()
        {
            return this.currentMode == ViewMode.Common;
        }

        private bool IsModeSupply()
        {
            return this.currentMode == ViewMode.Supply;
        }

        /// <summary>
        /// Any rival state change drops back to Common view with a stage-list refresh.
        /// </summary>
        public override void ChangeRivalState(UserFeatureRival.State state)
        {
            SwitchMode(ViewMode.Common);
        }

        /// <summary>
        /// Returns false when already in Common view so the caller can handle its back action
        /// itself; otherwise it closes the supply view, refreshing the stage list, and reports
        /// true.
        /// </summary>
        public bool TryCloseSupplyList()
        {
            if (this.currentMode == ViewMode.Common) return false;
            SwitchMode(ViewMode.Common);
            return true;
        }

        /// <summary>
        /// Every view toggle is derived from the single currentMode, so the common and supply
        /// groups are never active together.
        /// </summary>
        private void SwitchMode(ViewMode mode, bool isUpdateList = true)
        {
            this.currentMode = mode;
            this.infoPlate.SetFooterActive(IsModeCommon());
            this.commonView.SetActive(IsModeCommon());
            this.supplyView.SetActive(IsModeSupply());
            this.listStage.gameObject.SetActive(IsModeCommon());
            this.listSupply.gameObject.SetActive(IsModeSupply());
            this.stageSelectTitle.text = IsModeCommon() ? this.stageSelectTitleBase : Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GC_SUPPLY_LIST");

            if (IsModeCommon())
            {
                FixListSupplyAnimations();
                this.guildBoardNoticeIcon.SetActive(UserData.HasNewGuildBoardMessage);
                // onChangeTitle is invoked directly without the null check in ChangeTitle, so it
                // must be assigned before Show; a feature without a floor shows an empty title.
                var title = this.userFeature.HasFloor() ? this.userFeature.floor.name : string.Empty;
                this.onChangeTitle(title);
                if (isUpdateList) this.stageModule.UpdateStageList();
            }
            else if (IsModeSupply())
            {
                // ShowSupplyList passes false here because CreateSupplyList rebuilds the list
                // immediately afterwards.
                if (isUpdateList) this.listSupply.Refresh();
            }
        }

        private void OnClickGuildBoardButton()
        {
            if (this.isDisabledInput) return;

            this.isDisabledInput = true;

            // With the terms already accepted the board opens at once; otherwise the terms popup
            // decides. Agreeing chains into ShowGuildBoard, which keeps the gate held until the
            // board closes, while declining releases it.
            if (UserData.OwnUser.termbbs_accepted)
            {
                ShowGuildBoard();
            }
            else
            {
                if (this.guildBoardTermsPopup == null)
                {
                    this.guildBoardTermsPopup = ModuleFactory.CreateModule<Guild.GuildBoardTermsPopup>();
                }

                Singleton<SceneManager>.Instance.AddPopup(this.guildBoardTermsPopup, title: string.Empty, onClose: p =>
                {
                    var popup = p as Guild.GuildBoardTermsPopup;
                    if (popup.IsAgreed)
                    {
                        // The flag is set on the local user data, so later taps skip the terms
                        // popup.
                        UserData.OwnUser.termbbs_accepted = true;
                        ShowGuildBoard();
                    }
                    else
                    {
                        this.isDisabledInput = false;
                    }
                });
            }
        }

        private void ShowGuildBoard()
        {
            if (this.guildBoardPopup == null)
            {
                this.guildBoardPopup = ModuleFactory.CreateModule<Guild.GuildBoardPopup>();
            }

            // The gate is released only when the board popup closes; opening the board clears the
            // new-message icon.
            Singleton<SceneManager>.Instance.AddPopup(this.guildBoardPopup, title: string.Empty, onClose: _ => this.isDisabledInput = false);
            if (this.guildBoardNoticeIcon.activeSelf) this.guildBoardNoticeIcon.SetActive(false);
        }

        /// <summary>
        /// Reuses one ConfirmPopup with the SimpleMessage preset, puts the text in its Note entry,
        /// and titles it with the localized ERROR text for every message, success results included.
        /// </summary>
        private void ShowConfirmPopupByText(string text, Action<PopupBase> onClose = null)
        {
            if (this.confirmPopup == null)
            {
                this.confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }

            var datas = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            datas[ConfirmPopup.keys.Note] = text;
            Singleton<SceneManager>.Instance.AddPopup(this.confirmPopup, title: Singleton<LocaleTextManager>.Instance.GetText("ERROR"), onClose: onClose, datas: datas);
        }

        /// <summary>
        /// Turns the popup's close callback into a coroutine wait, so the caller resumes only after
        /// the user dismisses the message.
        /// </summary>
        private IEnumerator ShowAndWaitConfirmPopup(string text)
        {
            var isClosed = false;
            ShowConfirmPopupByText(text, p => isClosed = true);
            yield return new WaitUntil(() => isClosed);
        }

        private void ShowInfoWebview()
        {
            if (this.isDisabledInput) return;

            this.isDisabledInput = true;

            // The gate is released by the webview's close callback.
            Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl(
                $"{"webview/feature/manual"}?feature_id={this.userFeature.feature_id}",
                () => this.isDisabledInput = false
            );
        }

        /// <summary>
        /// Selects the first item by default. An empty list logs and returns before RemoveAll, so
        /// any previous nodes stay in place.
        /// </summary>
        private void CreateSupplyList(List<GcSupplyItem> list)
        {
            var selectSupply = list.FirstOrDefault();
            if (selectSupply == null)
            {
                Debug.LogError("model is null.");
                return;
            }

            this.listSupply.RemoveAll();
            this.listSupply.UpdateList(list);
            this.listSupply.UpdateSelect(selectSupply);
            OnSelectSupply(selectSupply);
        }

        private void UpdateSupplyListData(List<GcSupplyItem> newDataList)
        {
            foreach (var sup in this.listSupply.GetList<GcSupplyItem>())
            {
                // Entries are matched on both no and item_id. Only supplied_num is copied into the
                // existing objects; unmatched entries keep their old count, and new server entries
                // are not added.
                var newSup = newDataList.FirstOrDefault(m => sup.no == m.no && sup.item_id == m.item_id);
                if (newSup != null)
                {
                    sup.UpdateSuppliedNum(newSup.supplied_num);
                }
            }
        }

        /// <summary>
        /// Adapts the list's selection callback signature to the typed overload.
        /// </summary>
        private void OnSelectSupply(int index, object obj, ScrollListNode selectNode)
        {
            OnSelectSupply(obj as GcSupplyItem);
        }

        private void OnSelectSupply(GcSupplyItem supply)
        {
            if (supply == null)
            {
                Debug.LogError("supply is none");
                return;
            }

            // Selecting an entry retitles the panel with the item name, re-initializes the counter
            // for it and re-evaluates the supply button.
            this.currentSupplyItem = supply;
            this.onChangeTitle(this.currentSupplyItem.Item.name);

            this.supplyCounter.Init(this.currentSupplyItem);
            UpdateSupplyButtonActive();
        }

        private void UpdateSupplyButtonActive()
        {
            // Requires a selection and CanSupply for the counter's current count; it also runs on
            // every counter change through the hook set in Awake.
            this.supplyButton.interactable = this.currentSupplyItem != null && this.currentSupplyItem.CanSupply(this.supplyCounter.Count);
        }

        private void FixListSupplyAnimations()
        {
            var nodes = this.listSupply.GetNodes();
            foreach (var node in nodes)
            {
                var comp = node as SupplyListNode;
                if (comp != null) comp.FixAnimation();
            }
        }

        private void ReloadScene()
        {
            // The feature id is passed as a string so the reloaded QuestSelect scene reopens on
            // this feature.
            var tableInitParam = new Hashtable()
            {
                { QuestSelectPackage.Keys.FeatureId.ToString(), this.userFeature.feature_id.ToString() },
            };
            Singleton<SceneManager>.Instance.NextScene(SceneLabel.QuestSelect, true, TransitionEffect.EffectType.Wipe, tableInitParam);
        }

        private IEnumerator ShowSupplyList()
        {
            if (this.isDisabledInput) yield break;

            this.isDisabledInput = true;
            this.supplyListButton.interactable = false;

            Action onDone = () =>
            {
                this.isDisabledInput = false;
                this.supplyListButton.interactable = true;
            };

            yield return this.service.RequestGcSupplyList(this.userFeature);

            var result = this.service.GcSupplyList;
            // Null results and errors that are not error-returns only log and release the gate;
            // error-returns release the gate and reload the scene.
            if (result == null || (result.IsError && !result.IsErrorReturn))
            {
                Debug.LogError("api error.");
                onDone();
                yield break;
            }

            if (result.IsErrorReturn)
            {
                onDone();
                ReloadScene();
                yield break;
            }

            if (!result.HasSupplyItem())
            {
                Debug.LogError("no supply item");
                onDone();
                yield break;
            }

            // The check runs before Merge, so IsOpenToFight compares the floor object held before
            // the request with the returned floor.
            var isFloorOpenToFight = this.userFeature.floor.IsOpenToFight(result.user_feature.floor);
            this.userFeature.Merge(result.user_feature);
            // Passing false avoids refreshing a list that CreateSupplyList replaces on the next
            // line.
            SwitchMode(ViewMode.Supply, false);
            CreateSupplyList(result.supply_items);
            if (isFloorOpenToFight)
            {
                // When the rival appears, the gate stays held until that popup is closed.
                yield return ShowAndWaitConfirmPopup(Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GC_SUPPLY_RESULT_RIVAL_APPEAR"));
            }
            onDone();
        }

        private IEnumerator ExecuteSupply()
        {
            if (this.isDisabledInput) yield break;

            this.isDisabledInput = true;
            this.supplyButton.interactable = false;

            // Unlike the other handlers, onDone recomputes the supply button state from the
            // selection and count instead of simply re-enabling it.
            Action onDone = () =>
            {
                this.isDisabledInput = false;
                UpdateSupplyButtonActive();
            };

            if (this.currentSupplyItem == null)
            {
                Debug.LogWarning("not selected");
                onDone();
                yield break;
            }

            var supplyNum = this.supplyCounter.Count;

            // A zero or negative counter value makes no request and only restores the button
            // state.
            if (supplyNum <= 0)
            {
                Debug.LogWarning("not selected");
                onDone();
                yield break;
            }

            // The request sends the selected entry's no and the counter value.
            yield return this.service.RequestGcSupply(this.userFeature, this.currentSupplyItem.no, supplyNum);

            var result = this.service.GcSupply;
            if (result == null || (result.IsError && !result.IsErrorReturn))
            {
                Debug.LogError("api error.");
                onDone();
                yield break;
            }

            if (result.IsErrorReturn)
            {
                onDone();
                ReloadScene();
                yield break;
            }

            var isFloorOpenToFight = this.userFeature.floor.IsOpenToFight(result.user_feature.floor);
            this.userFeature.Merge(result.user_feature);
            UpdateSupplyListData(result.supply_items);

            var popupText = string.Empty;
            // Local inventory is reduced by the server's supplied_count, not by the requested
            // supplyNum. For example, with supplied_count 3 the item is consumed by 3 and the
            // message shows the item name and 3.
            if (result.supplied_count > 0)
            {
                var userItem = UserData.Item.FindById(this.currentSupplyItem.item_id);
                if (userItem != null)
                {
                    userItem.Consume(result.supplied_count);
                }
                else
                {
                    Debug.LogWarning("no item");
                }

                var baseText = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GC_SUPPLY_RESULT");
                // The localized template receives the item name as argument 0 and the supplied
                // count as argument 1.
                popupText = string.Format(baseText, this.currentSupplyItem.Item.name, result.supplied_count);
            }
            else
            {
                popupText = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GC_SUPPLY_RESULT_NONE");
            }

            if (isFloorOpenToFight)
            {
                // The rival notice is appended on its own line so both messages appear in one
                // popup.
                popupText += $"\n{Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GC_SUPPLY_RESULT_RIVAL_APPEAR")}";
            }

            // The EP display, list and counter are refreshed only after the result popup closes;
            // the gate stays held until then.
            yield return ShowAndWaitConfirmPopup(popupText);
            this.infoPlate.UpdateEp(this.userFeature);
            this.listSupply.RefreshList();
            this.supplyCounter.Reload();
            onDone();
        }

        private IEnumerator ShowFloorInfoPopup()
        {
            if (this.isDisabledInput) yield break;

            this.isDisabledInput = true;
            this.floorHistoryButton.interactable = false;

            Action onDone = () =>
            {
                this.isDisabledInput = false;
                this.floorHistoryButton.interactable = true;
            };

            // Only the first open, or an open after a failed request, calls the server; the popup
            // opens only once cached data exists.
            if (this.floorInfoCache == null)
            {
                yield return this.service.RequestGcFloorInfo(this.userFeature);

                var result = this.service.GcFloorInfo;
                if (result == null || (result.IsError && !result.IsErrorReturn))
                {
                    Debug.LogError("api error.");
                    onDone();
                    yield break;
                }

                this.floorInfoCache = result;
            }

            if (this.floorInfoPopup == null)
            {
                this.floorInfoPopup = ModuleFactory.CreateModule<Feature.FeatureGcFloorInfoPopup>();
            }

            // The popup receives the cached response under its FloorInfo key, and the gate is
            // released when the popup closes.
            var datas = new Hashtable()
            {
                { Feature.FeatureGcFloorInfoPopup.Keys.FloorInfo.ToString(), this.floorInfoCache },
            };
            Singleton<SceneManager>.Instance.AddPopup(this.floorInfoPopup, title: string.Empty, onClose: p =>
            {
                onDone();
            }, datas: datas);
        }

        /// <summary>
        /// Selected by SwitchMode: Common shows the stage list and common view, Supply shows the
        /// supply list and supply view.
        /// </summary>
        private enum ViewMode
        {
            Common,
            Supply,
        }
    }
}

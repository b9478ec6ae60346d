/*
 * Shows the feature-specific info panels for a quest stage. Show makes sure a user progress record
 * exists and shows the common plate. It then enables each type plate whose enum name, lowercased,
 * equals feature.type and hides the rest. When the matched plate is the Gvg kind, it gets
 * callbacks that swap the stage list for a rescue list, retitle the stage header, and restore both
 * on close. SetStageTitleAndListStage must run before the rescue list opens, because opening and
 * closing it use stageTitle and listStage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
    public class StageSelectFeatureModule : ModuleBase
    {
        /// <summary>
        /// Hidden at initialization and on every Show, and visible only while the rescue list is
        /// open.
        /// </summary>
        [SerializeField] private ScrollListController listRescue;
        [SerializeField] private FeatureInfoPlate commonPlate;
        [Serializable]
        private class FeaturePlates
        {
            public FeatureInfoPlateBase plate;
            public App.Model.Feature.Type type = App.Model.Feature.Type.Raid;
        }
        /// <summary>
        /// Matched by lowercased enum name, so Type.Raid matches a feature.type of "raid". If
        /// several entries match, each is shown and activePlate ends as the last one.
        /// </summary>
        [SerializeField] private List<FeaturePlates> typePaltes;
        [SerializeField] private GameObject rivalInfo;

        private Text stageTitle;
        private ScrollListController listStage;
        /// <summary>
        /// Set by Show and null when no entry matched. The Gvg and Gc lookups below cast this field
        /// rather than searching the list again.
        /// </summary>
        private IFeatureInfoPlate activePlate;
        
        /// <summary>変更した title を元に戻すコールバック</summary>
        private Action onRevertStageTitle;
        private RescueSelect rescueSelect = new RescueSelect();

        public override void Initialize()
        {
            // Guard so that listRescue is not initialized again and its select callback is not
            // reassigned on repeated calls.
            if (IsInitialize)
                return;

            base.Initialize();
            
            listRescue.Initialize();
            listRescue.onSelectNode = OnSelectRescue;
            listRescue.gameObject.SetActive(false);
        }
        

        /// <summary>
        /// Both references are used when the rescue list opens and closes, so they must be set
        /// before a Gvg plate can fire its callbacks.
        /// </summary>
        public void SetStageTitleAndListStage(Text stageTitle, ScrollListController listStage)
        {
            this.stageTitle = stageTitle;
            this.listStage = listStage;
        }

        public void Show(Quest quest, App.Model.Feature feature, Action<string> onChangeTitle, Action<string> onLoadStageImage)
        {
            if (feature == null)
            {
                Debug.LogError("feature is null.");
                return;
            }
            
            //ライバルが出現するクエストであるか表示する
            rivalInfo.SetActive(feature.IsRivalAppear());
     
            // ユーザー進捗を参照する
            var userFeature = UserData.Feature.FindById(feature.id);
            // Creates and merges a record for a feature with no progress yet, so type plates
            // always receive a non-null userFeature.
            if (userFeature == null)
            {
                userFeature = UserFeature.NewFeature(feature.id);
                UserData.Feature.Merge(userFeature);
            }

            commonPlate.gameObject.SetActive(true);
            commonPlate.Show(quest, feature, onChangeTitle, onLoadStageImage);

            activePlate = null;
            foreach (var value in typePaltes)
            {
                if (value.type.ToString().ToLower() == feature.type)
                {
                    activePlate = value.plate;
                    value.plate.gameObject.SetActive(true);
                    value.plate.onChangeTitle = onChangeTitle;
                    value.plate.onLoadStageImage = onLoadStageImage;
                    value.plate.Show(quest, userFeature);
                }
                else
                {
                    value.plate.gameObject.SetActive(false);
                }
            }

            // With no matching type plate, nothing else loads a stage image, so a common image
            // path is passed to the callback instead.
            if (activePlate == null)
            {
                onLoadStageImage("Stage/image_CP");
            }

            // For any plate that is not a FeatureGvgInfoPlate, the cast gives null and no
            // callbacks are attached.
            AddCallbacksToGvgPlate(activePlate as FeatureGvgInfoPlate);
            listRescue.gameObject.SetActive(false);
        }

        private void AddCallbacksToGvgPlate(FeatureGvgInfoPlate plate)
        {
            if (plate == null)
            {
                return;
            }

            plate.onUpdateRescueList = OnUpdateRescueList;
            plate.onCloseRescueList = OnCloseRescueList;
            plate.onDoneRival = OnDoneRival;
        }

        public void SetActiveInfo(bool active)
        {
            commonPlate.gameObject.SetActive(active);
        }
        
        public void Release()
        {
            foreach (var value in typePaltes)
            {
                value.plate.Release();
            }
        }

        #region 救援リスト

        /// <summary>
        /// Returns true only when the rescue list is open and an active Gvg plate exists. In that
        /// case the rival is reverted before the list closes. If the list is open but the plate is
        /// inactive, the list stays open and false is returned.
        /// </summary>
        public bool TryCloseRescueList()
        {
            if (!listRescue.gameObject.activeSelf)
                return false;

            var plate = GetActiveGvgPlate();
            if (plate != null)
            {
                plate.RevertRival();
            }
            else
            {
                return false;
            }

            OnCloseRescueList();
            return true;
        }

        /// <summary>
        /// Logs an error whenever there is no active Gvg plate, including when called from the
        /// rescue list handlers.
        /// </summary>
        private FeatureGvgInfoPlate GetActiveGvgPlate()
        {
            var plate = activePlate as FeatureGvgInfoPlate;
            if (plate != null && plate.gameObject.activeSelf)
            {
                return plate;
            }
            else
            {
                Debug.LogError("gvg plate is inactive.");
            }

            return null;
        }

        #endregion
        
        #region GCサポート関連

        /// <summary>
        /// サポート協力者のリストを開いている場合に閉じる
        /// </summary>
        /// <returns>閉じた場合true</returns>
        public bool TryCloseGcSupplyList()
        {
            var plate = GetActiveGcPlate();
            if (plate != null)
            {
                return plate.TryCloseSupplyList();
            }
            return false;
        }

        /// <summary>
        /// Unlike GetActiveGvgPlate, returns null without logging.
        /// </summary>
        private FeatureGcInfoPlate GetActiveGcPlate()
        {
            var plate = activePlate as FeatureGcInfoPlate;
            if (plate != null && plate.gameObject.activeSelf)
            {
                return plate;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Only the first entry is checked, and a null entry or rival leaves the screen unchanged.
        /// Every node is stamped with the current rival's id, or 0 when rival is null.
        /// </summary>
        private void OnUpdateRescueList(UserFeatureRival rival, List<UserFeatureRescue> list)
        {
            var rescue = list.FirstOrDefault();
            if (rescue == null || rescue.rival == null)
            {
                Debug.LogError("rescue is null.");
                return;
            }

            var nodes = listRescue.GetNodeList<RescueListNode>();
            foreach (var n in nodes)
            {
                n.currentRivalId = rival != null ? rival.id : 0;
            }

            // Preselects the first rescue so that one entry is already highlighted when the list
            // appears.
            rescueSelect.Toggle(rescue, nodes[0]);
            listRescue.gameObject.SetActive(true);
            listRescue.UpdateList(list);
            listStage.gameObject.SetActive(false);

            // The immediately invoked function saves the current title and shows the localized
            // rescue-select text. It returns a closure that puts back the saved text; for example,
            // "Stage 3" is replaced and later restored.
            onRevertStageTitle = new Func<Action>(() =>
            {
                var title = stageTitle.text;
                stageTitle.text = LocaleTextManager.Instance.GetText("FEATURE_RESCUE_SELECT");
                return () => { stageTitle.text = title; };
            })();

            var plate = GetActiveGvgPlate();
            if (plate != null)
            {
                plate.ChangeRival(rescue.rival, true);
            }
        }

        /// <summary>
        /// The revert runs once and is then cleared, so a later close does not reset the title
        /// again.
        /// </summary>
        private void OnCloseRescueList()
        {
            listRescue.gameObject.SetActive(false);
            listRescue.RemoveAll();
            listStage.gameObject.SetActive(true);
            listStage.Refresh();
            onRevertStageTitle?.Invoke();
            onRevertStageTitle = null;
        }

        /// <summary>
        /// The rescue is read from the node's data object, and the highlight moves to this node's
        /// RescueListNode.
        /// </summary>
        private void OnSelectRescue(int index, object obj, ScrollListNode node)
        {
            var rescue = obj as UserFeatureRescue;
            rescueSelect.Toggle(rescue, node.GetComponent<RescueListNode>());

            var plate = GetActiveGvgPlate();
            if (plate != null)
            {
                plate.ChangeRival(rescue.rival, true);
            }
        }

        /// <summary>
        /// Called once the rival is done: closes the rescue list, then refreshes the EP shown on
        /// the common plate.
        /// </summary>
        private void OnDoneRival(UserFeature userFeature)
        {
            OnCloseRescueList();
            commonPlate.UpdateEp(userFeature);
        }
        
        
        [Serializable]
        private class ButtonTuple
        {
            public UnityEngine.UI.Button button;
            public Text text;
        }
        
        /// <summary>
        /// Holds at most one selected rescue and node pair. Toggle clears the old pair's flag and
        /// frame before marking the new pair, and skips null parts.
        /// </summary>
        private class RescueSelect
        {
            private UserFeatureRescue rescue;
            private RescueListNode node;

            public void Toggle(UserFeatureRescue rescue, RescueListNode node)
            {
                Active(false);
                this.rescue = rescue;
                this.node = node;
                Active(true);
            }

            private void Active(bool active)
            {
                if (rescue != null)
                {
                    rescue.isSelected = active;
                }
                if (node != null)
                {
                    node.SetActiveFrame(active);
                }
            }
        }
    }
}

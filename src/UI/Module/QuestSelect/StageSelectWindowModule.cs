/*
 * Drives the quest screen's stage-selection window and a plate that shows a feature rival's
 * status. Before showing, InitAndShow loads GC and then GvG feature data from FeatureService and
 * merges it into UserData, so CreateStages, run from the show-start callback, builds the list from
 * that data. The window slides in, may then show a GC contribution popup for a rival cached during
 * loading, and only after that re-enables package transitions. Picking a row saves the stage's
 * seen key, checks the GvG lock-out, and hands the UserStage to onSelectStage before hiding.
 * FeatureRivalInfoPlate returns a callback that redraws the rival's HP, timer, title and state
 * image for whatever UserFeatureRival it receives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Resource;
using Util;
using App.Model;
using App.Service;
using UI.Module.Common;

namespace UI.Module.QuestSelect
{
    // 討伐対象の詳細情報
    public class FeatureRivalInfoPlate : MonoBehaviour
    {
        [SerializeField]
        private Text hpCurrentText;
        [SerializeField]
        private Text hpMaxText;
        [SerializeField]
        private FeatureTimer timer;
        [SerializeField]
        private Image headerBg;
        [SerializeField]
        private GameObject[] appears;
        [SerializeField]
        private GameObject success;
        [SerializeField]
        private GameObject failed;

        /// <summary>
        /// Returns a closure that keeps the plate, quest and optional user feature, so the caller
        /// only supplies the rival. Each call redraws the whole plate from scratch.
        /// </summary>
        public Action<UserFeatureRival> CreateUpdateInfoCallback(IFeatureInfoPlate featurePlate, Quest quest, UserFeature userFeature = null)
        {
            return rival =>
            {
                UpdateRivalInfo(featurePlate, quest, rival, userFeature);
            };
        }

        // 初期化
        private void InitRivalInfo()
        {
            // Hides every status element and stops the timer, so each branch of UpdateRivalInfo
            // only turns on what it needs.
            headerBg.enabled = false;
            foreach (var unit in appears)
            {
                unit.SetActive(false);
            }
            success.SetActive(false);
            failed.SetActive(false);
            timer.Stop();
        }

        private void UpdateRivalInfo(IFeatureInfoPlate featurePlate, Quest quest, UserFeatureRival rival, UserFeature userFeature = null)
        {
            InitRivalInfo();
            // GC rules apply only when a user feature is given and its feature is GC. Without a
            // user feature, the non-GC rules are used.
            bool isGc = userFeature != null && userFeature.Feature.IsGc();
            // 出現無し
            if (rival == null)
            {
                featurePlate.ChangeTitle(Singleton<LocaleTextManager>.Instance.GetText("FEATURE_RIVAL_NOT_APPEAR_TITLE"));
                if (isGc)
                {
                    if (!userFeature.HasFloor())
                    {
                        Debug.LogError("floor is null");
                        return;
                    }
                    // With no rival, the floor image uses status slot 1, e.g. floor 7 gives
                    // "Floor/7_1_CP". If there is no floor, the method logs and stops after
                    // changing the title.
                    featurePlate.LoadStageImage(string.Format("Floor/{0}_{1}_CP", userFeature.floor.floor_id, 1));
                }
                else
                {
                    featurePlate.LoadStageImage(string.Format("Stage/none_CP", quest.feature_id));
                }
                return;
            }

            var state = UserFeatureRival.State.None;
            headerBg.enabled = true;
            // The countdown is the smaller of the rival's remaining seconds and the quest's, e.g.
            // rival 300 and quest 120 gives 120.
            int endRemainingTime = Mathf.Min(rival.CalcRemainingSec(), quest.EndRemainingTime);
            // 討伐済み
            if (rival.IsDefeat())
            {
                state = UserFeatureRival.State.Win;
                success.gameObject.SetActive(true);
            }
            // 敗走
            else if ((isGc && quest.EndRemainingTime == 0) || (!isGc && (rival.IsTimeLimit() || endRemainingTime == 0)))
            {
                state = UserFeatureRival.State.Lose;
                failed.gameObject.SetActive(true);
            }
            // 討伐中
            else
            {
                state = UserFeatureRival.State.Fight;
                foreach (var unit in appears)
                {
                    unit.SetActive(true);
                }
                hpCurrentText.text = rival.RemaingHealth.ToString();
                hpMaxText.text = rival.health.ToString();
                // GC fights hide the countdown entirely. Other fights count down endRemainingTime
                // in three two-digit fields and register a timer callback that re-runs this method
                // with the same quest and rival.
                if (isGc)
                {
                    timer.gameObject.SetActive(false);
                }
                else
                {
                    timer.SetFormat("{0:00}:{1:00}:{2:00}");
                    timer.Initialize(endRemainingTime);
                    timer.PlayCallback(() => UpdateRivalInfo(featurePlate, quest, rival));
                }
            }

            // The title shows the rival's unit level through a localized format string, whatever
            // state was chosen.
            featurePlate.ChangeTitle(string.Format(Singleton<LocaleTextManager>.Instance.GetText("FEATURE_RIVAL_STATUS"), rival.unit_level));
            if (isGc)
            {
                if (!userFeature.HasFloor())
                {
                    Debug.LogError("floor is null");
                    return;
                }
                // The GC image path uses the floor's current status number, e.g. floor 7 with
                // status 2 gives "Floor/7_2_CP".
                featurePlate.LoadStageImage(string.Format("Floor/{0}_{1}_CP", userFeature.floor.floor_id, (int)userFeature.floor.status));
            }
            else
            {
                // The resulting path holds only the rival id and the state as an int, giving
                // "Stage/<rival_id>_<state>_CP".
                featurePlate.LoadStageImage(string.Format("Stage/{1}_{2}_CP", quest.feature_id, rival.rival_id, (int)state));
            }
            featurePlate.ChangeRivalState(state);
        }

        private void OnDisable()
        {
            // The countdown is stopped whenever the plate is disabled, as InitRivalInfo also does
            // before each redraw.
            timer.Stop();
        }
    }

    /// <summary>
    /// Window listing the playable stages of the area passed to SetArea. It relies on ModuleBase
    /// for Show, Hide and IsInitialize.
    /// </summary>
    public class StageSelectWindowModule : ModuleBase
    {
        /// <summary>
        /// The window slides this far. When IsAnimationAdvance is true it enters from +SlideWidth
        /// and leaves to -SlideWidth, and the reverse when false.
        /// </summary>
        public float SlideWidth { private get; set; }
        public bool IsAnimationAdvance { get; set; }

        [SerializeField]
        private Text stageTitle;
        [SerializeField]
        private Text areaTitle;
        [SerializeField]
        private Image stageImage;
        [SerializeField]
        private GameObject logoParent;

        [SerializeField]
        private Image logoImage;

        [SerializeField]
        private ScrollListController listStages;

        [SerializeField]
        private StageSelectFeatureModule featureModule;

        [SerializeField]
        private UI.Module.Common.Window.TweenPosition mainWindowTweenPosition;

        [SerializeField]
        private StageBoostBalloonsManager balloonsManager;

        public Action<UserStage> onSelectStage;
        public Action returnButtonCallBack;
        private Area area;
        /// <summary>
        /// Holds an id only while a GC rival result is unconfirmed. Any value of 0 or below means
        /// no contribution popup is pending.
        /// </summary>
        private int featureGcRivalIdCache = -1; // 討伐戦終了後の初回ロード時の討伐対象ID
        private FeatureRivalInfoPopup rivalInfoPopup;
        /// <summary>
        /// Created by whichever request runs first and reused for later requests.
        /// </summary>
        private FeatureService fs;

        public override void Initialize()
        {
            // Repeat calls return here, so callbacks and the list handler are wired only once.
            if (IsInitialize)
            {
                return;
            }

            base.Initialize();

            this.ShowStartCallBack = OnStartShowCallback;
            this.HideFinishCallBack = OnHideFinishCallBack;

            this.stageTitle.text = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_SELECT");

            this.listStages.Initialize();
            // Row taps arrive at OnSelectStage with the row index.
            this.listStages.onSelectNode = OnSelectStage;

            this.featureModule.Initialize();
            this.featureModule.SetStageTitleAndListStage(this.stageTitle, this.listStages);
            // The direction defaults to forward until a caller changes it.
            this.IsAnimationAdvance = true;
        }

        public void InitAndShow()
        {
            StartCoroutine(InitAndShowRoutine());
        }

        private IEnumerator InitAndShowRoutine()
        {
            // GC and GvG data are merged before Show, because Show's start callback builds the
            // list from UserData. Each loader exits at once when the area's feature is not of its
            // kind.
            yield return TryInitFeatureGcData();
            yield return TryInitFeatureGvgData();
			Show();
        }

        public void SetArea(Area area)
        {
            this.area = area;
        }

        protected bool TryGetFeature(out App.Model.Feature fet)
        {
            fet = null;
            // Only feature quests resolve a Feature. A null area, a non-feature quest or a missing
            // master entry all give false.
            if (area != null && area.Quest.IsFeature())
            {
                fet = App.Data.Feature.GetByKey(area.Quest.feature_id);
            }
            return fet != null;
        }

        public void Release()
        {
            // The cached contribution popup is destroyed here and created again on its next use.
            if (rivalInfoPopup != null)
            {
                Destroy(rivalInfoPopup.gameObject);
                rivalInfoPopup = null;
            }
            if (featureModule != null)
            {
                featureModule.Release();
            }
        }

        protected override IEnumerator ShowAnimation()
        {
            float startSlidePosX = this.SlideWidth;
            if (!this.IsAnimationAdvance)
            {
                startSlidePosX = -this.SlideWidth;
            }
            // The tween moves from the start offset to the origin, with OnFinishShowSlide passed
            // as its callback.
            yield return StartCoroutine(this.mainWindowTweenPosition.Play(new Vector3(startSlidePosX, 0.0f, 0.0f), 0.0f, new Vector2(0.0f, 0.0f), 0.5f, OnFinishShowSlide));
        }

        private void OnFinishShowSlide()
        {
            StartCoroutine(OnFinishShowSlideRoutine());
        }

        private IEnumerator OnFinishShowSlideRoutine()
        {
            // Transitions are re-enabled only after the pending GC contribution popup, if any, has
            // been closed.
            yield return TryShowFeatureGcContributionPopup();
            var package = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as QuestSelectPackage;
            if (package != null)
            {
                package.SetTransitionEnable(enable: true);
            }
        }

        protected override IEnumerator HideAnimation()
        {
            float endSlidePosX = -this.SlideWidth;
            if (!this.IsAnimationAdvance)
            {
                endSlidePosX = this.SlideWidth;
            }
            yield return StartCoroutine(this.mainWindowTweenPosition.Play(new Vector3(0.0f, 0.0f), 0.0f, new Vector3(endSlidePosX, 0.0f, 0.0f), 0.5f, null));
            // The object is deactivated once the slide-out coroutine completes.
            this.gameObject.SetActive(false);
        }

        private void OnStartShowCallback()
        {
            this.listStages.gameObject.SetActive(true);
            // The list is rebuilt at every show start, so an area set through SetArea in the
            // meantime is picked up.
            CreateStages();
        }

        private void OnHideFinishCallBack()
        {
            featureModule.SetActiveInfo(false);
        }

        private void CreateStages()
        {
            if (this.area == null)
            {
                UnityEngine.Debug.LogError("does not select area.");
                return;
            }

            Quest quest = this.area.Quest;

            // Defense quests show no stage image, logo or feature info, and the stage list is left
            // as it was.
            if (quest.IsDefense())
            {
                this.stageImage.enabled = false;
                this.logoParent.SetActive(false);
                featureModule.SetActiveInfo(false);
                UnityEngine.Debug.LogWarning("defense quset.");
                return;
            }

            SetStageInfo(quest, this.area);

            UpdateStageList();
            
        }

        public void UpdateStageList()
        {
            var userStages = CreatePlayableStages(this.area);

            // When the stage ids match the current list elements, the existing rows are only
            // refreshed instead of rebuilt.
            if (!listStages.IsSameListElements(userStages, x => x.stage_id))
            {
                this.listStages.UpdateList(userStages);
            }
            else
            {
                this.listStages.Refresh();
            }

            // The boost balloons are initialized with true only for non-feature quests.
            balloonsManager.Initialize(!this.area.Quest.IsFeature());
        }

        private List<UserStage> CreatePlayableStages(Area area)
        {
            var stages = area.Stages;
            // An area without stages gives an empty list.
            if (stages == null)
            {
                return new List<UserStage>();
            }

            var playableStages = new List<UserStage>();
            // Stages that fail CanPlayableStage are skipped. Each kept stage gets its UserStage,
            // found or created by id, along with its master Stage and its seen flag.
            foreach (var stage in area.Stages)
            {
                if (!UserStage.CanPlayableStage(stage))
                {
                    continue;
                }

                var us = UserData.Stage.FindOrNewByStageId(stage.id);
                us.Stage = stage;
                us.isSelected = CheckUniqueIconIdExist(us);
                playableStages.Add(us);
            }

            playableStages.Sort(delegate (UserStage a, UserStage b) {
                // Sorts by descending stage_id, e.g. ids 3, 1, 2 become 3, 2, 1, so index 0 holds
                // the highest id.
                return b.stage_id - a.stage_id;
            });

            return playableStages;
        }

        private void SetStageInfo(Quest quest, Area area)
        {
            areaTitle.text = area.title;

            var downloadService = new ImageDownloadService();

            // For feature quests, featureModule sets the area title and stage image through the
            // two callbacks. The image comes from the feature's own bundle, and the series logo is
            // hidden.
            if (quest.IsFeature())
            {
                var feature = App.Data.Feature.GetByKey(quest.feature_id);
                featureModule.Show(quest, feature, (title) =>
                {
                    areaTitle.text = title;
                }, (spriteName) =>
                {
                    ImageDownloadService.ImageBundleData bundleData = downloadService.CreateFeatureBundleData(feature.id);
                    LoadTexture(bundleData, spriteName, stageImage);
                });

                logoParent.SetActive(false);
            }
            else
            {
                featureModule.SetActiveInfo(false);

                var stageImageBundleData = downloadService.CreateBundleData(ImageBundleType.QuestSelect);
                // Non-feature quests put the area id in the image name, e.g. area 4 gives
                // "StageImage/StageImage4_CP".
                LoadTexture(stageImageBundleData, string.Format("StageImage/StageImage{0}_CP", area.id), stageImage);

                if (quest.IsStory())
                {
                    logoParent.SetActive(true);
                    // Story quests show the series logo named by the two-digit series id, e.g.
                    // series 3 gives "03".
                    LoadSprite(ImageBundleType.SeriesLogo, string.Format("{0:D2}", area.series_id), this.logoImage);
                }
                else
                {
                    logoParent.SetActive(false);
                }
            }

        }

        private void LoadSprite(ImageBundleType bundleType, string spriteName, Image destImage)
        {
            // The image stays disabled until a sprite arrives, so a failed load leaves it hidden.
            // Names containing "_CP" get render queue 3000, Unity's Transparent queue.
            destImage.enabled = false;

            var downloadService = new ImageDownloadService();
            StartCoroutine(downloadService.GetSprite(bundleType, spriteName,
                (sprite) =>
                {
                    if (destImage != null && sprite != null)
                    {
                        destImage.sprite = sprite;
                        destImage.enabled = true;

                        if (spriteName.Contains("_CP"))
                        {
                            destImage.material.renderQueue = 3000;
                        }
                    }
                },
                (error) =>
                {
                    Debug.LogErrorFormat("Image LoadError\nerror:{0}", error);
                },
                true));
        }

        private void LoadTexture(ImageDownloadService.ImageBundleData bundleData, string texName, Image destImage)
        {
            // Follows the same flow as LoadSprite, but puts a Texture2D on the image's material
            // instead of setting a sprite.
            destImage.enabled = false;

            var downloadService = new ImageDownloadService();
            StartCoroutine(downloadService.GetImage<Texture2D>(bundleData, texName,
                (texture) =>
                {
                    if (destImage != null && texture != null)
                    {
                        destImage.material.mainTexture = texture;
                        destImage.enabled = true;

                        if (texName.Contains("_CP"))
                        {
                            destImage.material.renderQueue = 3000;
                        }
                    }
                },
                (error) =>
                {
                    Debug.LogErrorFormat("Image LoadError\nerror:{0}", error);
                },
                true));
        }

        private void SelectStage(UserStage userStage)
        {
            var package = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as QuestSelectPackage;

            // Taps are ignored while the package has window transitions disabled.
            if (!package.IsEnableTransitionWindow)
            {
                return;
            }

            if (userStage == null)
            {
                Debug.LogError("userStage is null.");
                return;
            }

            // 敗走した討伐ステージ
            if (CantSelectFeatureGvgStage(area.Quest))
            {
                var hash = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
                hash[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_UNCONFIRMED_RESULT");
                package.ShowErrorPopup("ERROR", hash, null);
                return;
            }

            // The handler runs before the window starts hiding. With no handler set, the window
            // stays open.
            if (onSelectStage != null)
            {
                onSelectStage(userStage);
                this.Hide();
            }
            else
            {
                Debug.LogError("onSelectStage is null.");
            }
        }

        private bool CantSelectFeatureGvgStage(Quest quest)
        {
            if (!quest.IsFeature())
            {
                return false;
            }
            var fet = App.Data.Feature.GetByKey(quest.feature_id);
            if (!fet.IsGvg())
            {
                return false;
            }
            var uf = UserData.Feature.FindById(fet.id);
            if (uf == null || uf.rival == null)
            {
                return false;
            }
            var rival = uf.rival;
            // 敗走や討伐済みは選択不可
            return rival.IsDefeat() || rival.IsTimeLimit();
        }

        public void SelectLastStage()
        {
            // Index 0 holds the highest stage_id because of the descending sort in
            // CreatePlayableStages.
            OnSelectStage(0);
        }

        private void OnSelectStage(int index, object _ = null, ScrollListNode __ = null)
        {
            // Only the index is read. On a first selection the seen key is saved and isSelected is
            // set, so the key is saved only once.
            var selectedUserStage = this.listStages.GetDataAtIndex<UserStage>(index);
            if (!selectedUserStage.isSelected)
            {
                SaveUniqueIconId(selectedUserStage);
                selectedUserStage.isSelected = true;
            }
            this.SelectStage(selectedUserStage);
        }

        public void OnReturnButton()
        {
            var package = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as QuestSelectPackage;
            if (!package.IsEnableTransitionWindow)
            {
                return;
            }

            // Each press first closes an open rescue list or GC supply list and stops there. Only
            // when neither is open does the callback run and the window hide. With no callback
            // set, nothing happens.
            if (returnButtonCallBack != null)
            {
                // 補給物資リストが開いている場合
                if (featureModule.TryCloseRescueList())
                {
                    return;
                }
                if ( featureModule.TryCloseGcSupplyList() )
                {
                    return;
                }

                returnButtonCallBack();
                this.Hide();
            }
        }

        // 討伐情報の取得
        protected IEnumerator TryInitFeatureGvgData()
        {
            App.Model.Feature fet;
            if (!TryGetFeature(out fet) || !fet.IsGvg())
            {
                yield break;
            }

            if (fs == null)
            {
                fs = new FeatureService();
            }
            // The result's user feature is merged so that later reads, such as
            // CantSelectFeatureGvgStage, see its rival. An API error is logged and leaves UserData
            // unchanged.
            yield return fs.RequestGvgLoad(fet.id);

            var gvgLoadResult = fs.GvgLoad;
            if (gvgLoadResult == null || gvgLoadResult.IsError)
            {
                Debug.LogError("api error.");
                yield break;
            }

            UserData.Feature.Merge(gvgLoadResult.user_feature);
        }

        // GC討伐戦情報の取得
        protected IEnumerator TryInitFeatureGcData()
        {
            App.Model.Feature fet;
            if (!TryGetFeature(out fet) || !fet.IsGc())
            {
                yield break;
            }

            if (fs == null)
            {
                fs = new FeatureService();
            }
            yield return fs.RequestGcLoad(fet.id);

            var gcLoadResult = fs.GcLoad;
            if (gcLoadResult == null || gcLoadResult.IsError)
            {
                Debug.LogError("api error.");
                yield break;
            }

            UserData.Feature.Merge(gcLoadResult.user_feature);
            // The unconfirmed rival id is kept for the contribution popup shown after the
            // slide-in.
            if (gcLoadResult.HasUnconfirmedRival())
            {
                featureGcRivalIdCache = gcLoadResult.unconfirmed_rival_id;
            }
        }

        private IEnumerator TryShowFeatureGcContributionPopup()
        {
            if (featureGcRivalIdCache <= 0)
            {
                yield break;
            }

            int rivalId = featureGcRivalIdCache;
            // The cache is cleared before any request, so the popup is tried at most once per
            // load, even if the request fails.
            featureGcRivalIdCache = -1;

            App.Model.Feature fet;
            if (!TryGetFeature(out fet) || !fet.IsGc())
            {
                yield break;
            }

            if (fs == null)
            {
                fs = new FeatureService();
            }
            yield return fs.RequestGcContributions(fet.id, rivalId);

            var gcContResult = fs.GcContributions;
            if (gcContResult == null || gcContResult.IsError)
            {
                Debug.LogError("api error.");
                yield break;
            }

            if (rivalInfoPopup == null)
            {
                // The popup is created once and reused until Release destroys it.
                rivalInfoPopup = ModuleFactory.CreateModule<FeatureRivalInfoPopup>();
            }

            var datas = new Hashtable();
            datas.Add(FeatureRivalInfoPopup.Keys.Data, gcContResult.ToPopupData(fet.id));

            bool isClosed = false;
            Singleton<SceneManager>.Instance.AddPopup(rivalInfoPopup, datas, (p) =>
            {
                isClosed = true;
            });
            // The coroutine waits until the popup's close callback fires, and this holds back the
            // transition re-enabling in OnFinishShowSlideRoutine.
            yield return new WaitUntil(() => isClosed);
        }

        private string GetUniqueIdOfSelectedStage(UserStage stage)
        {
            string uniqueIdPrefix = UniqueIDChecker.SaveKey.AreaSelected.ToString();
            // The key joins the AreaSelected enum name and the stage id, e.g. stage 105 gives
            // "AreaSelected_105".
            string uniqueId = uniqueIdPrefix + '_' + stage.stage_id;
            return uniqueId;
        }

        private bool CheckUniqueIconIdExist(UserStage stage)
        {
            var isNewChecker = Singleton<GameManager>.Instance.IsNewChecker;
            string uniqueId = GetUniqueIdOfSelectedStage(stage);
            // True when SaveUniqueIconId has stored this key earlier.
            return isNewChecker.CheckIDExisted(uniqueId);
        }

        private void SaveUniqueIconId(UserStage stage)
        {
            var isNewChecker = Singleton<GameManager>.Instance.IsNewChecker;
            string uniqueId = GetUniqueIdOfSelectedStage(stage);
            isNewChecker.AddID(uniqueId, true);
        }
    }
}

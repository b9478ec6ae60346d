/*
 * Shows the confirmation window that appears before a quest stage is started, and decides whether
 * the start button can be pressed. SetUserStage must be called before the window is shown, because
 * OnStartShowCallback (set up in Initialize) reads userStage to fill the stage text, event timer,
 * limit counters, missions, difficulty plates and the consume or release-condition widgets.
 * Changing the deck, picking a difficulty and closing the header's data popup all update the
 * cached flags and end in UpdateBattleButton, which sets both the button's interactable state and
 * its SpriteStudio animation index. Pressing the button runs the gvg rival checks and an optional
 * confirm popup, then plays the push animation with input blocked. When that animation ends, the
 * window either reports expiry, restores the button, or moves to the Adv or BattlePreload scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App;
using App.Model;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common;
using UI.Module.Common.Window;
using UI.Module.Common.Popup;
using App.View.Common;

namespace UI.Module.QuestSelect
{
    public class SortieConfirmationWindowModule : ModuleBase
    {
        /// <summary>
        /// Values are cast to int and used as animation indices on battleButtonSSAnimation (Idle 0,
        /// OnPush 1, Lock 2), so their order must match the animation asset.
        /// </summary>
        private enum SSAnimationState
        {
            Idle,
            OnPush,
            Lock,
        }

        /// <summary>
        /// Invoked from OnClickReturnButton only while the package allows window transitions, and
        /// Hide follows it.
        /// </summary>
        public Action returnButtonCallBack;
        /// <summary>
        /// Receives this module when the stage or its area is out of session at the end of the push
        /// animation; when unset, the button is just refreshed instead.
        /// </summary>
        public Action<ModuleBase> onErrorExpired;
        /// <summary>
        /// Receives the stage id, the selected battle's difficult_level and whether that battle is
        /// cleared.
        /// </summary>
        public Action<int, int, bool> onStageRewardPopup;
        /// <summary>
        /// Receives a receivable newly created from the stage on every click.
        /// </summary>
        public Action<IReceivable> onShowConsumeResourcePopup;
        /// <summary>
        /// Receives the stage's release-condition information list together with the currently
        /// selected deck.
        /// </summary>
        public Action<List<StageReleaseConditionInformation>, Deck> onShowCheckReleaseConditionPopup;

        [SerializeField]
        private Text stageChapterText;
        [SerializeField]
        private Text stageTitleText;
        [SerializeField]
        private ScrollText stageDescriptionText;
        [SerializeField]
        private Common.DeckListModule deckListModule;
        [SerializeField]
        private Text deckNameText;
        [SerializeField]
        private Button deckButton;
        [SerializeField]
        private Button deckLeftButton;
        [SerializeField]
        private Button deckRightButton;
        /// <summary>
        /// Indexed by difficult_level - 1 in UpdateBattles: a level-1 battle uses element 0, and
        /// levels beyond the array length are logged and skipped.
        /// </summary>
        [SerializeField]
        private DifficultyPlate[] difficultyPlates;
        /// <summary>
        /// Fixed pool of nodes: UpdateMissions shows one per mission, and when there are no
        /// missions it keeps only the first node visible as an empty entry.
        /// </summary>
        [SerializeField]
        private List<MissionNode> missionNodeList;
        [SerializeField]
        private Button battleButton;
        [SerializeField]
        private Button stageRewardButton;
        
        [SerializeField]
        private TweenPosition mainWindowTweenPosition;
        [SerializeField]
        private GameObject ssRoot;
        /// <summary>
        /// Enabled only while the push animation plays, through SetActiveInputBlock; Initialize
        /// starts it disabled.
        /// </summary>
        [SerializeField]
        private Graphic blockMask;
        [SerializeField]
        private GameObject guerrillaNone;
        [SerializeField]
        private GameObject guerrillaRoot;
        [SerializeField]
        private Text guerrillaTime;
        [SerializeField]
        private Text guerrillaTimeUnit;
        [SerializeField]
        private GameObject limitedNone;
        [SerializeField]
        private GameObject limitedRoot;
        [SerializeField]
        private Text limitedLabel;
        [SerializeField]
        private Text limitedText;
        [SerializeField]
        private Button consumeResourceButton;
        [SerializeField]
        private ConsumeResource consumeResource;
        [SerializeField]
        private Button checkReleaseConditionButton;
        [SerializeField]
        private GameObject releaseConditionObj;
        [SerializeField]
        private GameObject notFilledReleaseCondition;
        [SerializeField]
        private BgmInfo bgmInfo;

        /// <summary>
        /// Instance created in SetSSAnimation; its current animation index is compared against
        /// SSAnimationState in UpdateBattleButton.
        /// </summary>
        private Script_SpriteStudio_Root battleButtonSSAnimation;
        /// <summary>
        /// Set only through SetDeck; read by CheckCanBattle, IsConditionReleased, the
        /// release-condition popup and the battle start.
        /// </summary>
        private Deck selectedDeck;
        private UserStage userStage;
        /// <summary>
        /// Starts as the lowest-difficulty battle after UpdateBattles, then follows the plate the
        /// user picks; it stays null when no plate was drawn.
        /// </summary>
        private App.Model.Battle selectBattle;
        /// <summary>
        /// True when the stage has no receivable or the receivable can be consumed; recomputed on
        /// every show.
        /// </summary>
        private bool hasConsumeResource;
        /// <summary>
        /// Cached result of IsConditionReleased for selectedDeck; recomputed on deck change, on
        /// show and when the header data popup closes.
        /// </summary>
        private bool isReleaseCondition;

        private const string SmokeTestKey = "BattleStartConfirm";

        /// <summary>
        /// Horizontal slide distance for the show and hide tweens; it can be set from outside but
        /// read only here.
        /// </summary>
        public float SlideWidth
        {
            private get;
            set;
        }
        /// <summary>
        /// True (the value after Initialize) slides in from +SlideWidth and out to -SlideWidth;
        /// false mirrors both directions.
        /// </summary>
        public bool IsAnimationAdvance
        {
            get; set;
        }

        /// <summary>
        /// Guarded by IsInitialize, so repeated calls do nothing. SetSSAnimation must come before
        /// the HideFinishCallBack assignment, because that callback uses the animation instance.
        /// </summary>
        public override void Initialize()
        {
            if (IsInitialize)
            {
                return;
            }

            base.Initialize();

            SetSSAnimation();

            // enable last deck.
            SetDeck(UserData.OwnUser.GetActiveDeck());

            foreach (DifficultyPlate plate in difficultyPlates)
            {
                plate.onSelect = OnSelectDifficulty;
            }

            // The rider popup is wired only when the current scene package is a
            // QuestSelectPackage.
            QuestSelectPackage p = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as QuestSelectPackage;
            if (p != null)
            {
                deckListModule.onSelectRider = p.ShowUserRiderPopup;
            }
            deckListModule.Initialize();
            deckListModule.CreateList(UserData.Deck.List);
            deckListModule.OnChangeDeckList = OnChangeDeck;
            deckButton.onClick.AddListener(OnClickDeckButton);
            deckLeftButton.onClick.AddListener(deckListModule.OnClickPrev);
            deckRightButton.onClick.AddListener(deckListModule.OnClickNext);
            stageRewardButton.onClick.AddListener(OnStageRewardPopup);
            consumeResourceButton.onClick.AddListener(OnClickConsumeResourceButton);
            checkReleaseConditionButton.onClick.AddListener(OnClickCheckReleaseConditionButton);
            battleButton.onClick.AddListener(OnClickBattleButton);
            // Each show rebuilds the whole view from userStage through OnStartShowCallback.
            ShowStartCallBack = OnStartShowCallback;
            HideFinishCallBack = () =>
            {
                // The reset runs only if IsShow is still false when the hide finishes.
                if (IsShow == false)
                {
                    // Resetするとほんのちょっとボタンが見えて紛らわしいので足りないフレーム送る前まで見せない。
                    // OnDisableで呼ばれるようにしたら上手くいかなかったので、こちらのやり方を取っている。
                    battleButtonSSAnimation.HideSetForce(-1, true, false);
                    battleButtonSSAnimation.AnimationStop();
                }
            };

            bgmInfo.Initialize();
            blockMask.enabled = false;

            IsAnimationAdvance = true;
        }

        /// <summary>
        /// Must be called before the window is shown; OnStartShowCallback logs an error and leaves
        /// the old view if the stage or its lists are null.
        /// </summary>
        public void SetUserStage(UserStage userStage)
        {
            this.userStage = userStage;
        }

        protected override IEnumerator ShowAnimation()
        {
            // Example: with SlideWidth 800 and advancing, the window tweens from (800,0,0) to the
            // origin over 0.5s; going back it starts at -800.
            float startSlidePosX = SlideWidth;
            if (IsAnimationAdvance == false)
            {
                startSlidePosX = -SlideWidth;
            }

            yield return StartCoroutine(mainWindowTweenPosition.Play(new Vector3(startSlidePosX, 0, 0), 0, new Vector2(0, 0), 0.5f,
                OnFinishShowSlide));
        }

        private void OnFinishShowSlide()
        {
            QuestSelectPackage p = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as QuestSelectPackage;
            if (p != null)
            {
                // ウィンドウのスライド遷移が終わったので、画面遷移を許可する
                p.SetTransitionEnable(true);
            }
        }

        /// <summary>
        /// Advancing exits toward -SlideWidth, the side opposite its entry. The GameObject is
        /// deactivated only after the tween coroutine completes.
        /// </summary>
        protected override IEnumerator HideAnimation()
        {
            float endSlidePosX = -SlideWidth;
            if (IsAnimationAdvance == false)
            {
                endSlidePosX = SlideWidth;
            }

            yield return StartCoroutine(mainWindowTweenPosition.Play(new Vector2(0, 0), 0, new Vector3(endSlidePosX, 0, 0), 0.5f, null));

            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces the handler on the shared header; the `this != null` test uses Unity's
        /// overloaded equality, so a destroyed module is skipped.
        /// </summary>
        public void SetOnCloseMyDataPopup()
        {
            Singleton<SceneManager>.Instance.Header.onCloseMyDataPopup =
            (UI.Module.Common.Popup.PopupBase popup) =>
            {
                if (this != null)
                {
                    isReleaseCondition = IsConditionReleased();
                    UpdateBattleButton();
                }
            };
        }

        /// <summary>
        /// Clears the shared header handler so it no longer points at this window.
        /// </summary>
        public void ResetOnCloseMyDataPopup()
        {
            Singleton<SceneManager>.Instance.Header.onCloseMyDataPopup = null;
        }

        //BEGIN private
        private void OnStartShowCallback()
        {
            // On this early return the widgets keep whatever the previous show displayed.
            if (userStage == null || userStage.Battles == null || userStage.Missions == null)
            {
                Debug.LogError("stage or battls or missions is null.");
                return;
            }

            // Module 設定
            Stage stage = userStage.Stage;

            // The chapter label is shown only for tutorial or story quests.
            if (stage.Area.Quest.IsTutorial() || stage.Area.Quest.IsStory())
            {
                stageChapterText.gameObject.SetActive(true);
                stageChapterText.text = stage.Chapter;
            }
            else
            {
                stageChapterText.gameObject.SetActive(false);
            }

            stageTitleText.text = stage.title;

            // The stage's own guerrilla takes precedence over the area's; the pair is shown as
            // value then unit.
            Guerrilla guerrilla = stage.Guerrilla ?? stage.Area.Guerrilla;
            if (guerrilla != null)
            {
                var times = guerrilla.GetRemainingTimePair();
                guerrillaTime.text = times[0];
                guerrillaTimeUnit.text = times[1];
            }

            guerrillaNone.SetActive(guerrilla == null);
            guerrillaRoot.SetActive(guerrilla != null);

            // A gvg rival stage always shows the limit root with its remaining count, even at 0,
            // unlike the limited branch below.
            if (userStage.IsGvgRivalPopStage())
            {
                // gvgの現在挑戦可能数
                limitedLabel.text = Singleton<LocaleTextManager>.Instance.GetText("STAGE_LIMITED_SORTIE_CHALLENGE_LABEL");
                limitedText.text = userStage.GetGvgRivalRemainingCount().ToString();

                limitedRoot.SetActive(true);
                limitedNone.SetActive(false);
            }
            else if (stage.IsLimited())
            {
                // For limited stages the root is shown only while the remaining count is above 0;
                // at 0 the "none" object replaces it. If the stage is neither challenge- nor
                // clear-limited, the label keeps its previous text.
                int remainingCount = userStage.GetRemainingLimitNum();

                if (stage.IsChallengeLimited())
                {
                    limitedLabel.text = Singleton<LocaleTextManager>.Instance.GetText("STAGE_LIMITED_SORTIE_CHALLENGE_LABEL");
                }
                else if (stage.IsClearLimited())
                {
                    limitedLabel.text = Singleton<LocaleTextManager>.Instance.GetText("STAGE_LIMITED_SORTIE_CLEAR_LABEL");
                }
                limitedText.text = remainingCount.ToString();

                limitedRoot.SetActive(remainingCount > 0);
                limitedNone.SetActive(remainingCount == 0);
            }
            else
            {
                limitedRoot.SetActive(false);
                limitedNone.SetActive(true);
            }

            // Re-registered on every show, because ResetOnCloseMyDataPopup may have cleared it.
            SetOnCloseMyDataPopup();
            isReleaseCondition = IsConditionReleased();
            // Stages with a release condition swap the consume-resource widgets for the
            // release-condition button and object.
            bool hasReleaseCondition = userStage.Stage.HasReleaseCondition();
            consumeResourceButton.gameObject.SetActive(!hasReleaseCondition);
            consumeResource.gameObject.SetActive(!hasReleaseCondition);
            IReceivable consumeResourceData = stage.CreateReceivable();
            // A stage without a receivable counts as consumable, so it never blocks the start; its
            // consume button is made non-interactable when shown.
            hasConsumeResource = consumeResourceData == null || consumeResourceData.CanConsume();
            if (!hasReleaseCondition)
            {
                consumeResource.UpdateView(consumeResourceData);
                consumeResourceButton.interactable = !(consumeResourceData == null);
            }
            checkReleaseConditionButton.gameObject.SetActive(hasReleaseCondition);
            releaseConditionObj.gameObject.SetActive(hasReleaseCondition);

            stageDescriptionText.SetText(Singleton<LocaleTextManager>.Instance.GetText("MANUAL_INFO") + "： " + stage.description);

            stageDescriptionText.AnimationStart();

            // UpdateBattles must run before UpdateBattleButton because it sets selectBattle, and
            // force makes the button animation replay even if its index is unchanged.
            UpdateMissions(userStage.Missions);

            UpdateBattles(userStage.Battles);

            UpdateBattleButton(true);
        }

        private bool IsConditionReleased()
        {
            // Returns false while no userStage is set.
            return userStage != null ? userStage.Stage.IsConditionReleased(selectedDeck) : false;
        }

        /// <summary>
        /// Relies on QuestSelectBatchAssetLoader already holding the loaded assets. The instance is
        /// parented to ssRoot keeping its local transform, then stopped and hidden until
        /// UpdateBattleButton shows it.
        /// </summary>
        private void SetSSAnimation()
        {
            QuestSelectBatchAssetLoader l = Singleton<ResourceManager>.Instance.GetAssetLoader<QuestSelectBatchAssetLoader>();
            QuestLoadedAssets a = l.GetLoadedAssets();
            battleButtonSSAnimation = GameObject.Instantiate(a.ssStartBattleButton).GetComponent<Script_SpriteStudio_Root>();

            battleButtonSSAnimation.transform.SetParent(ssRoot.gameObject.transform, false);
            battleButtonSSAnimation.AnimationStop();
            battleButtonSSAnimation.HideSetForce(-1, true, false);
        }

        /// <summary>
        /// Example: with 5 nodes and 3 missions, nodes 0 to 2 are drawn and nodes 3 and 4 are
        /// hidden; with 0 missions, node 0 gets DrawNothing and the rest are hidden.
        /// </summary>
        private void UpdateMissions(List<Mission> missions)
        {
            // ボタンを必要な数持って，不要なものはSetActive(false)
            for (int i = 0; i < missionNodeList.Count; i++)
            {
                MissionNode listMission = missionNodeList[i];
                if (i < missions.Count)
                {
                    // if this mission exists -> UpdateShow
                    listMission.Draw(missions[i]);
                    listMission.gameObject.SetActive(true);
                }
                else if (i == 0)
                {
                    // if this mission not exists(0 mission quest) -> Draw only image.
                    listMission.DrawNothing();
                    listMission.gameObject.SetActive(true);
                }
                else
                {
                    // else mission is not exists -> InActive
                    listMission.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Sorts the passed list in place, which is the userStage.Battles list itself. Example:
        /// levels 3 and 1 sort to 1 then 3, so plates 0 and 2 are shown and plate 0 is turned on
        /// and selected.
        /// </summary>
        private void UpdateBattles(List<App.Model.Battle> battles)
        {
            selectBattle = null;
            foreach (DifficultyPlate plate in difficultyPlates)
            {
                plate.gameObject.SetActive(false);
            }

            // sort by difficult.
            battles.Sort((App.Model.Battle a, App.Model.Battle b) =>
            {
                return a.difficult_level - b.difficult_level;
            });

            // Ensures only the first drawn plate, the lowest difficulty, is turned on and
            // selected.
            bool isDone = false;
            foreach (App.Model.Battle battle in battles)
            {
                int index = battle.difficult_level - 1;
                if (index >= difficultyPlates.Length)
                {
                    Debug.LogError("difficultyPlates index out of range.");
                    continue;
                }
                difficultyPlates[index].Draw(battle);
                difficultyPlates[index].gameObject.SetActive(true);

                // first battle select.
                if (isDone == false)
                {
                    difficultyPlates[index].On();
                    this.selectBattle = battle;
                    isDone = true;
                }
            }
        }

        /// <summary>
        /// Updates the label, BGM and release flag but not the button; OnChangeDeck adds the
        /// refresh.
        /// </summary>
        private void SetDeck(Deck deck)
        {
            deckNameText.text = Singleton<LocaleTextManager>.Instance.GetText("TEAM") + deck.deck_id.ToString();
            selectedDeck = deck;
            bgmInfo.UpdateByDeckId(deck.deck_id);
            isReleaseCondition = IsConditionReleased();
        }

        private void OnChangeDeck(Deck deck)
        {
            SetDeck(deck);
            UpdateBattleButton();
        }

        /// <summary>
        /// Opens the RiderDeck scene, passing the stage id only when a stage is set.
        /// </summary>
        private void OnClickDeckButton()
        {
            Hashtable param = new Hashtable();
            if (userStage != null)
            {
                param.Add(RiderDeckPackage.Keys.StageId, userStage.stage_id);
            }
            Singleton<SceneManager>.Instance.NextScene(SceneLabel.RiderDeck, true, UI.TransitionEffect.EffectType.Noise, param);
        }

        /// <summary>
        /// Turns off every visible plate before turning on the chosen one, so exactly one plate
        /// stays on.
        /// </summary>
        private void OnSelectDifficulty(DifficultyPlate plate)
        {
            foreach (DifficultyPlate difficultyPlate in difficultyPlates)
            {
                if (difficultyPlate.gameObject.activeSelf)
                {
                    difficultyPlate.Off();
                }
            }
            plate.On();
            selectBattle = plate.battle;
            UpdateBattleButton();
        }

        /// <summary>
        /// Does nothing without a QuestSelectPackage, while transitions are disabled, or when no
        /// callback is set.
        /// </summary>
        public void OnClickReturnButton()
        {
            QuestSelectPackage p = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as QuestSelectPackage;
            if (p == null)
            {
                return;
            }

            if (p.IsEnableTransitionWindow && returnButtonCallBack != null)
            {
                returnButtonCallBack();
                Hide();
            }
        }

        /// <summary>
        /// The IsShow guard ignores clicks that arrive while the window is hidden.
        /// </summary>
        private void OnStageRewardPopup()
        {
            if (!IsShow)
            {
                return;
            }

            if (onStageRewardPopup != null)
            {
                onStageRewardPopup(userStage.stage_id, selectBattle.difficult_level, selectBattle.IsBattleClear());
            }
        }
        
        private void OnClickConsumeResourceButton()
        {
            if (!IsShow)
            {
                return;
            }

            if (onShowConsumeResourcePopup != null)
            {
                onShowConsumeResourcePopup(userStage.Stage.CreateReceivable());
            }
        }
        
        private void OnClickCheckReleaseConditionButton()
        {
            if (!IsShow)
            {
                return;
            }

            if (onShowCheckReleaseConditionPopup != null)
            {
                onShowCheckReleaseConditionPopup(userStage.Stage.GetReleaseConditionInformationList(), selectedDeck);
            }
        }

        // 戦闘開始ボタンを押した
        private void OnClickBattleButton()
        {
            if (!IsShow)
            {
                return;
            }

            if (!CheckGvgRivalPopStage())
            {
                GvgRivalPopStageErrorPopup();
                return;
            }

            if (IsShowRivalAlert())
            {
                QuestSelectPackage p = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as QuestSelectPackage;
                if (p == null)
                {
                    return;
                }

                Hashtable param = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleConfirm);
                param[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_RIVAL_NOT_ENCOUNTER");
                p.ShowErrorPopup("ERROR", param, (PopupBase window) =>
                {
                    ConfirmPopup popup = window as ConfirmPopup;
                    if (popup.IsYes())
                    {
                        PlayBattle();
                    }
                });
            }
            else
            {
                PlayBattle();
            }
        }

        // 討伐挑発(イベント出現ステージ)
        private bool CheckGvgRivalPopStage()
        {
            if (userStage.IsGvgRivalPopStage())
            {
                UserFeature feature = userStage.UserFeature;

                // 各エラーチェック処理
                if (feature == null)
                {
                    return false;
                }

                if (!UserData.OwnUser.IsJoinGuild())
                {
                    return false;
                }

                if (feature.HasMatch() == false || !feature.match.IsMatch())
                {
                    return false;
                }

                if (!GuildInfo.CanUseRivalPop(feature.guild_member_type, feature.use_rival_pop_type))
                {
                    return false;
                }

                if (userStage.IsGvgRivalPop() || feature.rival != null)
                {
                    return false;
                }

                if (userStage.GetGvgRivalRemainingCount() <= 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When no branch matches, popup stays null and nothing is shown.
        /// </summary>
        private void GvgRivalPopStageErrorPopup()
        {
            Hashtable popup = null;
            UserFeature feature = userStage.UserFeature;

            // 順番の整理はしていない
            if (feature == null)
            {
                popup = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
                popup[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_RIVAL_POP_FEATURE_DATA_ERROR");
            }
            else if (!UserData.OwnUser.IsJoinGuild())
            {
                popup = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
                popup[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_NOT_JOIN_GUILD");
            }
            else if (feature.HasMatch() == false || !feature.match.IsMatch())
            {
                popup = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
                popup[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_RIVAL_POP_MATCH_IS_NOT_READY");
            }
            else if (!GuildInfo.CanUseRivalPop(feature.guild_member_type, feature.use_rival_pop_type))
            {
                string permissionError = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_RIVAL_POP_PERMISSION_ERROR");
                string master = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_RIVAL_POP_PERMISSION_TYPE_MASTER");
                string subMaseter = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_RIVAL_POP_PERMISSION_TYPE_SUBMASTER");
                // The format receives the master label, plus the submaster label only when
                // use_rival_pop_type is "submaster"; otherwise it receives an empty string.
                string note = string.Format(permissionError, master, feature.use_rival_pop_type == "submaster" ? subMaseter : string.Empty);

                popup = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleTallMessage);
                popup[ConfirmPopup.keys.Note] = note;
                popup[ConfirmPopup.keys.NoteAnchor] = ConfirmPopup.NoteAnchor.Left;
            }
            else if (userStage.IsGvgRivalPop() || feature.rival != null)
            {
                popup = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
                popup[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_RIVAL_POP_IN_COMBAT_RIVAL_ERROR");
            }
            else if (userStage.GetGvgRivalRemainingCount() <= 0)
            {
                popup = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
                popup[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_RIVAL_POP_REMAINING_COUNT_ERROR");
            }

            QuestSelectPackage p = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as QuestSelectPackage;
            if (p != null && popup != null)
            {
                p.ShowErrorPopup("ERROR", popup, null);
            }
        }

        /// <summary>
        /// True only for a feature quest whose feature (looked up through UserData.Feature) has a
        /// rival that is neither defeated nor timed out, has encounter stages, and cannot be
        /// encountered on this stage.
        /// </summary>
        private bool IsShowRivalAlert()
        {
            if (userStage == null)
            {
                Debug.LogError("user stage is null.");
                return false;
            }

            Quest quest = userStage.Stage.Area.Quest;

            if (!quest.IsFeature())
            {
                return false;
            }

            UserFeature feature = UserData.Feature.FindById(quest.feature_id);

            if (feature == null || feature.rival == null)
            {
                return false;
            }

            if (feature.rival.IsDefeat() || feature.rival.IsTimeLimit())
            {
                return false;
            }

            return feature.rival.HasEncounterStage() && !feature.rival.CanEncounterStage(userStage.stage_id);
        }

        // バトル開始演出を開始する
        private void PlayBattle()
        {
            // FunctionPlayEnd is assigned after starting the push animation;
            // BattleButtonSSAnimationCallback then runs when the animation ends.
            Singleton<SoundManager>.Instance.PlaySE(SeId.Sortie);

            SetActiveInputBlock(true);
            battleButtonSSAnimation.AnimationPlay(
                (int)SSAnimationState.OnPush,
                1,
                -1,
                0,
                Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                string.Empty,
                int.MinValue,
                string.Empty,
                int.MaxValue);
            battleButtonSSAnimation.FunctionPlayEnd = BattleButtonSSAnimationCallback;
        }

        // 戦闘開始ボタンを押したあとの演出が終わった時のコールバック
        private bool BattleButtonSSAnimationCallback(Script_SpriteStudio_Root root, GameObject obj)
        {
            // expired check
            Stage stage = userStage.Stage;
            // The session is checked again here because time passes between opening the window and
            // the end of the animation.
            if (!stage.IsInSession() || !stage.Area.IsInSession())
            {
                if (onErrorExpired != null)
                {
                    onErrorExpired(this);
                }
                else
                {
                    UpdateBattleButton();
                }
                SetActiveInputBlock(false);
                return true;
            }
            
            if (!BattleScene.Logic.BattleManager.TryStartBattle(selectBattle, selectedDeck))
            {
                UpdateBattleButton();
                SetActiveInputBlock(false);
                return true;
            }

            // BattlePreload用にデータを入れとく
            Hashtable param = new Hashtable();
            param["Stage"] = stage;
            param["Battle"] = selectBattle;
            param["DeckId"] = selectedDeck.deck_id;

            // When the pre-battle Adv is not done, the Adv scene plays first and is told to
            // continue to BattlePreload.
            if (!userStage.IsDoneBeforeAdv())
            {
                // 挑戦前AdvIdが0以外ならAdvへ
                param[AdvPackage.Keys.AdvId.ToString()] = stage.before_adv_id.ToString();
                param[AdvPackage.Keys.NextSceneLabel] = SceneLabel.BattlePreload.ToString();
                Singleton<SceneManager>.Instance.NextScene(SceneLabel.Adv, true, UI.TransitionEffect.EffectType.TelevisionStart, param);
            }
            else
            {
                Singleton<SceneManager>.Instance.NextScene(SceneLabel.BattlePreload, true, UI.TransitionEffect.EffectType.TelevisionStart, param);
            }

            return false;
        }

        /// <summary>
        /// The mask and the header and footer buttons are always toggled together, in opposite
        /// states.
        /// </summary>
        private void SetActiveInputBlock(bool active)
        {
            blockMask.enabled = active;
            Singleton<SceneManager>.Instance.SetActiveHeaderFooterButtons(!active);
        }

        // 戦闘開始ボタンの状態を更新
        private void UpdateBattleButton(bool force = false)
        {
            bool ableBattle = CheckCanBattle();
            
            // 戦闘ボタンの押下を制御する
            battleButton.interactable = ableBattle;

            int index = (int)(ableBattle ? SSAnimationState.Idle : SSAnimationState.Lock);
            // Force Updateされるか インデックスが変わった場合にアニメーションを更新する
            if (force || battleButtonSSAnimation.IndexAnimation != index)
            {
                battleButtonSSAnimation.HideSetForce(-1, false, false);
                battleButtonSSAnimation.AnimationPlay(
                        index,
                        0,
                        -1,
                        0,
                        Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                        string.Empty,
                        int.MinValue,
                        string.Empty,
                        int.MaxValue);
            }
            
            // The "not filled" marker follows the cached release flag on its own, even when the
            // button is already locked for other reasons.
            notFilledReleaseCondition.SetActive(!isReleaseCondition);
        }

        // 戦闘開始ボタンのActive/Disableを判定する処理
        private bool CheckCanBattle()
        {
            Deck deck = selectedDeck;
            if (deck == null || deck.RidersLen == 0)
            {
                return false;
            }

            if (deck.searching != 0)
            {
                return false;
            }

            if (deck.leader_id <= 0 || deck.rider_ids[0] == 0)
            {
                return false;
            }

            if (selectBattle == null)
            {
                return false;
            }

            // Fails only when the cost exceeds both the current AP and GetLimitAp(). Example: with
            // ap 10, a limit of 50 and a cost of 20, the cost is more than 10 but not more than
            // 50, so the check passes.
            if (selectBattle.ap_cost > UserData.OwnUser.ap && selectBattle.ap_cost > UserData.OwnUser.GetLimitAp())
            {
                return false;
            }

            if (!hasConsumeResource)
            {
                return false;
            }
            
            if (!isReleaseCondition)
            {
                return false;
            }
            
            return true;
        }
        //END private
    }
}

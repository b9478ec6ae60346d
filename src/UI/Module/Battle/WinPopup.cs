/*
 * Drives the battle win result popup as a chain of animation stages. UpdateView fills the title,
 * clear time, rank, drop counts and mission rows from the passed table and prepares the exp gauge;
 * OnStartShow then enters ShowGainExp. SetState runs each stage through stateChangeCallback,
 * indexed by AnimState. Each stage's iTween oncomplete or effect end callback calls SetState for
 * the next stage, so exp text, gold text, gauge fill with level-ups, gold count-up, missions,
 * clear time and clear grade play in order. OK and any-tap call ForceCompleteAnimation, which runs
 * the remaining stages and snaps them to their end values.
 */
namespace UI.Module.Battle
{
    using App.Model;
    using App.Service;
    using BattleScene;
    using BattleScene.Logic;
    using SmokeTest;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UI.Module.Common.Popup;
    using UnityEngine;
    using UnityEngine.UI;

    public class WinPopup : PopupBase
    {
        private enum AnimState
        {
            None,
            ShowGainExp,
            ShowGainGold,
            UpdateExp,
            LevelUp,
            UpdateGold,
            StatusCompleted,
            MissionResult,
            ShowClearTime,
            ShowClearGrade
        }

        /// <summary>
        /// Minimum gold count-up speed in units per second; with GainCashAnimTime the count-up
        /// lasts at most 5 seconds. E.g. a gain of 1000 runs at max(100, 200)=200 per second for 5
        /// s, while a gain of 300 runs at 100 per second for 3 s.
        /// </summary>
        private const float GainCashRate = 100f;
        private const float GainCashAnimTime = 5f;
        private const float GaugeAnimTime = 1f;
        private const float TextAnimTime = 0.5f;
        /// <summary>
        /// Vertical distance the gain texts and clear time are shifted before they slide into
        /// place.
        /// </summary>
        private const float TextAnimOffset = 10f;
        /// <summary>
        /// Drop counts above this show as 99 with the matching plus marker enabled.
        /// </summary>
        private const int DisplayBonusMax = 99;

        // 主画面
        [SerializeField]
        private Text textSubTitle;
        [SerializeField]
        private Image imgQuestDifficult;
        [SerializeField]
        private TimeText timeText;
        [SerializeField]
        private Image imgRank;
        [SerializeField]
        private List<Sprite> spriteQuestDifficults;
        [SerializeField]
        private Image imgExpBody;
        [SerializeField]
        private NumberPlusText plusExp;
        [SerializeField]
        private NumberPlusText plusGold;

        [SerializeField]
        private NumberText bonusRainbow;
        [SerializeField]
        private NumberText bonusGold;
        [SerializeField]
        private NumberText bonusSilver;
        [SerializeField]
        private NumberText bonusCopper;
        [SerializeField]
        private NumberText bonusIron;

        [SerializeField]
        private GameObject bonusRainbowPlus;
        [SerializeField]
        private GameObject bonusGoldPlus;
        [SerializeField]
        private GameObject bonusSilverPlus;
        [SerializeField]
        private GameObject bonusCopperPlus;
        [SerializeField]
        private GameObject bonusIronPlus;

        [SerializeField]
        private NumberText currentLevel;
        [SerializeField]
        private NumberText currentGold;
        [SerializeField]
        private NumberText remainExp;
        [SerializeField]
        private GameObject remainRoot;
        [SerializeField]
        private GameObject anyTapButton;

        [SerializeField]
        private List<MissionCondition> listMissionCondition;

        private GameObject prefabSSAnimUserLevelUp;
        [SerializeField]
        private GameObject ssAnimUserLevelUpRoot;
        private Script_SpriteStudio_Root levelUpAnim;

        private GameObject prefabSSAnimClearGrade;
        [SerializeField]
        private GameObject ssAnimClearGradeRoot;
        private Script_SpriteStudio_Root clearGradeAnim;
        /// <summary>
        /// Animation index for the clear-grade effect, set to battle rank minus 1, so rank 1 plays
        /// index 0.
        /// </summary>
        private int clearGradeAnimIndex;

        /// <summary>
        /// Level currently shown; starts at the level for the previous exp and is raised once per
        /// played level-up.
        /// </summary>
        private int levelupLevel;
        /// <summary>
        /// Gold shown before the count-up; together with targetCash it defines the range
        /// OnUpdateGoldValue interpolates.
        /// </summary>
        private int cash;
        private int targetCash;
        /// <summary>
        /// targetCash minus cash, computed when the gold stage starts.
        /// </summary>
        private int cashDiff;
        private int targetExp;

        /// <summary>
        /// Previous exp; only compared with targetExp to decide whether the gauge animates at all.
        /// </summary>
        private int exp;
        /// <summary>
        /// Level-ups still to play; each full gauge in OnUpdateExp consumes one, and
        /// ForceCompleteUpdateExp applies all that remain.
        /// </summary>
        private int levelUpCount;

        /// <summary>
        /// Final fill fraction within the target level; the gauge tween ends here once no level-ups
        /// remain.
        /// </summary>
        private float remainGauge;
        /// <summary>
        /// Current fill fraction, written by the tween callback and reset to 0 at each level-up.
        /// </summary>
        private float gauge;

        private float coinAnimSpeed;

        /// <summary>
        /// Text children of timeText, made transparent in UpdateView and faded in by the clear-time
        /// stage.
        /// </summary>
        private List<Text> clearTimeTexts;
        /// <summary>
        /// Captured in Initialize before any offset is applied, so the force-complete helpers can
        /// put the texts back.
        /// </summary>
        private Vector3 plusExpInitPos;
        private Vector3 plusGoldInitPos;
        private Vector3 clearTimeInitPos;

        /// <summary>
        /// SetState writes this before running the stage callback, so the callback and
        /// ForceCompleteAnimation see the new stage.
        /// </summary>
        [SerializeField]
        private AnimState state;
        /// <summary>
        /// Indexed by AnimState value. Slot 0 (None) stays null, so SetState(None) only stores the
        /// state.
        /// </summary>
        private readonly Action[] stateChangeCallback;

        private Mission[] missions;

        /// <summary>
        /// Set when the show transition ends; OK and any-tap are ignored until then.
        /// </summary>
        private bool isShowFinish;

        public WinPopup()
        {
            // Size 10 matches the ten AnimState values. A new state needs a larger array and its
            // own slot, or SetState would index past the end.
            this.stateChangeCallback = new Action[10];
            this.stateChangeCallback[1] = () => this.OnShowGainExp();
            this.stateChangeCallback[2] = () => this.OnShowGainGold();
            this.stateChangeCallback[3] = () => this.OnUpdateExp();
            this.stateChangeCallback[4] = () => this.OnUpdateLevel();
            this.stateChangeCallback[5] = () => this.OnUpdateGold();
            this.stateChangeCallback[6] = () => this.OnStatusCompleted();
            this.stateChangeCallback[7] = () => this.OnMissionResult();
            this.stateChangeCallback[8] = () => this.OnShowClearTime();
            this.stateChangeCallback[9] = () => this.OnShowClearGrade();
        }

        public event Action OnClickConfirmCallback;

        public void SetImageQuestDifficult(int difficultLevel)
        {
            // Difficulty levels start at 1, so level 1 selects the first sprite; 0 or negative
            // values also fall back to index 0.
            int index = difficultLevel > 0 ? difficultLevel - 1 : 0;
            this.imgQuestDifficult.overrideSprite = this.spriteQuestDifficults[index];
        }

        public void SetWinRank(int rank)
        {
            this.clearGradeAnimIndex = rank - 1;
        }

        public void SetExpGauge(float aPercent)
        {
            this.imgExpBody.fillAmount = aPercent;
        }

        public override void Initialize()
        {
            // Recorded before any animation moves them; ForceCompleteShowText and
            // ForceCompleteShowClearTime restore these positions.
            this.plusExpInitPos = this.plusExp.numberText.gameObject.transform.localPosition;
            this.plusGoldInitPos = this.plusGold.numberText.gameObject.transform.localPosition;
            this.clearTimeInitPos = this.timeText.transform.localPosition;
            base.Initialize();
        }

        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);

            if (datas == null)
            {
                return;
            }

            var state = datas["UserState"] as BattleUserState;
            var battleWin = datas["BattleWin"] as ResponseBattleWin;

            this.textSubTitle.text = state.Constant.Stage.title;
            this.SetImageQuestDifficult(state.Constant.Battle.difficult_level);
            this.timeText.SetTime(state.RealTotalTime);

            // Only alpha is set to 0 and RGB is kept, so the later fade to alpha 1 reveals the
            // texts in their original color.
            this.clearTimeTexts = this.timeText.GetComponentsInChildren<Text>().ToList();
            this.clearTimeTexts.ForEach(text => text.color = new Color(text.color.r, text.color.g, text.color.b, 0f));

            this.SetWinRank(battleWin.battle_rank);

            // Exp and gold animate from the previous values on the constant state to the user's
            // current values.
            this.exp = state.Constant.PrevExp;
            this.targetExp = state.Constant.User.exp;

            this.cash = state.Constant.PrevCash;
            this.targetCash = state.Constant.User.cash;

            // Must run after targetExp is set, because SetupExpGauge also resolves the target
            // level from this.targetExp.
            this.SetupExpGauge(this.exp);

            // Gold starts at the previous cash and is counted up later in OnUpdateGold.
            this.currentGold.number = cash;
            this.plusExp.number = battleWin.disp_gain_exp;
            this.plusGold.number = battleWin.disp_gain_cash;

            // E.g. 150 rainbow drops show 99 with the plus marker on; 99 or fewer show as is and
            // leave the marker as it was. The same rule repeats for each drop kind below.
            if (state.DropRainbow > DisplayBonusMax)
            {
                this.bonusRainbow.number = DisplayBonusMax;
                if (!this.bonusRainbowPlus.activeSelf)
                {
                    this.bonusRainbowPlus.SetActive(true);
                }
            }
            else
            {
                this.bonusRainbow.number = state.DropRainbow;
            }
            if (state.DropGold > DisplayBonusMax)
            {
                this.bonusGold.number = DisplayBonusMax;
                if (!this.bonusGoldPlus.activeSelf)
                {
                    this.bonusGoldPlus.SetActive(true);
                }
            }
            else
            {
                this.bonusGold.number = state.DropGold;
            }
            if (state.DropSilver > DisplayBonusMax)
            {
                this.bonusSilver.number = DisplayBonusMax;
                if (!this.bonusSilverPlus.activeSelf)
                {
                    this.bonusSilverPlus.SetActive(true);
                }
            }
            else
            {
                this.bonusSilver.number = state.DropSilver;
            }
            if (state.DropCopper > DisplayBonusMax)
            {
                this.bonusCopper.number = DisplayBonusMax;
                if (!this.bonusCopperPlus.activeSelf)
                {
                    this.bonusCopperPlus.SetActive(true);
                }
            }
            else
            {
                this.bonusCopper.number = state.DropCopper;
            }
            if (state.DropIron > DisplayBonusMax)
            {
                this.bonusIron.number = DisplayBonusMax;
                if (!this.bonusIronPlus.activeSelf)
                {
                    this.bonusIronPlus.SetActive(true);
                }
            }
            else
            {
                this.bonusIron.number = state.DropIron;
            }

            #region クエストミッション更新
            // With no mission rows configured, UpdateView returns here, so the any-tap button is
            // neither activated nor given its listener.
            if (listMissionCondition.Count == 0)
            {
                return;
            }

            missions = battleWin.missions;
            if (missions != null && missions.Length > 0)
            {
                // Missions map to rows by index, so missions.Length must not exceed
                // listMissionCondition.Count; null rows are skipped.
                for(int i=0; i<missions.Length; i++)
                {
                    if (listMissionCondition[i] == null)
                    {
                        continue;
                    }

                    var mission = listMissionCondition[i];
                    mission.SetMission(missions[i]);
                }
            }
            #endregion クエストミッション更新

            if (!this.anyTapButton.activeSelf)
            {
                this.anyTapButton.SetActive(true);
            }

            // Any-tap lets the player jump to the end of the stages once the show has finished.
            this.AddBtnEventListener(this.anyTapButton, OnClickAnyTap);
        }

        protected override void OnStartShow()
        {
            base.OnStartShow();
            // The stage chain starts with the show transition; taps stay ignored until
            // OnFinishShow sets isShowFinish.
            this.SetState(AnimState.ShowGainExp);
        }

        protected override void OnFinishShow()
        {
            base.OnFinishShow();

            // Enables OK and any-tap; the smoke test hook is then handed OnClickOK.
            this.isShowFinish = true;

            // スモークテスト（コールバック指定のためにUpdateViewでは実行しない）
            SmokeTestManager.GetInstance("SmokeTest").TrySimple(() => OnClickOK());
        }

        /// <summary>
        /// Resolves the level record for an exp value. If lookup fails and exp is above level 1's
        /// threshold, the max level is used, and null is returned only when exp is below that max
        /// level's threshold. If lookup fails and exp is at or below level 1's threshold, level 1
        /// is returned.
        /// </summary>
        private App.Model.Level GetRoundLevel(int exp)
        {
            var level = App.Data.Level.GetLevelByExp(exp);
            if (level == null)
            {
                level = App.Data.Level.GetByKey(1);
                if (level.exp < exp)
                {
                    level = App.Data.Level.GetByKey(App.Data.Level.GetMaxLevel());
                    if (level.exp > exp)
                    {
                        Debug.LogError("Illiagl exp is passed.");
                        return null;
                    }
                }
            }
            return level;
        }

        private void SetupExpGauge(int prevExp)
        {
            var level = this.GetRoundLevel(prevExp);
            levelupLevel = level.level;
            this.currentLevel.number = levelupLevel;

            var targetLevel = this.GetRoundLevel(this.targetExp);

            var maxLevel = App.Data.Level.GetMaxLevel();
            // If the target can't be resolved, or either level is the maximum, the gauge stays
            // empty and only the steps to max are counted. E.g. from level 48 with max 50 that
            // gives 2 level-ups and no remaining fill.
            if (targetLevel == null || maxLevel == level.level || maxLevel == targetLevel.level)
            {
                this.levelUpCount = maxLevel - level.level;
                this.gauge = 0f;
                this.remainGauge = 0f;
                this.remainExp.number = 0;

                SetExpGauge(this.gauge);
                return;
            }

            // Number of level-ups the gauge will play before settling at remainGauge.
            this.levelUpCount = targetLevel.level - level.level;

            var nextRemainLevel =  App.Data.Level.GetNextLevel(targetLevel);
            if (nextRemainLevel == null)
            {
                this.remainExp.number = 0;
            }
            else
            {
                // Exp still needed for the level after the target, e.g. next level at 1200 with
                // target exp 1050 shows 150.
                this.remainExp.number = nextRemainLevel.exp - this.targetExp;
            }

            // Each fraction is measured within its own level's span: remainGauge within the target
            // level, gauge within the starting level.
            this.remainGauge = this.GetExpLength(targetLevel, targetExp);
            this.gauge = this.GetExpLength(level, prevExp);

            SetExpGauge(this.gauge);
        }

        /// <summary>
        /// Fraction of the way from the level's threshold to the next level's. E.g. level at 1000,
        /// next at 1500 and exp 1250 give (1250-1000)/(1500-1000)=0.5. A next level must exist;
        /// SetupExpGauge calls this only after excluding max-level cases.
        /// </summary>
        private float GetExpLength(App.Model.Level level, int exp)
        {
            var lowerExp = level.exp;
            var upperLevel = App.Data.Level.GetNextLevel(level);

            var nowExp = exp - lowerExp;
            var maxExp = upperLevel.exp - lowerExp;

            return nowExp / (float)maxExp;
        }

        private void Update()
        {
        }

        /// <summary>
        /// Stores the state, then runs that state's callback synchronously. Callbacks that finish
        /// at once call SetState again, so several stages can chain within one call.
        /// </summary>
        private void SetState(AnimState state)
        {
            this.state = state;
            if (stateChangeCallback[(int)state] != null)
            {
                this.stateChangeCallback[(int)state].Invoke();
            }
        }

        private void OnShowGainExp()
        {
            BattleResourceManager.Instance.PlaySEDelayed(BattleResourceManager.SystemAndBattleCommonSEId.BattleResultNumber, 0.2f);
            // iTween delivers oncomplete to this.gameObject by method name, so renaming
            // OnShowGainExpCompleted would stop the chain without an error.
            this.TextFadeIn(this.plusExp.numberText, TextAnimOffset, "OnShowGainExpCompleted");
        }

        private void OnShowGainExpCompleted()
        {
            this.SetState(AnimState.ShowGainGold);
        }

        private void OnShowGainGold()
        {
            BattleResourceManager.Instance.PlaySEDelayed(BattleResourceManager.SystemAndBattleCommonSEId.BattleResultNumber, 0.2f);
            this.TextFadeIn(this.plusGold.numberText, TextAnimOffset, "OnShowGainGoldCompleted");
        }

        private void OnShowGainGoldCompleted()
        {
            this.SetState(AnimState.UpdateExp);
        }

        /// <summary>
        /// Runs once per gauge segment. While level-ups remain, it fills the gauge to 1 over 1 s
        /// and re-enters itself. On re-entry with a full gauge it resets to 0, raises the shown
        /// level and enters LevelUp, whose end callback returns here. With none left it fills to
        /// remainGauge, then moves on to UpdateGold. No exp gain goes straight to gold.
        /// </summary>
        private void OnUpdateExp()
        {
            if (this.targetExp - this.exp > 0)
            {
                if (this.levelUpCount > 0)
                {
                    if (this.gauge >= 1f)
                    {
                        this.gauge = 0f;
                        this.levelUpCount--;
                        this.levelupLevel++;
                        this.currentLevel.number = levelupLevel;
                        this.SetState(AnimState.LevelUp);
                        return;
                    }

                    // Tweens a value on the gauge image's object, but reports each value and
                    // completion to this object by method name.
                    iTween.ValueTo(imgExpBody.gameObject, iTween.Hash(
                        "from", this.gauge,
                        "to", 1f,
                        "time", 1f, /*一定速*/
                        "onupdate", "OnUpdateGaugeValue",
                        "onupdatetarget", this.gameObject,
                        "oncomplete", "OnUpdateExp",
                        "oncompletetarget", this.gameObject
                    ));
                }
                else
                {
                    // Time scales with the remaining distance so the speed matches the 1 s full
                    // sweep, e.g. filling from 0.2 to 0.7 takes 0.5 s.
                    var rate = remainGauge - gauge;

                    iTween.ValueTo(imgExpBody.gameObject, iTween.Hash(
                        "from", this.gauge,
                        "to", this.remainGauge,
                        "time", 1f * rate, /*一定速*/
                        "onupdate", "OnUpdateGaugeValue",
                        "onupdatetarget", this.gameObject,
                        "oncomplete", "OnUpdateExpCompleted",
                        "oncompletetarget", this.gameObject
                    ));
                }
            }
            else
            {
                this.OnUpdateExpCompleted();
            }
        }

        private void OnUpdateExpCompleted()
        {
            this.SetState(AnimState.UpdateGold);
        }

        /// <summary>
        /// Keeps the gauge field in step with the tween, so a forced completion or level-up sees
        /// the latest fill.
        /// </summary>
        private void OnUpdateGaugeValue(float value)
        {
            this.gauge = value;
            this.SetExpGauge(this.gauge);
        }

        /// <summary>
        /// Shows the gauge full while the level-up effect plays; the gauge field is already 0 from
        /// OnUpdateExp and is redrawn when playback ends.
        /// </summary>
        private void OnUpdateLevel()
        {
            this.SetExpGauge(1f);

            // The effect is created on the first level-up and kept in levelUpAnim, so later
            // level-ups replay the same instance.
            if (this.levelUpAnim == null)
            {
                if (this.prefabSSAnimUserLevelUp == null)
                {
                    prefabSSAnimUserLevelUp = BattleResourceManager.Instance.GetLoadedAssets().GetEffect("E_userlevelup");
                }

                BattleAssert.UnexpectedCheck(prefabSSAnimUserLevelUp);
                var go = (GameObject)GameObject.Instantiate(prefabSSAnimUserLevelUp);
                go.transform.SetParent(ssAnimUserLevelUpRoot.transform);
                go.transform.localScale = Vector2.one;
                go.transform.localPosition = Vector3.zero; // 親に合わせた位置
                levelUpAnim = go.GetComponent<Script_SpriteStudio_Root>();
            }

            levelUpAnim.HideSetForce(-1, false, true);
			BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.BattleResultLevelup);
            levelUpAnim.AnimationPlay();
            // When playback ends the effect is hidden and stopped, the gauge redraws at its reset
            // value and, if still in the level-up stage, the exp fill continues.
            levelUpAnim.FunctionPlayEnd = (Script_SpriteStudio_Root root, GameObject obj) =>
            {
                root.transform.localPosition = Vector3.zero;
                root.HideSetForce(-1, true, true);
                root.AnimationStop();

                this.SetExpGauge(this.gauge);
                // ForceCompleteAnimation may already have moved past LevelUp when playback ends,
                // and this check keeps the exp stage from starting again then.
                if (this.state == AnimState.LevelUp)
                {
                    this.SetState(AnimState.UpdateExp);
                }

                return true;
            };
        }

        private void OnUpdateGold()
        {
            BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.BattleResultBonusCountUp);
            // Zero or negative differences skip the count-up below.
            this.cashDiff = this.targetCash - this.cash;
            if (this.cashDiff > 0)
            {
                this.coinAnimSpeed = Mathf.Max(GainCashRate, this.cashDiff / GainCashAnimTime);
                var time = (targetCash - cash) / coinAnimSpeed;

                // The tween drives a 0-to-1 progress value rather than gold itself;
                // OnUpdateGoldValue maps it to the shown amount.
                iTween.ValueTo(
                    this.currentGold.numberText.gameObject,
                    iTween.Hash(
                        "from", 0f,
                        "to", 1f,
                        "time", time,
                        "onupdate", "OnUpdateGoldValue",
                        "onupdatetarget", this.gameObject,
                        "oncomplete", "OnUpdateGoldCompleted",
                        "oncompletetarget", this.gameObject
                    )
                );
            }
            else
            {
                // With no gain the display keeps the previous cash. On both paths
                // OnUpdateGoldCompleted stops the count-up sound started above.
                this.OnUpdateGoldCompleted();
            }
        }

        private void OnUpdateGoldCompleted()
        {
            BattleResourceManager.Instance.StopSE();
            this.SetState(AnimState.StatusCompleted);
        }

        private void OnUpdateGoldValue(float value)
        {
            // E.g. cash 500, diff 1000 and progress 0.25 show 750; flooring keeps the value at or
            // below target until progress reaches 1.
            this.currentGold.number = this.cash + Mathf.FloorToInt(this.cashDiff * value);
        }

        private void OnStatusCompleted()
        {
            // remainRoot becomes visible only after the exp and gold stages have finished.
            this.remainRoot.SetActive(true);
            this.SetState(AnimState.MissionResult);
        }

        private void OnMissionResult()
        {
            foreach (var mission in listMissionCondition)
            {
                if (mission == null)
                {
                    continue;
                }
                mission.StartMissionAnimation();
            };

            // The next stage starts right away without waiting, so mission animations overlap the
            // clear-time fade.
            this.SetState(AnimState.ShowClearTime);
        }

        private void OnShowClearTime()
        {
            BattleResourceManager.Instance.PlaySEDelayed(BattleResourceManager.SystemAndBattleCommonSEId.BattleResultNumber, 0.2f);

            this.clearTimeTexts.ForEach(text =>
            {
                iTween.FadeTo(text.gameObject, iTween.Hash("alpha", 1f, "time", TextAnimTime, "easetype", iTween.EaseType.easeInQuint));
            });

            // The time text is raised by the offset and then slid back to its recorded initial y.
            this.timeText.transform.localPosition = this.timeText.transform.localPosition + new Vector3(0f, TextAnimOffset, 0f);
            iTween.MoveTo(this.timeText.gameObject, iTween.Hash(
                "y", this.clearTimeInitPos.y,
                "time", TextAnimTime,
                "easetype", iTween.EaseType.easeInQuad,
                "isAnchors", true,
                "oncomplete", "OnShowClearTimeCompleted",
                "oncompletetarget", this.gameObject)
            );
        }

        private void OnShowClearTimeCompleted()
        {
            this.SetState(AnimState.ShowClearGrade);
        }

        private void OnShowClearGrade()
        {
            // The clear-grade effect is created and played at most once; any later entry into this
            // stage returns here.
            if (this.clearGradeAnim != null)
            {
                return;
            }

            if (prefabSSAnimClearGrade == null)
            {
                prefabSSAnimClearGrade = BattleResourceManager.Instance.GetLoadedAssets().GetEffect("E_risult_txt");
            }

            BattleAssert.UnexpectedCheck(prefabSSAnimClearGrade);
            var go = (GameObject)GameObject.Instantiate(prefabSSAnimClearGrade);
            go.transform.SetParent(ssAnimClearGradeRoot.transform);
            go.transform.localScale = Vector2.one;
            go.transform.localPosition = Vector3.zero; // 親に合わせた位置
            clearGradeAnim = go.GetComponent<Script_SpriteStudio_Root>();

			BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.BattleResultOpen);
            clearGradeAnim.HideSetForce(-1, false, true);
            // Plays the animation index taken from the battle rank.
            clearGradeAnim.AnimationPlay(this.clearGradeAnimIndex);
        }

        /// <summary>
        /// Activates the text, raises it by posY and zeroes its alpha. It then fades alpha to 1 and
        /// moves the text with anchors, and iTween sends the named callback to this object when the
        /// move finishes.
        /// </summary>
        private void TextFadeIn(Text text, float posY, string callback)
        {
            var go = text.gameObject;

            go.SetActive(true);
            var pos = go.transform.localPosition;
            go.transform.localPosition = new Vector3(pos.x, pos.y + posY, pos.z);

            text.color = new Color(text.color.r, text.color.g, text.color.b, 0f);

            iTween.FadeTo(go, iTween.Hash("alpha", 1f, "time", TextAnimTime, "easetype", iTween.EaseType.easeInQuint));
            iTween.MoveTo(go, iTween.Hash(
                "y", -pos.y, // Rootの座標により表示しない座標の値が異なるため、逆算でサイズを入力する
                "time", TextAnimTime,
                "easetype", iTween.EaseType.easeInQuad,
                "isAnchors", true,
                "oncomplete", callback,
                "oncompletetarget", this.gameObject)
            );
        }

        /// <summary>
        /// The checks run top to bottom and each usually moves to the next stage, so one call falls
        /// through all remaining stages. E.g. from UpdateExp it snaps the gauge, then gold, starts
        /// missions, snaps clear time and ends in ShowClearGrade with missions force-completed.
        /// From None it jumps to StatusCompleted, skipping exp and gold. Stage starters still run,
        /// and their tweens are stopped by the following block.
        /// </summary>
        private void ForceCompleteAnimation()
        {
            if (this.state == AnimState.None)
            {
                this.SetState(AnimState.StatusCompleted);
            }

            if (this.state == AnimState.ShowGainExp)
            {
                this.ForceCompleteShowText(this.plusExp.numberText, plusExpInitPos);
                this.SetState(AnimState.ShowGainGold);
            }

            if (this.state == AnimState.ShowGainGold)
            {
                this.ForceCompleteShowText(this.plusGold.numberText, plusGoldInitPos);
                this.SetState(AnimState.UpdateExp);
            }

            if (this.state == AnimState.LevelUp)
            {
                this.SetState(AnimState.UpdateExp);
            }

            if (this.state == AnimState.UpdateExp)
            {
                this.ForceCompleteUpdateExp();
                this.SetState(AnimState.UpdateGold);
            }

            if (this.state == AnimState.UpdateGold)
            {
                this.ForceCompleteUpdateGold();
                this.SetState(AnimState.StatusCompleted);
            }

            if (this.state == AnimState.StatusCompleted)
            {
                this.SetState(AnimState.MissionResult);
            }

            if (this.state == AnimState.MissionResult)
            {
                this.SetState(AnimState.ShowClearTime);
            }

            if (this.state == AnimState.ShowClearTime)
            {
                this.ForceCompleteShowClearTime();
                this.SetState(AnimState.ShowClearGrade);
            }

            if (this.state == AnimState.ShowClearGrade)
            {
                this.ForceCompleteMissionAnimation();
            }
        }

        /// <summary>
        /// Stops every iTween on the object and, with the true flag, its children. Stopped tweens
        /// do not fire oncomplete, so callers set the end values themselves.
        /// </summary>
        private void ForceCompleteAnim(GameObject obj)
        {
            iTween.Stop(obj, true);
        }

        private void ForceCompleteShowText(Text text, Vector3 basePos)
        {
            this.ForceCompleteAnim(text.gameObject);

            // Restores the recorded resting position and full alpha that the stopped fade and move
            // would have reached.
            text.transform.localPosition = basePos;
            text.color = new Color(text.color.r, text.color.g, text.color.b, 1f);
        }

        private void ForceCompleteUpdateExp()
        {
            this.ForceCompleteAnim(this.imgExpBody.gameObject);

            // Applies all pending level-ups at once, e.g. level 10 with 3 pending shows 13.
            if (this.levelUpCount > 0)
            {
                this.levelupLevel += this.levelUpCount;
                this.levelUpCount = 0;
                this.currentLevel.number = this.levelupLevel;
            }

            // The gauge ends at the target level's fill, skipping any level-up effects not yet
            // played.
            this.gauge = this.remainGauge;
            this.SetExpGauge(this.gauge);
        }

        private void ForceCompleteUpdateGold()
        {
            BattleResourceManager.Instance.StopSE();
            this.ForceCompleteAnim(this.currentGold.numberText.gameObject);
            // The gold count-up sound is stopped and the display jumps to the final cash.
            this.currentGold.number = this.targetCash;
        }

        private void ForceCompleteMissionAnimation()
        {
            foreach (var mission in listMissionCondition)
            {
                if (mission == null)
                {
                    continue;
                }
                mission.ForceCompleteAnimation();
            }
        }

        private void ForceCompleteShowClearTime()
        {
            this.ForceCompleteAnim(this.timeText.gameObject);
            
            // Only the position is reset here; each text's fade is stopped and its alpha set to 1
            // below.
            this.timeText.transform.localPosition = this.clearTimeInitPos;
            this.clearTimeTexts.ForEach(text =>
            {
                this.ForceCompleteAnim(text.gameObject);
                text.color = new Color(text.color.r, text.color.g, text.color.b, 1f);
            });
        }

        public void OnClickOK()
        {
            // Clicks before the show finishes are dropped without sound or callback.
            if (!this.isShowFinish)
            {
                return;
            }

            BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.Yes);
            // All stages are completed first, so final values are on screen before the listener
            // runs.
            this.ForceCompleteAnimation();
            if (this.OnClickConfirmCallback != null) 
            {
                OnClickConfirmCallback();
            }
        }

        /// <summary>
        /// Unlike OK, any-tap plays no sound and raises no event; it completes the stages and then
        /// hides the tap area.
        /// </summary>
        public void OnClickAnyTap()
        {
            if (!this.isShowFinish)
            {
                return;
            }

            // SE : なし

            this.ForceCompleteAnimation();

            // タップ可能領域を消去
            this.anyTapButton.SetActive(false);
        }
    }
}

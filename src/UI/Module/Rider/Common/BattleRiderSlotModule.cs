/*
 * Drives one rider card slot in the battle deck. It tracks four separate display states (life,
 * special skill, secondary skill and boost), an enabled or dimmed tint, and a special-skill gauge
 * level, and turns each change into plays or stops on a BattleCardAnimation instance. The public
 * setters pass into private SetBattleSlotState overloads, which start animations and record the
 * new state. Animation completion callbacks chain follow-up steps, such as close then death, or
 * level-up then the queued boost request. SetPrevState takes a snapshot and BackPrevState replays
 * it. Pointer handlers sort a touch into a click, a long press, or an up or down swipe, and report
 * it to the BattleUIManager footer by slot index, so Initialize must run before any of them.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;
using BattleScene.Logic;
using BattleScene.UI;
using UI.Module.Battle;
using UI.Module.Common;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI.Module.Rider.Common
{
    public class BattleRiderSlotModule : ModuleBase, IPointerDownHandler, IPointerUpHandler
    {
        #region 定数
        // PointRate最小値
        private const float pointRateMin = 0f;
        // PointRate最大値
        private const float pointRateMax = 1f;
        #endregion

        #region SerializeField
        /// <summary>
        /// Identifies this slot in every footer module call made from the click, swipe and
        /// long-press handlers.
        /// </summary>
        [SerializeField]
        private int index;
        [SerializeField]
        private GameObject animationRoot;
        [SerializeField]
        private GameObject lineEffect;
        [SerializeField]
        private GameObject levelupEffect;
        [SerializeField]
        private Image riderImage;
        [SerializeField]
        private Image hpGaugeImage;
        [SerializeField]
        private Image gaugeBgImage;
        [SerializeField]
        private NumberText costText;
        [SerializeField]
        private Text cancelText;
        [SerializeField]
        private CardComboUIController comboUIController;
        [SerializeField]
        private BattleRiderSlotAnimationSync animationSync;
        /// <summary>
        /// Taken from the BattleSSAttachController in Initialize; it is hidden except between a
        /// secondary skill Launch and the end of its playback.
        /// </summary>
        private Script_SpriteStudio_Root ssLogoEffect;
        [SerializeField]
        private float rangeAngleUp = 45;      // 上方向スワイプ角度範囲
        [SerializeField]
        private float rangeAngleDown = 135;   // 下方向スワイプ角度範囲
        /// <summary>
        /// Compared against swipe speed, meaning distance in pixels divided by the seconds between
        /// press and release, not against distance alone; e.g. 64 pixels in 0.5 s gives 128, which
        /// passes the default 100.
        /// </summary>
        [SerializeField]
        private float thresholdSwipe = 100;   // スワイプバーの判定となるドラッグ判定
        #endregion

        #region enum
        /// <summary>
        /// Initialize starts a slot at CostShortage; None only stops the life animation group.
        /// </summary>
        public enum BattleSlotLifeState
        {
            Danger,
            Dead,
            CostShortage,
            SortiePossible,
            None,
        };

        /// <summary>
        /// Possible plays a ready animation that moves itself on to Setup; a downward swipe from
        /// Possible or Setup moves to Set.
        /// </summary>
        public enum BattleSlotSpecialSkillState
        {
            Possible,
            Setup,
            Set,
            None,
        };

        /// <summary>
        /// From Possible, a long press enters Setup; an upward swipe from Possible or Setup
        /// triggers Launch.
        /// </summary>
        public enum BattleSlotSecondarySkillState
        {
            Possible,
            Setup,
            Launch,
            None,
        };

        public enum BattleSlotBoostState
        {
            Possible,
            Up,
            None,
        };

        public enum ActiveState
        {
            Enable,
            Disable,
        };

        /// <summary>
        /// Chosen from the SP rate in SetSpRate; see the thresholds there.
        /// </summary>
        public enum GaugeState
        {
            Empty,
            Low,
            High,
            Max,
            None,
        };
        #endregion

        #region Propertise
        public BattleSlotLifeState lifeState { get; private set; }
        public BattleSlotSpecialSkillState specialSkillState { get; private set; }
        public BattleSlotSecondarySkillState secondarySkillState { get; private set; }
        public BattleSlotBoostState boostState { get; private set; }
        public ActiveState activeState { get; private set; }
        public GaugeState gaugeState { get; private set; }
        #endregion

        #region private変数
        /// <summary>
        /// Set as soon as the close animation starts; while true, a return to CostShortage or
        /// SortiePossible first plays the open animation, and only that animation's success clears
        /// it.
        /// </summary>
        private bool isDead = false;
        /// <summary>
        /// True between SetPrevState and BackPrevState; during that window SetBoostState only
        /// rewrites the saved boost state and plays nothing.
        /// </summary>
        private bool isPrevStateSet = false;
        /// <summary>
        /// Set in SetRider; while false, SetSpRate ignores every gauge update.
        /// </summary>
        private bool hasSpecialSkill;
        /// <summary>
        /// Last requested boost state, kept even when the request is held back while a level-up
        /// plays; the LevelUp completion applies it again.
        /// </summary>
        private BattleSlotBoostState reqBoostState = BattleSlotBoostState.None;
        private Color enableColor = Color.white;
        /// <summary>
        /// White at alpha 64 of 255, about a quarter opacity, used to dim the rider and HP images.
        /// </summary>
        private Color disableColor = new Color32(255, 255, 255, 64);
        /// <summary>
        /// Time.time at pointer down; OnPointerUp uses it for the one-second click cutoff and for
        /// swipe speed.
        /// </summary>
        private float dragTime;
        private IEnumerator longPressEnumerator;
        /// <summary>
        /// The handle also acts as a flag: OnPointerUp sets it to null, and that is how the running
        /// long-press coroutine learns the pointer was released.
        /// </summary>
        private Coroutine longPressCoroutine;
        private const float longPressSeconds = 1.0f;
        /// <summary>
        /// Reference density for clickRange: the click tolerance is 32 pixels at 480 dpi and scales
        /// with Screen.dpi, e.g. 16 pixels at 240 dpi and 64 at 960.
        /// </summary>
        private const float criterionDpi = 480f;
        private const float clickRange = 32f;
        private const float tweenPosY = -200f;
        private const float tweenTime = 0.3f;
        #endregion

        #region スロット状態Prev用変数
        private Vector3 prevPos;
        /// <summary>
        /// Snapshot written by SetPrevState and replayed, in life, special, secondary, boost,
        /// active order, by BackPrevState.
        /// </summary>
        private BattleSlotLifeState prevLifeState;
        private BattleSlotSpecialSkillState prevSpecialSkillState;
        private BattleSlotSecondarySkillState prevSecondarySkillState;
        private BattleSlotBoostState prevBoostState;
        private ActiveState prevActiveState;
        #endregion

        #region カードアニメーション
        /// <summary>
        /// Created per slot in Initialize; every state setter calls it, so calling one before
        /// Initialize hits a null reference.
        /// </summary>
        private BattleCardAnimation cardAnim;
        #endregion

        #region Public
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Requires a BattleSSAttachController on the same GameObject; its target root becomes
            // the logo effect.
            var ssAttachController = gameObject.GetComponent<BattleSSAttachController>();
            ssLogoEffect = ssAttachController.TargetSSRoot;
            // Hide the effect now, and register a play-end callback that hides it again, so it
            // shows only while the Launch playback runs.
            ssLogoEffect.HideSetForce(-1, true, false);
            ssLogoEffect.FunctionPlayEnd = delegate(Script_SpriteStudio_Root instanceRoot, GameObject objectControl)
            {
                instanceRoot.HideSetForce(-1, true, false);
                return (true);
            };
            // The card animation is built from the battle's preloaded CardAnimation prefab,
            // parented under animationRoot keeping its local layout, and linked to this slot's
            // animation sync.
            var loadedAssets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
            var cardAnimationPrefab = loadedAssets.CardAnimation;
            var cardAnimationObj = Instantiate(cardAnimationPrefab);
            cardAnimationObj.transform.SetParent(animationRoot.transform, false);
            cardAnim = cardAnimationObj.GetComponent<BattleCardAnimation>();
            cardAnim.SetCardAnimationSync(animationSync.GetCardAnimationSync());
            lineEffect.SetActive(false);
            levelupEffect.SetActive(false);
            // The fields are assigned directly, not through the setters, so no animation plays for
            // these starting states.
            lifeState = BattleSlotLifeState.CostShortage;
            specialSkillState = BattleSlotSpecialSkillState.None;
            secondarySkillState = BattleSlotSecondarySkillState.None;
            boostState = BattleSlotBoostState.None;
            gaugeState = GaugeState.None;
            activeState = ActiveState.Enable;
        }

        /// <summary>
        /// ライフ状態セット
        /// </summary>
        /// <param name="state">状態</param>
        public void SetLifeState(BattleSlotLifeState state)
        {
            SetBattleSlotState(state);
        }

        /// <summary>
        /// 必殺スキル状態セット
        /// </summary>
        /// <param name="state">状態</param>
        public void SetSpecialSkillState(BattleSlotSpecialSkillState state)
        {
            SetBattleSlotState(state);
        }

        /// <summary>
        /// 副次スキル状態セット
        /// </summary>
        /// <param name="state">状態</param>
        public void SetSecondarySkillState(BattleSlotSecondarySkillState state)
        {
            SetBattleSlotState(state);
        }

        /// <summary>
        /// ブースト状態セット
        /// </summary>
        /// <param name="state">状態</param>
        public void SetBoostState(BattleSlotBoostState state)
        {
            // With a snapshot held, the request goes into the snapshot so that BackPrevState
            // applies it later.
            if (isPrevStateSet)
            {
                prevBoostState = state;
                return;
            }
            SetBattleSlotState(state);
        }

        /// <summary>
        /// ライフ状態セット
        /// </summary>
        /// <param name="state">状態</param>
        private void SetBattleSlotState(BattleSlotLifeState state)
        {
            // Plays the state's animation and then records the state; the record stays even if a
            // completion callback later reports failure.
            switch (state)
            {
                case BattleSlotLifeState.Danger:
                    PlayLifeDangerAnimation();
                    break;
                case BattleSlotLifeState.Dead:
                    PlayLifeDeadAnimation();
                    // Death stops the skill, level and gauge groups so none of them keeps playing
                    // over the closed card.
                    cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.SpecialSkill);
                    cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.SecondarySkill);
                    cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.Level);
                    cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.Gauge);
                    break;
                case BattleSlotLifeState.SortiePossible:
                    PlayLifeSortiePossibleAnimation();
                    break;
                case BattleSlotLifeState.CostShortage:
                    PlayLifeCostShortageAnimation();
                    break;
                case BattleSlotLifeState.None:
                    cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.Life);
                    break;
            }
            lifeState = state;
        }

        /// <summary>
        /// 必殺スキル状態セット
        /// </summary>
        /// <param name="state">状態</param>
        private void SetBattleSlotState(BattleSlotSpecialSkillState state)
        {
            switch (state)
            {
                case BattleSlotSpecialSkillState.Possible:
                    PlaySpecialSkillPossibleAnimation();
                    break;
                case BattleSlotSpecialSkillState.Setup:
                    PlaySpecialSkillSetupAnimation();
                    break;
                case BattleSlotSpecialSkillState.Set:
                    // Set marks a pending special skill: show the cancel text, dim the slot, and
                    // clear the life, secondary and boost animations. The slot is disabled before
                    // the boost reset, so the Up guard in the boost setter never defers that reset
                    // and the level animation always stops.
                    cancelText.gameObject.SetActive(true);
                    SetActiveState(ActiveState.Disable);
                    SetBattleSlotState(BattleSlotLifeState.None);
                    SetBattleSlotState(BattleSlotSecondarySkillState.None);
                    SetBattleSlotState(BattleSlotBoostState.None);
                    cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.SpecialSkill);
                    break;
                case BattleSlotSpecialSkillState.None:
                    cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.SpecialSkill);
                    break;
            }
            specialSkillState = state;
        }

        /// <summary>
        /// 副次スキル状態セット
        /// </summary>
        /// <param name="state">状態</param>
        private void SetBattleSlotState(BattleSlotSecondarySkillState state)
        {
            switch (state)
            {
                case BattleSlotSecondarySkillState.Possible:
                    PlaySecondarySkillPossibleAnimation();
                    break;
                case BattleSlotSecondarySkillState.Setup:
                    PlaySecondarySkillSetupAnimation();
                    break;
                case BattleSlotSecondarySkillState.Launch:
                    // The play-end callback registered in Initialize hides the effect again once
                    // this playback finishes.
                    ssLogoEffect.HideSetForce(-1, false, false);
                    ssLogoEffect.AnimationPlay(0, 1);
                    break;
                case BattleSlotSecondarySkillState.None:
                    cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.SecondarySkill);
                    break;
            }
            secondarySkillState = state;
        }

        /// <summary>
        /// ブースト状態セット
        /// </summary>
        /// <param name="state">状態</param>
        private void SetBattleSlotState(BattleSlotBoostState state)
        {
            // Recorded first so that a request deferred by the next line is not lost.
            reqBoostState = state;
            // While a LevelUp plays on an enabled slot, requests are only remembered. The LevelUp
            // completion resets boostState to None and applies the remembered one; e.g. Up, then
            // Possible during the animation, ends in Possible.
            if (boostState == BattleSlotBoostState.Up && activeState == ActiveState.Enable) return;
            switch (state)
            {
                case BattleSlotBoostState.Possible:
                    PlayBoostPossibleAnimation();
                    break;
                case BattleSlotBoostState.Up:
                    // Up uses up the request, so unless another arrives meanwhile, the completion
                    // applies None and stops the level animation.
                    reqBoostState = BattleSlotBoostState.None;
                    PlayBoostUpAnimation();
                    break;
                case BattleSlotBoostState.None:
                    cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.Level);
                    break;
            }
            boostState = state;
        }

        /// <summary>
        /// Active状態セット
        /// </summary>
        /// <param name="state">状態</param>
        public void SetActiveState(ActiveState state)
        {
            // A call with the current state does nothing, so the colors change once per
            // transition.
            if (activeState == state) return;
            switch (state)
            {
                case ActiveState.Enable:
                    SetEnableSlot();
                    break;
                case ActiveState.Disable:
                    SetDisableSlot();
                    break;
            }
            activeState = state;
        }

        /// <summary>
        /// 全アニメーション停止
        /// </summary>
        public void StopAllAnimation()
        {
            // Each group is reset through the private setters. The boost reset is skipped while a
            // level-up plays on an enabled slot, and the gauge and the active tint are left
            // unchanged.
            SetBattleSlotState(BattleSlotLifeState.None);
            SetBattleSlotState(BattleSlotSpecialSkillState.None);
            SetBattleSlotState(BattleSlotSecondarySkillState.None);
            SetBattleSlotState(BattleSlotBoostState.None);
        }

        private void SetGaugeState (GaugeState state)
        {
            // Same-state calls return early, so repeated SP updates within one band do not restart
            // the gauge animation.
            if (gaugeState == state) return;

            // ライフが0で出ているアニメーションを止める場合、GaugeをStopAnimationで止める
            // そうじゃない場合、ライフでSlot_Empty_Loopが止まらない
            if (state == GaugeState.Empty || state == GaugeState.None)
            {
                cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.Gauge);
            }
            else
            {
                // Low, High and Max (1 to 3) map onto consecutive animation types starting at
                // GaugeLevelLow. For example, High gives GaugeLevelLow + 1. This relies on the
                // enum order of both types.
                var gaugeIndex = (int)state - 1;
                cardAnim.PlayAnimation((BattleCardAnimation.AnimationType)(BattleCardAnimation.AnimationType.GaugeLevelLow + gaugeIndex), null);
            }

            gaugeState = state;
        }

        /// <summary>
        /// コンボ表示設定
        /// </summary>
        /// <param name="unit">データ</param>
        public void SetCombo(Unit unit, List<CardComboUIController.CardComboInfomation> comboInfoList)
        {
            comboUIController.SetData(unit, comboInfoList, CardComboUIController.IconDisplayMode.Normal);
        }

        /// <summary>
        /// コンボ削除
        /// </summary>
        public void ResetCombo()
        {
            comboUIController.ResetData();
        }
        #endregion

        #region Private

        /// <summary>
        /// ライフピンチのアニメーション
        /// </summary>
        public void PlayLifeDangerAnimation()
        {
            cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.Danger, null);
        }

        /// <summary>
        /// ライフ0のアニメーション
        /// </summary>
        public void PlayLifeDeadAnimation()
        {
            // isDead is set at once, not on completion, so a recovery asked for during the close
            // animation still plays the open animation.
            cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.Close, FinishLifeDeadAnimation);
            isDead = true;
        }

        private void FinishLifeDeadAnimation(bool isSuccess)
        {
            // Only a successful close dims the slot and starts the death animation; on failure the
            // slot keeps its look while isDead stays true.
            if (isSuccess == true)
            {
                SetActiveState(ActiveState.Disable);
                cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.Death, null);
            }
        }

        /// <summary>
        /// ライフ復帰はコスト不足状態のアニメーション
        /// </summary>
        public void PlayLifeCostShortageAnimation()
        {
            PlayLifeCoolTimeEndAnimation(SetCostShortage);
        }

        /// <summary>
        /// ライフ復帰は出撃可能状態のアニメーション
        /// </summary>
        public void PlayLifeSortiePossibleAnimation()
        {
            PlayLifeCoolTimeEndAnimation(SetSortiePossible);
        }

        /// <summary>
        /// Shared exit from death. When dead, the open animation plays, and on success the life
        /// group stops and isDead clears; action then gets the result either way. When alive, the
        /// life group stops and action gets true at once.
        /// </summary>
        private void PlayLifeCoolTimeEndAnimation(System.Action<bool> action)
        {
            if (isDead == true)
            {
                cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.Open,
                    (bool isSuccess) =>
                    {
                        if (isSuccess == true)
                        {
                            cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.Life);
                            isDead = false;
                        }
                        if (action != null) action(isSuccess);
                    });
            }
            else
            {
                cardAnim.StopAnimation(BattleCardAnimation.AnimationGroup.Life);
                action(true);
            }
        }

        /// <summary>
        /// ファンファーレアニメーション
        /// </summary>
        private void PlayReadyInAnimation()
        {
            // The loop starts only after the intro finishes successfully.
            cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.CardReadyIn,
                (bool isSuccess) =>
                {
                    if (isSuccess == true)
                    {
                        cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.CardReadyLoop, null);
                    }
                });
        }


        /// <summary>
        /// 出撃可能時の設定
        /// </summary>
        /// <param name="isSuccess">成否</param>
        private void SetSortiePossible(bool isSuccess)
        {
            // Runs after any recovery step; plays the line sweep and the ready animation but
            // leaves activeState unchanged.
            if (isSuccess == true)
            {
                TweenLineEffect();
                PlayReadyInAnimation();
            }
        }

        /// <summary>
        /// コスト不足時の設定
        /// </summary>
        /// <param name="isSuccess">成否</param>
        private void SetCostShortage(bool isSuccess)
        {
            // Dims the slot only when the recovery step succeeded.
            if (isSuccess == true)
            {
                SetActiveState(ActiveState.Disable);
            }
        }

        /// <summary>
        /// ラインエフェクトを流す演出
        /// </summary>
        private void TweenLineEffect()
        {
            // Stopping any running tween and toggling the object lets the sweep restart from the
            // bottom even if it is triggered mid-run.
            iTween.Stop(lineEffect);
            lineEffect.SetActive(false);
            lineEffect.transform.localPosition = new Vector3(0, -80f, 0);
            lineEffect.SetActive(true);
            // First snaps the effect to y -80 in 0.01 s, then after that 0.01 s delay moves it
            // linearly to y 190 over tweenTime (0.3 s).
            iTween.MoveTo(lineEffect, iTween.Hash("y", -80f, "time", .01f, "isAnchors", true));
            iTween.MoveTo(lineEffect, iTween.Hash("y", 190f, "time", tweenTime, "delay", .01f, "easetype", iTween.EaseType.linear, "isAnchors", true));
        }

        /// <summary>
        /// ブーストアルティメット発動アニメーション
        /// </summary>
        public void PlayBoostUpAnimation()
        {
            cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.LevelUp,
                (bool isSuccess) =>
                {
                    if (isSuccess == true)
                    {
                        // boostState must be None before the request is applied again; otherwise
                        // the Up guard would defer it once more while the slot is enabled.
                        boostState = BattleSlotBoostState.None;
                        SetBattleSlotState(reqBoostState);
                    }
                });
        }

        /// <summary>
        /// ブーストアルティメット発動可能アニメーション
        /// </summary>
        public void PlayBoostPossibleAnimation()
        {
            cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.LevelUpStart,
                (bool isSuccess) =>
                {
                    if (isSuccess == true)
                    {
                        // The wait loop starts only after the start animation succeeds.
                        cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.LevelUpWait, null);
                    }
                });
        }

        /// <summary>
        /// スキル準備アニメーション
        /// </summary>
        public void PlaySpecialSkillPossibleAnimation()
        {
            cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.SpecialSkillSetupReady,
                (bool isSuccess) =>
                {
                    if (isSuccess == true)
                    {
                        // Success moves the state on to Setup by itself, so Possible does not last
                        // in the normal flow.
                        SetBattleSlotState(BattleSlotSpecialSkillState.Setup);
                    }
                });
        }

        /// <summary>
        /// 必殺スキル準備中アニメーション
        /// </summary>
        public void PlaySpecialSkillSetupAnimation()
        {
            cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.SpecialSkillSetup, null);
        }

        /// <summary>
        /// 副次スキル準備アニメーション
        /// </summary>
        public void PlaySecondarySkillPossibleAnimation()
        {
            cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.SecondarySkillWait, null);
        }

        /// <summary>
        /// 副次スキル準備(タッチしてる)アニメーション
        /// </summary>
        public void PlaySecondarySkillSetupAnimation()
        {
            cardAnim.PlayAnimation(BattleCardAnimation.AnimationType.SecondarySkillSetup, null);
        }

        private static Library_SpriteStudio.FunctionCallBackPlayEnd eme;


        /// <summary>
        /// スロット有効化
        /// </summary>
        private void SetEnableSlot()
        {
            // Enabling restores all three images, the gauge background included, while
            // SetDisableSlot dims only the rider and HP images; it also hides the cancel text
            // shown by Set.
            riderImage.color = enableColor;
            gaugeBgImage.color = enableColor;
            hpGaugeImage.color = enableColor;
            if (cancelText.gameObject.activeSelf)
            {
                cancelText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// スロット無効化
        /// </summary>
        private void SetDisableSlot()
        {
            riderImage.color = disableColor;
            hpGaugeImage.color = disableColor;
        }

        /// <summary>
        /// スロットの前の状態保存
        /// </summary>
        public void SetPrevState()
        {
            isPrevStateSet = true;
            prevLifeState = lifeState;
            prevSpecialSkillState = specialSkillState;
            prevSecondarySkillState = secondarySkillState;
            // Takes reqBoostState, not boostState, so a request deferred during a level-up is the
            // one restored.
            prevBoostState = reqBoostState;
            prevActiveState = activeState;
        }

        /// <summary>
        /// スロットを戻す
        /// </summary>
        public void BackPrevState()
        {
            // Replays through the private setters, so each restored state plays its animations
            // again. activeState is applied last, so it overrides any dimming done by restoring
            // Set or Dead.
            SetBattleSlotState(prevLifeState);
            SetBattleSlotState(prevSpecialSkillState);
            SetBattleSlotState(prevSecondarySkillState);
            SetBattleSlotState(prevBoostState);
            SetActiveState(prevActiveState);
            isPrevStateSet = false;
        }

        public void SetRider(UserRider rider)
        {
            if (rider == null)
            {
                // An empty slot shows the frame sprite from Resources and hides its parts; cost,
                // special-skill flag and gauge color keep their old values.
                riderImage.sprite = Resources.Load<Sprite>(ResourcesPath.SlotEmptyFramePath);
                SetDisp(false);
                return;
            }

            var loadedAssets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
            riderImage.sprite = loadedAssets.GetRiderDeckSprite(rider.resource_unit_id);
            SetDisp(true);

            var unit = rider.unit;
            SetCost(unit.deck_cost);
            hasSpecialSkill = rider.HasSpecialSkill();

            // The gauge color follows the unit attribute: power red, skill green, speed blue; if
            // none matches, no gauge animation is added.
            if (unit.IsAttributePower())
            {
                cardAnim.AddGaugeAnimation(BattleCardAnimation.GaugeColor.Red);
            }
            else if (unit.IsAttributeSkill())
            {
                cardAnim.AddGaugeAnimation(BattleCardAnimation.GaugeColor.Green);
            }
            else if (unit.IsAttributeSpeed())
            {
                cardAnim.AddGaugeAnimation(BattleCardAnimation.GaugeColor.Blue);
            }
        }

        /// <summary>
        /// HPゲージ差分
        /// </summary>
        /// <param name="hpRate">HPレート</param>
        public void SetHpRate(bool bEnable, float hpRate)
        {
            hpGaugeImage.gameObject.SetActive(bEnable);
            // The rate is clamped to 0..1, so 1.2 shows a full gauge and -0.1 an empty one;
            // visibility is set on its own from bEnable.
            hpGaugeImage.fillAmount = Mathf.Clamp(hpRate, pointRateMin, pointRateMax);
        }

        /// <summary>
        /// HPゲージレート取得
        /// </summary>
        public float GetHpRate()
        {
            return (hpGaugeImage.fillAmount);
        }

        /// <summary>
        /// ゲージ差分
        /// </summary>
        public void SetSpRate(bool bEnable, float spRate)
        {
            if (hasSpecialSkill == false) return;

            // A dimmed slot always shows Empty, whatever the rate.
            if (activeState == ActiveState.Disable)
            {
                SetGaugeState(GaugeState.Empty);
                return;
            }

            // Bands: below 0.34 Empty, 0.34 up to 0.67 Low, 0.67 up to 1 High, and 1 or more Max;
            // e.g. 0.5 gives Low and 0.99 gives High.
            if (spRate < 0.34f)
            {
                SetGaugeState(GaugeState.Empty);
            }
            else if (0.34f <= spRate && spRate < 0.67f)
            {
                SetGaugeState(GaugeState.Low);
            }
            else if (0.67f <= spRate && spRate < 1f)
            {
                SetGaugeState(GaugeState.High);
            }
            else
            {
                SetGaugeState(GaugeState.Max);
            }
        }

        /// <summary>
        /// コスト設定
        /// </summary>
        /// <param name="cost">コスト</param>
        public void SetCost(int cost)
        {
            costText.number = cost;
        }

        /// <summary>
        /// 表示設定
        /// </summary>
        /// <param name="bDisp">true=表示します false=非表示</param>
        public void SetDisp(bool bDisp)
        {
            // Shows or hides the rider image, both gauges and the cost number together; GetDisp
            // reports true if any one of them is active.
            riderImage.gameObject.SetActive(bDisp);
            hpGaugeImage.gameObject.SetActive(bDisp);
            gaugeBgImage.gameObject.SetActive(bDisp);
            costText.numberText.gameObject.SetActive(bDisp);
        }

        /// <summary>
        /// 表示中かどうか
        /// </summary>
        /// <returns>true=表示中</returns>
        public bool GetDisp()
        {
            return riderImage.gameObject.activeSelf
                   || hpGaugeImage.gameObject.activeSelf
                   || gaugeBgImage.gameObject.activeSelf
                   || costText.numberText.gameObject.activeSelf;
        }
        #endregion

        #region ポインターイベント
        public void OnPointerDown(PointerEventData data)
        {
            // Recorded on every press, even when no long press starts, because OnPointerUp needs
            // it for both the click cutoff and swipe speed.
            dragTime = Time.time;
            // A long press starts only when the secondary skill is Possible, its UI is enabled and
            // no long press is pending.
            if ((secondarySkillState == BattleSlotSecondarySkillState.Possible)
                    && !Singleton<BattleUIManager>.Instance.IsUIDisabled(BattleUIManager.UISystemType.SECONDARY_SKILL)
                    && longPressCoroutine == null)
            {
                if (longPressEnumerator != null)
                {
                    // An earlier run whose enumerator is still held is stopped before it is
                    // replaced.
                    App.Core.Coroutine.StopCoroutine(longPressEnumerator);
                }
                longPressEnumerator = LongPressCoroutine();
                longPressCoroutine = App.Core.Coroutine.BeginCoroutine(longPressEnumerator);
            }
        }

        private IEnumerator LongPressCoroutine()
        {
            yield return new WaitForSeconds(longPressSeconds);
            // A null handle after the one-second wait means the pointer was released in the
            // meantime, so nothing happens.
            if (longPressCoroutine == null)
            {
                yield break;
            }
            SetBattleSlotState(BattleSlotSecondarySkillState.Setup);
            Singleton<BattleUIManager>.Instance.FooterModule.LongPressDeckCard(this.index);

            // Then wait until release clears the handle or the secondary skill UI becomes
            // disabled.
            yield return new WaitUntil(() =>
            {
                var sideFlg = true;
                return ( (longPressCoroutine == null) || (Singleton<BattleUIManager>.Instance.IsUIDisabled(BattleUIManager.UISystemType.SECONDARY_SKILL) == sideFlg) );
            });

            // Go back to Possible only if still in Setup; an upward swipe released in the same
            // moment may already have set Launch.
            if (secondarySkillState == BattleSlotSecondarySkillState.Setup)
            {
                SetBattleSlotState(BattleSlotSecondarySkillState.Possible);
            }
            // The footer card is always released here, but only OnPointerUp clears
            // longPressCoroutine, so a new long press cannot start until the pointer is released.
            Singleton<BattleUIManager>.Instance.FooterModule.ReleaseDeckCard(this.index);
            longPressEnumerator = null;
        }

        public void OnPointerUp(PointerEventData data)
        {
            // Clearing the handle signals the long-press coroutine both during its first wait and
            // in its WaitUntil.
            if (longPressCoroutine != null)
            {
                longPressCoroutine = null;
            }
            // Press length in seconds, used for the click cutoff and swipe speed.
            var time = Time.time - dragTime;
            // ドラッグ判定
            if (Vector2.Distance(data.pressPosition, data.position) < clickRange * (Screen.dpi / criterionDpi))
            {
                // クリック、必殺スキル発動
                if (time > longPressSeconds) return;
                // Taps held over one second return just above, so a long press never also counts
                // as a click. Tapping a slot whose special skill is Set cancels it through the
                // footer, if the special skill UI is enabled and the footer's holder check passes.
                if (specialSkillState == BattleSlotSpecialSkillState.Set)
                {
                    if (Singleton<BattleUIManager>.Instance.IsUIDisabled(BattleUIManager.UISystemType.SPECIAL_SKILL)) return;
                    if (!Singleton<BattleUIManager>.Instance.FooterModule.CheckSetHolderCard()) return;
                    Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.SpecialSkillCancel);
                    Singleton<BattleUIManager>.Instance.FooterModule.UnsetSlotCardHolder(this.index);
                }
                else
                {
                    // The click is dropped only when both summon and boost are disabled; either
                    // one enabled lets it through.
                    if (Singleton<BattleUIManager>.Instance.IsUIDisabled(BattleUIManager.UISystemType.SUMMON) && Singleton<BattleUIManager>.Instance.IsUIDisabled(BattleUIManager.UISystemType.BOOST)) return;
                    Singleton<BattleUIManager>.Instance.FooterModule.ClickDeckCard(this.index);
                }
            }
            else
            {
                // スワイプ判定
                var swipePos = data.position - data.pressPosition;
                // 上下方向のスワイプか算出
                var angle = Vector2.Angle(Vector2.up, swipePos);
                // The angle is 0 for straight up and 180 for straight down; with the defaults, 135
                // or more counts as down, 45 or less as up, and swipes in between do nothing.
                var dragVec = swipePos.magnitude / time;
                if (dragVec >= thresholdSwipe)
                {
                    // ドラッグ
                    if (angle >= rangeAngleDown)
                    {
                        // 下方向
                        if (specialSkillState != BattleSlotSpecialSkillState.Setup
                            && specialSkillState != BattleSlotSpecialSkillState.Possible)
                        {
                            return;
                        }
                        if (Singleton<BattleUIManager>.Instance.IsUIDisabled(BattleUIManager.UISystemType.SPECIAL_SKILL)) return;
                        if (!Singleton<BattleUIManager>.Instance.FooterModule.CheckSetHolderCard()) return;
                        // The footer is prepared before the slot switches to Set.
                        Singleton<BattleUIManager>.Instance.FooterModule.PrepareSpecialSkill();
                        // 選択中
                        SetBattleSlotState(BattleSlotSpecialSkillState.Set);

                        // Passes the slot's sprite, HP image, gauge background, cost text, index
                        // and world position to the footer's holder.
                        var holderData = new HolderCardData(riderImage.sprite, hpGaugeImage, gaugeBgImage.sprite, costText.numberText, this.index, gameObject.transform.position);
                        Singleton<BattleUIManager>.Instance.FooterModule.SetSlotCardHolder(holderData);
                    }
                    else if (angle <= rangeAngleUp)
                    {
                        // 上方向
                        if (secondarySkillState != BattleSlotSecondarySkillState.Setup
                            && secondarySkillState != BattleSlotSecondarySkillState.Possible)
                        {
                            return;
                        }
                        if (Singleton<BattleUIManager>.Instance.IsUIDisabled(BattleUIManager.UISystemType.SECONDARY_SKILL)) return;
                        // Launch plays the logo effect, then the footer hears of the swipe; a
                        // running long press then sees the cleared handle and, as the state is no
                        // longer Setup, leaves it at Launch.
                        SetBattleSlotState(BattleSlotSecondarySkillState.Launch);
                        Singleton<BattleUIManager>.Instance.FooterModule.UpSwipeDeckCard(this.index);
                    }
                }
            }
        }

        void OnDestroy()
        {
            // インスタンス削除に分かりにくいので、明示的にNULLを渡す
            cardAnim = null;
            lineEffect = null;
            levelupEffect = null;
            riderImage = null;
            hpGaugeImage = null;
            gaugeBgImage = null;
            costText = null;
            cancelText = null;
            comboUIController = null;
            animationSync = null;
            ssLogoEffect = null;
        }

        #endregion

        #region Debug
        public void SwipeDown()
        {
            // Simulates a downward swipe: 64 pixels straight down gives angle 180. Setting
            // dragTime back 1/thresholdSwipe seconds (0.01 s at the default) gives 64 / 0.01 =
            // 6400 px/s, far over the threshold. It counts as a swipe only while 64 exceeds the
            // scaled click range, that is, with Screen.dpi below 960.
            var pointer = new PointerEventData(EventSystem.current);
            pointer.pressPosition = Vector2.zero;
            pointer.position = new Vector2(0, -64); //必殺を発動する為に下方向に移動させる
            OnPointerDown(pointer);
            dragTime = Time.time - 1f / thresholdSwipe; //必殺を発動する為にスワイプの速度を揃える
            OnPointerUp(pointer);
        }

        public void Click()
        {
            // Press and release at the same point within one call, so distance 0 counts as a click
            // and the elapsed time of 0 is under the one-second cutoff.
            var pointer = new PointerEventData(EventSystem.current);
            pointer.pressPosition = Vector2.zero;
            pointer.position = Vector2.zero; //Click判定をする為に移動させずに使用する
            OnPointerDown(pointer);
            OnPointerUp(pointer);
        }
        #endregion
    }
}

/*
 * Drives a unit's Animator through an AnimationController added to the given object. It turns a
 * requested AnimationType into trigger, "_bool" flag and "speed" float writes, and reports
 * progress back through a per-request callback. SetAnimation clears earlier flags, cancels the
 * pending request and records a new Execute. The controller's state events then arrive at
 * OnAnimationState, which matches the entered or finished state name against that request and
 * fires Start or End. lastStateInfo is shared by both paths and lets a request for the state
 * already playing report Start at once.
 */
using System;
using App;
using BattleScene.Logic;
using UnityEngine;

namespace BattleScene.UI
{
    /// <summary>
    /// AnimatorControllerのトリガーとフラグでアニメーションを制御するユニット制御クラス。
    /// </summary>
    public class BattleModelForEffectAnim
    {
        public enum AnimationType
        {
            Idle,
            Move,
            StepBack,
            Attack1,
            Attack2,
            Attack3,
            Special,
            Damage,
            Critical,
            Defence,
            Pose,
            Defeat,
            Stun,
            Combo,
        }

        private readonly GameObject viewObj;
        private readonly AnimationController animationController;
        private int animationCode = 0;
        private AnimatorStateInfo lastStateInfo;

        /// <summary>
        /// Pairs one requested animation with its callback. After a Cancel or End notification the
        /// callback is dropped, so a request reports at most one terminal event and later Notify
        /// calls do nothing.
        /// </summary>
        private class Execute
        {
            public Execute(AnimationType state, OnAnimCallback action)
            {
                this.State = state;
                this.Action = action;
            }

            public AnimationType State { get; private set; }
            public OnAnimCallback Action { get; private set; }

            public void Notify(AnimationEventType type, float length = 0)
            {
                if (Action != null)
                {
                    this.Action(State, type, length);
                    if (type == AnimationEventType.Cancel || type == AnimationEventType.End)
                    {
                        Action = null;
                    }
                }
            }
        }
        /// <summary>
        /// The single outstanding request. It is null when none is pending, or once the request has
        /// ended or been cancelled.
        /// </summary>
        private Execute execute;

        /// <summary>
        /// Indexed by the integer value of AnimationType, so entries must stay in the same order as
        /// the enum. Each name serves as a state name, a trigger name and, with boolPostfix, a bool
        /// parameter name.
        /// </summary>
        private static string[] AnimationName = 
        {
            "idling",
            "move",
            "stepBack",
            "attack_1",
            "attack_2",
            "attack_3",
            "specialAttack",
            "damage",
            "criticalDamage",
            "defence",
            "pose",
            "defeat",
            "stun",
            "combo",
        };

        private const string boolPostfix = "_bool";

        public enum AnimationEventType
        {
            Start,
            End,
            Cancel,
        }
        public delegate void OnAnimCallback(AnimationType type, AnimationEventType eventType, float length);

        /// <summary>
        /// isScale true switches the Animator to Normal update mode, so it follows scaled time.
        /// Construction ends with an Idle request that has no callback.
        /// </summary>
        public BattleModelForEffectAnim(GameObject obj, bool isScale)
        {
            this.viewObj = obj;
            animationController = viewObj.AddComponent<AnimationController>();
            if(isScale)
            {
                viewObj.GetComponent<Animator>().updateMode = AnimatorUpdateMode.Normal;
            }

            BattleResourceManager.AddRemoveComponents(viewObj, animationController);
            animationController.AnimationCallback = OnAnimationState;
            SetAnimation(AnimationType.Idle, null);
        }

        /// <summary>
        /// Only detaches the state callback, so no further notifications reach this object; it
        /// always returns true.
        /// </summary>
        public bool Destory()
        {
            if (animationController != null)
            {
                animationController.AnimationCallback = null;
            }
            return true;
        }

        /// <summary>
        /// Set Animationかと思わせて、 Trigger　をセットするだけです。実際のアニメーション遷移アニメーションはStateMachineのノードごとの条件で走ります。
        /// </summary>
        public void SetAnimation(AnimationType type, OnAnimCallback action)
        {
            PrepareAnimationState();
            if (execute != null)
            {
                // The field is cleared before notifying, so a callback that itself calls
                // SetAnimation does not find this request still pending.
                var ex = execute;
                execute = null;
                ex.Notify(AnimationEventType.Cancel);
            }

            execute = new Execute(type, action);
            int code = (int)type;

            // lastStateInfoのラストステートName と今から set を実行しようとしている type の name が一緒ならば、
            // OnAnimationState の呼ばれ方が変わり、 idle の終了待ち中にdamageセットとかされてももう遅いので、ここで回避します。
            if (lastStateInfo.IsName(AnimationName[code]))
            {
                // Example: an Idle request while idling is already current fires Start at once
                // with that state's length, because no new Start event would arrive for it.
                OnAnimationState(lastStateInfo, AnimationController.AnimationEventType.Start, lastStateInfo.length);
            }

            animationCode = code;
            // Idle clears the speed float and move flag and fires the idling trigger through
            // SetMoveAnime. Move sets speed to 1 and the move flag. Every other type fires its own
            // trigger and sets its own flag.
            if (code == (int)AnimationType.Idle)
            {
                SetMoveAnime(false);
            }
            else if (code == (int)AnimationType.Move)
            {
                SetMoveAnime(true);
            }
            else
            {
                animationController.SetTrigger(AnimationName[code]);
                animationController.SetBool(AnimationName[code] + boolPostfix, true);
            }
        }

        /// <summary>
        /// Plays the named state directly, bypassing triggers and flags and leaving the pending
        /// request and its callback untouched.
        /// </summary>
        public void ForcingSetAnimation(AnimationType type)
        {
            animationController.Play(AnimationName[(int)type]);
        }

        public void SetSpeed(float speed)
        {
            if(animationController != null)
            {
                animationController.SetPlaySpeed(speed);
            }
        }

        /// <summary>
        /// Runs before each request so that flags left by the previous request cannot pull the
        /// state machine elsewhere.
        /// </summary>
        private void PrepareAnimationState()
        {
            animationController.SetFloat("speed", 0);
            ResetTriggerAndFlags();
        }

        /// <summary>
        /// Clears every flag except idling_bool and resets every trigger except move; this class
        /// sets neither of those two.
        /// </summary>
        private void ResetTriggerAndFlags()
        {
            for (int i = 0; i < AnimationName.Length; ++i)
            {
                if (i != (int)AnimationType.Idle)
                {
                    animationController.SetBool(AnimationName[i] + boolPostfix, false);
                }
                if (i != (int)AnimationType.Move)
                {
                    animationController.ResetTrigger(AnimationName[i]);
                }
            }
        }

        /// <summary>
        /// When movement is turned off, it fires the trigger for animationCode, which SetAnimation
        /// has just set to Idle, so this sends the idling trigger.
        /// </summary>
        private void SetMoveAnime(bool onoff)
        {
            animationController.SetFloat("speed", onoff ? 1 : 0);
            animationController.SetBool(AnimationName[(int)AnimationType.Move] + boolPostfix, onoff);
            if (!onoff)
            {
                animationController.SetTrigger(AnimationName[animationCode]);
            }
        }

        /// <summary>
        /// Start events update lastStateInfo for any state, but only a state whose name matches the
        /// pending request notifies it. A matching Start also clears triggers and flags so the
        /// request does not fire again. A matching End clears the request before notifying End.
        /// </summary>
        private void OnAnimationState(AnimatorStateInfo stateInfo, AnimationController.AnimationEventType eventType, float length)
        {
            switch (eventType)
            {
                case AnimationController.AnimationEventType.Start:
                    lastStateInfo = stateInfo;
                    if (execute != null && stateInfo.IsName(AnimationName[(int)execute.State]))
                    {
                        ResetTriggerAndFlags();
                        execute.Notify(AnimationEventType.Start, stateInfo.length);
                    }
                    break;
                case AnimationController.AnimationEventType.End:
                    if (execute != null && stateInfo.IsName(AnimationName[(int)execute.State]))
                    {
                        var ex = execute;
                        execute = null;
                        ex.Notify(AnimationEventType.End);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The clip is fetched from the battle's loaded assets by id and replaces the clip of the
        /// combo state, so a later Combo request plays it.
        /// </summary>
        public void ReplacementComboAnimation(string clipId)
        {
            BattleLoadedAssets assets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
            AnimationClip clip = assets.GetAnimationClip(clipId);
            BattleAssert.UnexpectedCheck<AnimationClip>(clip);

            animationController.ReplacementAnimationClip(AnimationName[(int)AnimationType.Combo], clip);
        }

        public void SetAlwaysAnimate()
        {
            Animator animator = viewObj.GetComponent<Animator>();
            // AlwaysAnimate keeps the Animator updating even when the object is not visible, so
            // state events keep arriving while it is off screen.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }
    }
}

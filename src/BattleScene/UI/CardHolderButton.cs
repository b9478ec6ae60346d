/*
 * Drives a card holder through a state machine in which each state plays a SpriteStudio animation,
 * and lets an upward swipe launch the cards held in it. SetCardHolderState ignores a repeat of the
 * current state and picks the animation to play. PlaySSAnimation keeps at most one pending
 * completion callback, which chains a follow-up animation or state. A swipe launches only while
 * the state is CardSet, no launch is running and at least one card is held. The launch finishes by
 * passing the held card indexes to the footer module, and isLaunching blocks a second launch until
 * that callback or CancelSpecialSkill clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BattleScene.Logic;
using UI.Parts.Common;

namespace BattleScene.UI
{
    public class CardHolderButton : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Init is the default value of holderState, so the first SetCardHolderState(Init) returns
        /// early and plays nothing.
        /// </summary>
        public enum CardHolderState
        {
            Init,
            Empty,
            Low,
            Middle,
            High,
            Wait,
            Ready,
            Push,
            CardSet,
            Launch,
        };

        /// <summary>
        /// Each value is cast to int and used as the animation index passed to AnimationPlay, so
        /// the order of these members matters.
        /// </summary>
        private enum CardHolderSSType
        {
            In,
            Invo,
            LevelLow,
            LevelMiddle,
            LevelHigh,
            Off,
            Push,
            PushLoop,
            PushNon,
            Ready,
            ReadyLoop,
            Wait,
        };

        private Script_SpriteStudio_Root ssCardHolder;

        [SerializeField]
        private GameObject background;

        /// <summary>
        /// The single pending end-of-animation callback; it is invoked with true when the animation
        /// ends and with false when another animation replaces it.
        /// </summary>
        private Action<bool> OnEndAnimationCallback;

        /// <summary>
        /// Allowed range for the angle between the swipe and straight up, in degrees. Vector2.Angle
        /// returns 0 to 180, so the negative lower bound never applies, and the default accepts up
        /// to 45 degrees to either side.
        /// </summary>
        [SerializeField]
        private Vector2 rangeAngleUp = new Vector2(-45.0f, 45.0f);
        /// <summary>
        /// Minimum swipe speed, in screen pixels per second, for a drag to count as a swipe.
        /// </summary>
        [SerializeField]
        private float thresholdSwipe = 100.0f;

        private CardHolderState holderState;
        private List<BattleHolderCard> cards = new List<BattleHolderCard>();
        private float dragTime = 0.0f;
        private bool isLaunching = false;

        private void Start ()
        {
            var ssAttachController = this.gameObject.GetComponent<BattleSSAttachController>();
            this.ssCardHolder = ssAttachController.TargetSSRoot;
            this.ssCardHolder.HideSetForce (-1, false, false);

            // holderState starts as Init, so this transition to Empty is not skipped and the Off
            // animation plays.
            this.SetCardHolderState (CardHolderState.Empty);
        }

        public void OnBeginDrag (PointerEventData data)
        {
            this.dragTime = Time.time;
        }

        public void OnDrag (PointerEventData data)
        {
        }

        public void OnEndDrag (PointerEventData data)
        {
            // The swipe is measured from the press point to the release point, and the path in
            // between is ignored.
            var dragPos = data.position - data.pressPosition;
            var dragTime = Time.time - this.dragTime;
            var angle = Vector2.Angle(Vector2.up, dragPos);
            // For example, a drag of (30, 400) pixels over 0.2 s has a length of about 401, a
            // speed of about 2006 and an angle of about 4.3 degrees, so it counts as a swipe up
            // with the default settings.
            var speed = dragPos.magnitude / dragTime;

            if (this.thresholdSwipe <= speed && this.rangeAngleUp.x <= angle && angle <= this.rangeAngleUp.y) {
                OnSwipeUp ();
            }
        }

        private void OnSwipeUp ()
        {
			if (Singleton<BattleUIManager>.Instance.IsUIDisabled (BattleUIManager.UISystemType.SPECIAL_SKILL)) {
				return;
			}

            // A launch needs the CardSet state, which SetHolderCard reaches from Push.
            if (this.holderState != CardHolderState.CardSet) {
                return;
            }


            if (this.isLaunching) {
                return;
            }

            if (this.cards.Count == 0) {
                return;
            }

            // Set before the state change so that a second swipe is rejected while the launch
            // animation runs.
            this.isLaunching = true;

            this.SetCardHolderState (CardHolderState.Launch);
        }

        public void SetHolderCard (BattleHolderCard card)
        {
            // The first card added while in Push moves the holder to CardSet; the card is added in
            // any state.
            if (this.holderState == CardHolderState.Push) {
                this.SetCardHolderState (CardHolderState.CardSet);
            }

            this.cards.Add (card);
        }

        public bool UnsetHolderCard (int index)
        {
            BattleHolderCard target = null;
            // Removes only the first card whose index matches and destroys its GameObject; the
            // return value tells whether such a card was found.
            foreach (BattleHolderCard card in this.cards) {
                if (card.index == index) {
                    target = card;
                    break;
                }
            }

            if (target != null) {
                this.cards.Remove (target);
                GameObject.Destroy (target.gameObject);
                return true;
            }

            return false;
        }

        public void SetCardHolderState (CardHolderState state)
        {
            // Repeating the current state returns early, so its animation does not restart.
            if (this.holderState == state) {
                return;
            }

            switch (state) {
            case CardHolderState.Init:
                this.PlayInAnimation ();
                break;
            case CardHolderState.Empty:
                this.PlayEmptyAnimation ();
                break;
            case CardHolderState.Low:
                this.PlayLevelLowAnimation ();
                break;
            case CardHolderState.Middle:
                this.PlayLevelMiddleAnimation ();
                break;
            case CardHolderState.High:
                this.PlayLevelHighAnimation ();
                break;
            case CardHolderState.Wait:
                this.PlayWaitAnimation ();
                break;
            case CardHolderState.Ready:
                this.PlayReadyAnimation ();
                break;
            case CardHolderState.Push:
                this.PlayPushAnimation ();
                break;
            case CardHolderState.CardSet:
                this.PlayCardSetAnimation ();
                break;
            case CardHolderState.Launch:
                this.PlayLaunchAnimation ();
                break;
            default:
                break;
            }

            // The state is stored after the animation starts, so a synchronous callback from that
            // animation sees the previous state.
            this.holderState = state;
        }

        public CardHolderState GetCardHolderState ()
        {
            return this.holderState;
        }

        public int GetHolderCardCount ()
        {
            return this.cards.Count;
        }

        public List<int> GetHolderIndexList ()
        {
            var indexes = new List<int> ();
            this.cards.ForEach (delegate(BattleHolderCard card) {
                indexes.Add(card.index);
            });

            return indexes;
        }

        public void DestroyHolderCard ()
        {
            foreach (var card in this.cards) {
                GameObject.Destroy (card.gameObject);
            }

            this.cards.Clear ();
        }

        public void CancelSpecialSkill ()
        {
            // Playing PushNon also fires a pending launch callback with false, so
            // FinishLaunchAnimation does nothing; holderState stays Launch.
            this.PlaySSAnimation (CardHolderSSType.PushNon, true);
            this.isLaunching = false;
        }

        private void FinishLaunchAnimation (bool isSuccess)
        {
            if (isSuccess) {
                // The indexes are collected when the delayed callback runs, not when the launch
                // started, so cards added or removed during the 0.1 delay change the list sent to
                // the footer module.
                BattleManager.UnscaledTimeWaitCorutie (delegate {
                    var indexes = new List<int> ();
                    this.cards.ForEach (delegate(BattleHolderCard card) {
                        indexes.Add (card.index);
                    });

                    Singleton<BattleUIManager>.Instance.FooterModule.OnSwipeUpCardHolder (indexes.ToArray ());
                    // isLaunching stays true if the launch animation is replaced before it ends,
                    // until CancelSpecialSkill resets it.
                    this.isLaunching = false;
                }, 0.1f);
            }
        }

        /// <summary>
        /// Maps a rate to a gauge state in quarter steps: 0.6 gives Middle and 0.75 gives High.
        /// Anything outside [0, 1), including 1.0, negative values and NaN, gives Push.
        /// </summary>
        public CardHolderState ConvertRateToState (float rate)
        {
            if (0.0f <= rate && rate < 0.25f) {
                return CardHolderState.Empty;
            } else if (0.25f <= rate && rate < 0.5f) {
                return CardHolderState.Low;
            } else if (0.5f <= rate && rate < 0.75f) {
                return CardHolderState.Middle;
            } else if (0.75f <= rate && rate < 1.0f) {
                return CardHolderState.High;
            } else {
                return CardHolderState.Push;
            }
        }

        private void PlayInAnimation ()
        {
            this.PlaySSAnimation (CardHolderSSType.In, false, FinishInAnimation);
        }

        private void FinishInAnimation (bool isSuccess)
        {
            if (isSuccess) {
                // The In animation hands over to Empty only when it plays to its end.
                this.SetCardHolderState (CardHolderState.Empty);
            }
        }

        private void PlayLaunchAnimation ()
        {
            //SE
            if (Singleton<BattleSpecialSkillLauncher>.Instance.IsIncludeCombo ()) {
                Singleton<BattleResourceManager>.Instance.PlaySE (BattleResourceManager.SystemAndBattleCommonSEId.SpecialSkillLaunchCombo);
            } else {
                Singleton<BattleResourceManager>.Instance.PlaySE (BattleResourceManager.SystemAndBattleCommonSEId.SpecialSkillLaunch);
            }
            
            // The Invo animation ends in FinishLaunchAnimation, which reports the held cards.
            this.PlaySSAnimation (CardHolderSSType.Invo, false, FinishLaunchAnimation);
        }

        private void PlayLevelLowAnimation ()
        {
            this.PlaySSAnimation (CardHolderSSType.LevelLow, true);
        }

        private void PlayLevelMiddleAnimation ()
        {
            this.PlaySSAnimation (CardHolderSSType.LevelMiddle, true);
        }

        private void PlayLevelHighAnimation ()
        {
            this.PlaySSAnimation (CardHolderSSType.LevelHigh, true);
        }

        private void PlayEmptyAnimation ()
        {
            this.PlaySSAnimation (CardHolderSSType.Off, false);
        }

        private void PlayPushAnimation ()
        {
            // Push plays once, and PushNon then loops from its end callback; holderState stays
            // Push during both.
            this.PlaySSAnimation (CardHolderSSType.Push, false, PlayPushLoopAnimation);
        }

        private void PlayPushLoopAnimation (bool isSuccess)
        {
            if (isSuccess) {
                this.PlaySSAnimation (CardHolderSSType.PushNon, true);
            }
        }

        private void PlayCardSetAnimation ()
        {
            this.PlaySSAnimation (CardHolderSSType.PushLoop, true);
        }

        private void PlayReadyAnimation ()
        {
            // Ready plays once, and ReadyLoop then loops after it.
            this.PlaySSAnimation (CardHolderSSType.Ready, false, PlayReadyLoopAnimation);
        }

        private void PlayReadyLoopAnimation (bool isSuccess)
        {
            if (isSuccess) {
                this.PlaySSAnimation (CardHolderSSType.ReadyLoop, true);
            }
        }

        private void PlayWaitAnimation ()
        {
            this.PlaySSAnimation (CardHolderSSType.Wait, true);
        }

        private void PlaySSAnimation (CardHolderSSType type, bool isLoop, Action<bool> callback = null)
        {
            this.ssCardHolder.HideSetForce (-1, false, false);
            if (isLoop) {
                // isLoop selects a play count of 0 and otherwise 1; the other arguments are the
                // same for every animation.
                this.ssCardHolder.AnimationPlay ((int)type, 0, -1, 0.0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
            } else {
                this.ssCardHolder.AnimationPlay ((int)type, 1, -1, 0.0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
            }

            //驟榊・蜀榊・逕滉ｸｭ縺ｮ繧ｭ繝｣繝ｳ繧ｻ繝ｫ縺晉┌蜉ｹ縺ｫ縺ｪ繧九・縺ｧ谺｡縺ｸ
            if ( OnEndAnimationCallback != null ){
                OnEndAnimationCallback(false);
                OnEndAnimationCallback = null;
            }

            // FunctionPlayEnd is set only when a callback is given; if it stays set from earlier,
            // EndCallbackAnimation finds no pending callback and does nothing.
            if (callback != null) {
                this.ssCardHolder.FunctionPlayEnd = this.EndCallbackAnimation;
                this.OnEndAnimationCallback = callback;
            }
        }

        private bool EndCallbackAnimation (Script_SpriteStudio_Root root, GameObject ObjectControll)
        {
            // The end hook is cleared before the callback runs, so a callback that starts a new
            // animation with its own callback installs a fresh hook that is not wiped afterwards.
            root.FunctionPlayEnd = null;

            if( OnEndAnimationCallback != null ){
                this.OnEndAnimationCallback(true);
                OnEndAnimationCallback = null;
            }
 
            this.OnEndAnimationCallback = null;
            return true;
        }

        private void OnDestroy ()
        {
            this.ssCardHolder = null;
            this.background = null;
            this.OnEndAnimationCallback = null;
            this.cards.Clear ();
            this.cards = null;
        }
        
        /// <summary>
        /// Public entry point for a programmatic swipe; it goes through the same checks as a real
        /// gesture.
        /// </summary>
        public void SwipeUp ()
        {
            OnSwipeUp ();
        }
    }
}

/*
 * Drives the 3D carrier model that characters ride during battle. Callers set a goal with MoveTo
 * or SetPos, and Update walks the model toward it along x. Update triggers run, back or stop
 * animations, but the model only moves once the animator reports entering the matching state
 * through OnAnimationCallback. Create must run before any method that touches the view, and it
 * registers the carrier with the game-speed controller and background-change event. Destory
 * removes both registrations. The carrier also supplies screen anchors for damage numbers and
 * gauges, and swaps shaders for movie mode.
 */
using UnityEngine;
using App;
using BattleScene.Logic;
using static BattleScene.Logic.BattleResourceManager;

namespace BattleScene.UI
{
    public class BattleCarrier : UIBattleNumber.IUIBattleNumberTarget,
                                 UIBattleGauge.IUIBattleGaugeTarget,
                                 IBattleGameTimeScalable
    {
        /// <summary>
        /// Selects which point of the model a position refers to; Head and Tail sit one topOffset
        /// from the center in opposite x directions.
        /// </summary>
        public enum CarrierAlignment
        {
            Head,
            Center,
            Tail,
        }

        /// <summary>
        /// Values index CarrierAnimNames and CarrierForceAnimStateNames, so this order must match
        /// both arrays.
        /// </summary>
        private enum CarrierAnimation
        {
            Start,
            Back,
            Stop,
        }

        /// <summary>
        /// Set from animator state callbacks rather than from Update, so Update moves the model
        /// only after the matching animation has started.
        /// </summary>
        private enum MoveState
        {
            Stop,
            Start,
            Back,
        }

        private GameObject viewObj;
        public float Speed { get; set; }
        private ShaderManager shaderManager;

        /// <summary>
        /// Spawn position given to the constructor; Create places the view one topOffset away from
        /// it.
        /// </summary>
        private Vector3 modelPos;
        /// <summary>
        /// Goal position of the model's center, which Update moves toward; the view's own transform
        /// holds the current position.
        /// </summary>
        private Vector3 targetPos = Vector3.zero;

        /// <summary>
        /// Head offset along x; Tail uses its negation and Center uses zero.
        /// </summary>
        private static readonly Vector3 topOffset
                    = new Vector3(-3.9103448f, 0.0f, 0.0f);
        private static readonly Vector3 damageOffset
                    = new Vector3(3.35f, 0.86f, 0.04f);
        private static readonly Vector3 gaugeOffset
                    = new Vector3(3.35f, 1.6f, 0.04f);

        /// <summary>
        /// Trigger names used for normal, non-forced animation changes.
        /// </summary>
        private static readonly string[] CarrierAnimNames = new string[]
        {
            "idle_start",
            "idle_backstart",
            "stop",
        };

        /// <summary>
        /// Animator state names played directly on a forced change and matched in
        /// OnAnimationCallback to set moveState.
        /// </summary>
        private static readonly string[] CarrierForceAnimStateNames = new string[]
        {
            "run",
            "run_buck",
            "idle",
        };

        AnimationController animationController;
        /// <summary>
        /// Starts at Stop so an initial non-forced Stop request sets no trigger.
        /// </summary>
        private CarrierAnimation lastState = CarrierAnimation.Stop;

        private BattleGameTimeController timeController;

        private MoveState moveState;
        public BattleCarrier(Vector3 initPos)
        {
            modelPos = initPos;
            targetPos = initPos;
            Create();
        }

        /// <summary>
        /// Returns false without side effects when the view already exists or the carrier asset is
        /// missing.
        /// </summary>
        public bool Create()
        {
            if (viewObj != null)
            {
                return false;
            }

            var loadedAssets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
            var source = loadedAssets.GetCarrier();
            if (source == null)
            {
                Debug.LogError("Carrier model is not found.");
                return false;
            }
            viewObj = UnityEngine.Object.Instantiate(source);
            if (viewObj == null)
            {
                return false;
            }

            // Moves the whole hierarchy to the 3D battle layer so the battle camera renders it.
            BattleUIUtilitity.SetLayer(viewObj, LayerMask.NameToLayer(BattleManager.LayerMask3D), true);
            BattleUIUtilitity.DisableUnusedRendererProps(viewObj);

            viewObj.transform.position = Vector3.zero;
            viewObj.transform.position = modelPos + topOffset;
            viewObj.transform.rotation = Quaternion.Euler(0, 90.0f, 0);

            shaderManager = new ShaderManager(viewObj);
            shaderManager.ResetShader(ShaderType.NoLine);
            var anim = viewObj.GetComponent<AnimationController>();
            if (anim == null)
            {
                anim = viewObj.AddComponent<AnimationController>();
            }
            animationController = anim;
            // Animator state-start events feed moveState through this callback; without it Update
            // would never move the model.
            animationController.AnimationCallback = new AnimationController.OnAnimationCallback(OnAnimationCallback);
            // Matches the animation speed to the current game speed; later changes arrive through
            // OnSpeedChanged.
            float scale = Singleton<BattleGameTimeController>.Instance.GameSpeed;
            animationController.SetPlaySpeed(scale);

            timeController = Singleton<BattleGameTimeController>.Instance;
            timeController.AddScalableTarget(this);

            ApplyAmbientColor();
            // Subscribes to background changes so the ambient color follows the scene; Destory
            // unsubscribes.
            if (Singleton<BattleBG>.CachedInstance != null)
            {
                Singleton<BattleBG>.CachedInstance.OnBgChanged += OnUpdateBg;
            }

            return true;
        }

        void ApplyAmbientColor()
        {
            if ((viewObj != null) && (Singleton<BattleBG>.CachedInstance != null))
            {
                this.SetAmbientColor(Singleton<BattleBG>.CachedInstance.AmbientColor);
            }
        }

        void OnUpdateBg(string bgName, Color ambientColor)
        {
            this.SetAmbientColor(ambientColor);
        }

        void SetAmbientColor(Color ambientColor)
        {
            if (shaderManager != null)
            {
                shaderManager.SetAmbientColor(ambientColor);
            }
        }

        /// <summary>
        /// Teleports with no walk animation: the view is placed at pos plus the alignment offset,
        /// then Stop(false) copies that into targetPos. For example, SetPos(p, Head) puts the
        /// center at p + (-3.91, 0, 0), and GetPos(Head) then returns p again.
        /// </summary>
        public void SetPos(Vector3 pos, CarrierAlignment align = CarrierAlignment.Head)
        {
            Vector3 offset = Vector3.zero;
            switch (align)
            {
            case CarrierAlignment.Head:
                offset = topOffset;
                break;
            case CarrierAlignment.Tail:
                offset = -topOffset;
                break;
            case CarrierAlignment.Center:
                break;
            }
            viewObj.transform.position = pos + offset;
            Stop(false);
        }

        /// <summary>
        /// Reads the goal (targetPos), not the model's current position, so it reflects a pending
        /// MoveTo before the walk finishes.
        /// </summary>
        public Vector3 GetPos(CarrierAlignment align = CarrierAlignment.Center)
        {
            Vector3 offset = Vector3.zero;
            switch (align)
            {
            case CarrierAlignment.Head:
                offset = topOffset;
                break;
            case CarrierAlignment.Tail:
                offset = -topOffset;
                break;
            case CarrierAlignment.Center:
                break;
            }
            return targetPos - offset;
        }

        private void Move(Vector3 force)
        {
            targetPos += force;
        }

        /// <summary>
        /// Shifts the goal so that the given alignment point lands on pos; for example, MoveTo(p,
        /// Tail) sets targetPos to p + (3.91, 0, 0).
        /// </summary>
        public void MoveTo(Vector3 pos, CarrierAlignment align = CarrierAlignment.Head)
        {
            var subVector = pos - GetPos(align);
            Move(subVector);
        }

        /// <summary>
        /// toGoal true snaps the model onto the goal; false drops the goal and keeps the model
        /// where it stands. Either way the stop animation is forced.
        /// </summary>
        public void Stop(bool toGoal)
        {
            if (toGoal)
            {
                viewObj.transform.position = targetPos;
            }
            else
            {
                targetPos = viewObj.transform.position;
            }
            PlayAnim(CarrierAnimation.Stop, true);
        }

        /// <summary>
        /// Delays the stop trigger by one frame: it plays only on the second consecutive Update
        /// that finds the model already at its goal.
        /// </summary>
        bool isNeedStop = false;
        public void Update(float elapsedTime)
        {
            // A zero or near-zero step (such as a paused game) neither moves the model nor changes
            // animations.
            if (elapsedTime < Mathf.Epsilon)
            {
                return;
            }

            var sub = targetPos - viewObj.transform.position;
            bool isSame = Mathf.Abs(sub.magnitude) < Mathf.Epsilon;
            if (isSame)
            {
                if (isNeedStop)
                {
                    PlayAnim(CarrierAnimation.Stop, false);
                }
                else
                {
                    isNeedStop = true;
                }
            }
            else
            {
                isNeedStop = false;
                var velocity = sub;
                // Only x is rate-limited, and capped at the remaining distance so it never
                // overshoots. The velocity keeps sub's y and z, so those close in a single step.
                // For example, with sub = (10, 2, 0), Speed 4 and elapsedTime 0.5, distance =
                // min(10, 2) = 2, and the model moves by (2, 2, 0).
                float distance = Mathf.Min(Mathf.Abs(sub.x), Speed * elapsedTime);
                // The sign of the x gap picks the forward or backward run animation; PlayAnim sets
                // the trigger only when the requested animation changes.
                if (sub.x < 0.0f)
                {
                    PlayAnim(CarrierAnimation.Back, false);
                }
                else
                {
                    PlayAnim(CarrierAnimation.Start, false);
                }
                // Movement waits on the animator: in MoveState.Stop the model stays put even
                // though a run trigger was just set.
                switch (moveState)
                {
                case MoveState.Start:
                        velocity.x = distance;
                        viewObj.transform.position += velocity;
                        break;
                case MoveState.Back:
                        velocity.x = distance * -1.0f;
                        viewObj.transform.position += velocity;
                        break;
                case MoveState.Stop:
                        break;
                }
            }
        }

        public void OnAnimationCallback(AnimatorStateInfo stateInfo, AnimationController.AnimationEventType eventType, float length)
        {
            // Only state-start events matter; other event types leave moveState unchanged.
            if (eventType != AnimationController.AnimationEventType.Start)
            {
                return;
            }
            else
            {
                if (stateInfo.IsName(CarrierForceAnimStateNames[(int)CarrierAnimation.Stop]))
                {
                    moveState = MoveState.Stop;
                    return;
                }
                if (stateInfo.IsName(CarrierForceAnimStateNames[(int)CarrierAnimation.Start]))
                {
                    moveState = MoveState.Start;
                    return;
                }
                if (stateInfo.IsName(CarrierForceAnimStateNames[(int)CarrierAnimation.Back]))
                {
                    moveState = MoveState.Back;
                    return;
                }
            }
        }

        public void AddChild(Transform child, bool worldPositionStays)
        {
            child.SetParent(viewObj.transform, worldPositionStays);
        }

        public void SetMovieMode(bool bEnable)
        {
            if (bEnable)
            {
                SetShader(ShaderType.Line);
            }
            else
            {
                SetShader(ShaderType.NoLine);
            }
        }

        void SetShader(ShaderType type)
        {
            if (shaderManager != null)
            {
                shaderManager.SetShader(type, true);
            }

            ApplyAmbientColor();
        }

        /// <summary>
        /// The shader manager is reset even when the view was never created; every other cleanup
        /// step requires a live view.
        /// </summary>
        public void Destory()
        {
            if (shaderManager != null)
            {
                shaderManager.Reset();
                shaderManager = null;
            }

            if (viewObj == null)
            {
                return;
            }

            if (timeController != null)
            {
                timeController.RemoveScalableTarget(this);
                timeController = null;
            }

            if (animationController != null)
            {
                animationController.AnimationCallback = null;
            }

            if (Singleton<BattleBG>.CachedInstance != null)
            {
                Singleton<BattleBG>.CachedInstance.OnBgChanged -= OnUpdateBg;
            }

            UnityEngine.Object.Destroy(viewObj);
            viewObj = null;
        }

        public bool IsEnabled()
        {
            return viewObj != null;
        }

        #region IUIBattleNumberTarget

        /// <summary>
        /// World anchor for floating damage numbers, offset from the model's center.
        /// </summary>
        public Vector3 GetNumberDisplayPos()
        {
            return viewObj.transform.position + damageOffset;
        }

        #endregion

        #region IUIBattleGaugeTarget

        /// <summary>
        /// World anchor for the gauge, placed higher than the damage anchor by 0.74 in y.
        /// </summary>
        public Vector3 GetGaugeDisplayPos()
        {
            return viewObj.transform.position + gaugeOffset;
        }

        #endregion

        #region IBattleGameTimeScalable

        /// <summary>
        /// Keeps animation playback in step with the battle speed setting; movement speed itself
        /// comes from Update's elapsedTime.
        /// </summary>
        public void OnSpeedChanged(BattleGameTimeController.GameSpeedType type, float gameSpeedScale)
        {
            if (animationController != null)
            {
                animationController.SetPlaySpeed(gameSpeedScale);
            }
        }

        #endregion

        public void AddViewObjToRiderAppear(ref BattleEffect.RiderAppearSettings setting)
        {
            setting.SetBattleCarrier(viewObj);
        }

        private void PlayAnim(CarrierAnimation anim, bool bForce = false)
        {
            // A forced change clears every pending trigger first, so a queued transition cannot
            // override the state played directly.
            if (bForce)
            {
                foreach (var curAnim in CarrierAnimNames)
                {
                    animationController.ResetTrigger(curAnim);
                }
                animationController.Play(CarrierForceAnimStateNames[(int)anim]);
            }
            else
            {
                if (anim != lastState)
                {
                    animationController.SetTrigger(CarrierAnimNames[(int)anim]);
                }
            }
            // Recorded even on forced plays, so a later non-forced request for the same animation
            // sets no trigger.
            lastState = anim;
        }

    }
}

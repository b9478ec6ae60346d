/*
 * Keeps the battle speed setting, turns it into a speed multiplier and Unity's Time.timeScale, and
 * tells registered IBattleGameTimeScalable targets when it changes. Awake restores the saved
 * speed, accepting only Normal, Faster or Fastest, and Initalize forces Normal during the
 * tutorial. SwitchSpeed cycles the three player speeds and records the choice in _lastSpeedType;
 * RevertSwitchedSpeed sets SpeedType back to that choice, for example after Slow, Stop or UIStop
 * was set directly. BattleWaitForSecond is a coroutine wait that counts down with this
 * controller's elapsed-time helpers. OnDestroy resets timeScale to 1.
 */
namespace BattleScene.Logic
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// BattleSceneにおいて機能する拡張された時間を管理するクラス
    /// シーンごとに時間を変化させ、変化した時間にあった機能を提供する。
    /// </summary>
    public class BattleGameTimeController : Singleton<BattleGameTimeController>
    {
        public enum GameSpeedType
        {
            Normal = 0,
            Faster,
            Fastest,
            // 以下はバトルの速度操作ができるものではない
            Slow,
            Stop,
            UIStop,
        }

        /// <summary>
        /// Indexed by (int)GameSpeedType, so its order must match the enum: Normal 1.0, Faster 1.5,
        /// Fastest 2.0, Slow 0.3, Stop 0.0, UIStop 1.0.
        /// </summary>
        private static readonly float[] GameSpeedDefs = { 1.0f, 1.5f, 2.0f, 0.3f, 0.0f, 1.0f };

        [SerializeField]
        private GameSpeedType _speedType = GameSpeedType.Normal;
        /// <summary>
        /// Speed chosen in Awake, Initalize or SwitchSpeed. Setting SpeedType directly leaves it
        /// unchanged, so RevertSwitchedSpeed can return to it.
        /// </summary>
        [SerializeField]
        private GameSpeedType _lastSpeedType = GameSpeedType.Normal;


        /// <summary>
        /// Multiplier for the current SpeedType. For Stop it is 0 even though Time.timeScale stays
        /// 1.0.
        /// </summary>
        public float GameSpeed { get; private set; }

        public bool IsGameStop
        {
            // UIStop counts as stopped here, although its multiplier and timeScale are 1.0.
            get { return SpeedType == GameSpeedType.Stop || SpeedType == GameSpeedType.UIStop; }
        }

        public bool IsUIStop
        {
            get { return SpeedType == GameSpeedType.UIStop; }
        }

        public GameSpeedType SpeedType
        {
            get
            {
                return this._speedType;
            }

            set
            {
                // isSame is read before the assignment, so listeners hear only real changes, while
                // timeScale is reapplied on every set.
                var isSame = _speedType == value;
                _speedType = value;
                GameSpeed = GameSpeedDefs[(int)value];

                // ゲーム中の場合は必ず通常速度の1.0に設定し、不正進行を防止する
                if(_speedType == GameSpeedType.Stop)
                {
                    // Stop leaves Unity time running at 1.0, so the stop is seen only through
                    // GameSpeed, IsGameStop and ElapsedTime.
                    Time.timeScale = GameSpeedDefs[(int)GameSpeedType.Normal];
                }
                else
                {
                    Time.timeScale = this.GameSpeed;
                }

                if (!isSame)
                {
                    foreach (var i in this.scalableList)
                    {
                        i.OnSpeedChanged(value, GameSpeed);
                    }
                }
            }
        }

        /// <summary>
        /// 1.0以外での時間経過による演出を調整するためのWaitForSecond。
        /// 機能しないパターンで使用した際は機能制限。UIStopでは効果的。
        /// </summary>
        public class BattleWaitForSecond : CustomYieldInstruction
        {
            public enum Type
            {
                Scaled,
                UnScaled,
                GameSpeed,
            }

            float waitTime;
            readonly Type type;
            readonly BattleGameTimeController controller;

            public BattleWaitForSecond(float time, Type type)
            {
                waitTime = time;
                this.type = type;
                controller = BattleGameTimeController.Instance;
            }

            public override bool keepWaiting
            {
                get
                {
                    float d = 1.0f;
                    switch (this.type)
                    {
                        // A GameSpeed wait does not count down at all while Stop is set. Otherwise
                        // it counts Time.deltaTime, which already includes the speed's timeScale.
                        case Type.GameSpeed:
                            if (controller.SpeedType == GameSpeedType.Stop)
                            {
                                return true;
                            }
                            else
                            {
                                d = controller.ElapsedTime();
                            }
                            break;
                        case Type.Scaled:
                            d = Time.deltaTime;
                            break;
                        case Type.UnScaled:
                            // Counts real time, with spikes clamped by UnscaledElapsedTime.
                            d = controller.UnscaledElapsedTime();
                            break;
                        default:
                            break;
                    }

                    // For example, a 1 s Scaled wait at Fastest (timeScale 2.0) running at 60 real
                    // frames per second loses about 0.033 per frame and ends after about 0.5 real
                    // seconds.
                    waitTime -= d;
                    // Comparing with Epsilon ends the wait once the remainder is at or below zero,
                    // allowing for float rounding.
                    return waitTime > Mathf.Epsilon;
                }
            }
        }

        /// <summary>
        /// Targets told by the SpeedType setter about each speed change. It is emptied and set to
        /// null in OnDestroy.
        /// </summary>
        List<IBattleGameTimeScalable> scalableList = new List<IBattleGameTimeScalable>();

        /// <summary>
        /// 初期化。最終使用速度を保管しているシステムセーブデータから取得
        /// Awakeで処理
        /// </summary>
        private void Awake()
        {
            // 保存された速度設定を取得
            var speed = Singleton<BattleSaveDataController>.Instance.GetBattleConfigSpeed();
            var speedType = (GameSpeedType)(speed);
            
            // Any other saved value, such as 4 (Stop), falls back to Normal, so a battle never
            // starts slowed or stopped.
            if(speedType != GameSpeedType.Normal && speedType != GameSpeedType.Faster && speedType != GameSpeedType.Fastest)
            {
                Debug.LogWarning("Detects an illigal speed type [" + speedType + "]");
                speedType = GameSpeedType.Normal;
            }

            // Going through the property also applies timeScale and notifies any targets already
            // registered.
            this.SpeedType = speedType;
            this._lastSpeedType = speedType;
        }

        public void Initalize()
        {
            // チュートリアル中はスピードを通常に限定
            // 他にチュートリアル中の切り替え方式を利用していないので、ここでチュートリアルの有無を確認
            if (BattleTutorialManager.IsInTutorial())
            {
                this.SpeedType = GameSpeedType.Normal;
                this._lastSpeedType = this.SpeedType;
            }
        }

        /// <summary>
        /// 速度変更の通知対象を追加する。
        /// </summary>
        public void AddScalableTarget(IBattleGameTimeScalable scalable)
        {
            this.scalableList.Add(scalable);

            // 追加時に現在のスピードを入れ込む（初期化的な意味）
            scalable.OnSpeedChanged(this.SpeedType, this.GameSpeed);
        }

        public void RemoveScalableTarget(IBattleGameTimeScalable scalable)
        {
            this.scalableList.Remove(scalable);
        }

        public GameSpeedType SwitchSpeed()
        {
            // Slow, Stop and UIStop are left as they are, but _lastSpeedType is still overwritten
            // with that current speed below.
            switch (this.SpeedType)
            {
                case GameSpeedType.Normal:
                    this.SpeedType = GameSpeedType.Faster;
                    break;
                case GameSpeedType.Faster:
                    this.SpeedType = GameSpeedType.Fastest;
                    break;
                case GameSpeedType.Fastest:
                    this.SpeedType = GameSpeedType.Normal;
                    break;
            }
            _lastSpeedType = SpeedType;

            return this.SpeedType;
        }

        /// <summary>
        /// 速度を前の速度に戻す
        /// </summary>
        public GameSpeedType RevertSwitchedSpeed()
        {
            this.SpeedType = _lastSpeedType;
            return this.SpeedType;
        }

        public GameSpeedType GetLastSpeedType()
        {
            return _lastSpeedType;
        }

        private void OnDestroy()
        {
            // 念のため元に戻しておく
            Time.timeScale = BattleGameTimeController.GameSpeedDefs[(int)GameSpeedType.Normal];
            scalableList.Clear();
            scalableList = null;
        }

        public float ElapsedTime()
        {
            // Returns 0 while stopped, because Stop keeps timeScale at 1.0 and deltaTime still
            // advances.
            return (this._speedType == GameSpeedType.Stop) ? 0.0f : Time.deltaTime;
        }

        public float UnscaledElapsedTime()
        {
            // 複数画面に跨いでゲームを動かした場合など、一瞬にdeltaTimeに大きい値を記録することがある
            // 上限を決める
            var unscaled = Time.unscaledDeltaTime;
            // limit is the real frame time implied by deltaTime. For example, deltaTime 0.033 at
            // timeScale 2.0 gives limit 0.0167, so an unscaled delta above 0.05 is replaced by
            // 0.0167.
            var limit = Time.deltaTime / Time.timeScale;
            if (unscaled > limit * 3)
            {
                return limit;
            }
            return unscaled;
        }
    }
}

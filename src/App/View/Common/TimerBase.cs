/*
 * Counts down a Timer model and drives a label through subclass hooks. One of the Initialize
 * overloads sets up or reuses the Timer, and Play starts it and launches the UpdateRoutine
 * coroutine. That coroutine calls UpdateTimer whenever the remaining time changes, and once the
 * Timer reports finished it calls UpdateTimer a last time, then FinishTimer and the completion
 * callback. The isPlaying flag is shared by Play, the Stop methods and the coroutine, and OnEnable
 * and OnDisable restart or halt the coroutine while it stays set.
 */
using UnityEngine;
using System.Collections;
using System;
using App.Util;
using UnityEngine.UI;

namespace App.View.Common
{
    public abstract class TimerBase : MonoBehaviour
    {
        /// <summary>
        /// Label that subclasses write the formatted remaining time into.
        /// </summary>
        [SerializeField]
        protected Text label;

        /// <summary>
        /// Seconds used by Start when playAtStart is set; zero or less means no automatic start.
        /// </summary>
        [SerializeField]
        private int time;

        [SerializeField]
        private bool playAtStart;

        /// <summary>
        /// 時間管理
        /// </summary>
        private Timer timer;

        /// <summary>
        /// タイマー終了時のCallback
        /// </summary>
        private Action onCompleteCallback;

        /// <summary>
        /// 再生中か
        /// </summary>
        private bool isPlaying;

        /// <summary>
        /// タイマー表示更新処理
        /// </summary>
        /// <param name="timer">対象となるタイマーModel</param>
        protected abstract void UpdateTimer(Timer timer);

        /// <summary>
        /// タイマー終了時の処理
        /// </summary>
        protected abstract void FinishTimer();

        /// <summary>
        /// Adopts the given Timer as is; the other overloads reuse the current Timer and create one
        /// only when none has been assigned yet.
        /// </summary>
        public void Initialize(Timer timer)
        {
            this.timer = timer;
        }

        public void Initialize(int time)
        {
            if (this.timer == null)
            {
                this.timer = new Timer();
            }
            this.timer.Initialize(time);
        }

        public void Initialize(int time, int remainTime)
        {
            if (this.timer == null)
            {
                this.timer = new Timer();
            }
            this.timer.Initialize(time, remainTime);
        }

        public void Initialize(System.DateTime date, int time)
        {
            if (this.timer == null)
            {
                this.timer = new Timer();
            }
            this.timer.Initialize(date, time);
        }

        /// <summary>
        /// タイマー取得
        /// </summary>
        /// <returns></returns>
        public Timer Timer()
        {
            return timer;
        }

        /// <summary>
        /// タイマー終了しているか
        /// </summary>
        /// <returns></returns>
        public bool IsFinished()
        {
            // A missing Timer counts as finished, so this can be polled before any Initialize
            // call.
            return timer == null || timer.isFinished;
        }

        /// <summary>
        /// プレイしているか
        /// </summary>
        /// <returns></returns>
        public bool IsPlaying()
        {
            return isPlaying;
        }

        /// <summary>
        /// 時間計測開始(CallbackなしのPlayみたいにするとき)
        /// </summary>
        public void Play()
        {
            // Needs a Timer from Initialize first, because timer.Start is called without a null
            // check; a call while already playing is ignored, so it starts no second coroutine.
            if (!isPlaying)
            {
                isPlaying = true;
                timer.Start();
                // Started by name so that Stop and OnDisable can halt it with
                // StopCoroutine(string).
                StartCoroutine("UpdateRoutine");
            }
        }

        /// <summary>
        /// 時間参照開始
        /// </summary>
        /// <param name="onComplete">時間終了したらコールバックが呼ばれる</param>
        public void PlayCallback(Action onComplete)
        {
            // Stored before Play, so a call made while already playing still swaps the callback
            // without restarting the Timer.
            onCompleteCallback = onComplete;
            Play();
        }

        /// <summary>
        /// CallbackよびだしなしのStartみたいな。Coroutine()回すわけではないのでどっか毎フレーム常に回している処理（MonoBehaviorのUpdate)から呼び出さないとおかしくなる
        /// </summary>
        /// <param name="onComplete"></param>
        public void PlayCallbackSimple(Action onComplete)
        {
            onCompleteCallback = onComplete;
            // Starts the Timer but no coroutine, so this path reaches UpdateTimer, FinishTimer and
            // the callback only if OnEnable later starts UpdateRoutine.
            if (!isPlaying)
            {
                isPlaying = true;
                timer.Start();
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            isPlaying = false;
            onCompleteCallback = null;
            if (timer != null)
            {
                timer.Stop();
            }
            StopCoroutine("UpdateRoutine");
        }

        /// <summary>
        /// StopCoroutineを呼ばないだけで他はStopと同じ
        /// </summary>
        public void StopSimple()
        {
            // Leaves any running UpdateRoutine in place; with isPlaying false it keeps redrawing
            // until the Timer finishes, then skips FinishTimer and the callback.
            isPlaying = false;
            onCompleteCallback = null;
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// コールバック
        /// </summary>
        private void Callback()
        {
            if (onCompleteCallback != null)
            {
                onCompleteCallback();
            }
        }

        /// <summary>
        /// タイマー更新ループ
        /// </summary>
        /// <returns></returns>
        private IEnumerator UpdateRoutine()
        {
            // Seeded with -1 so the first pass redraws whenever remainTime differs from it; after
            // that the label is redrawn only when remainTime changes.
            int remain = -1;
            while (!timer.isFinished)
            {
                if (remain != timer.remainTime)
                {
                    UpdateTimer(timer);
                }
                remain = timer.remainTime;
                // Checks once per frame.
                yield return 0;
            }
            // Final redraw of the ending state, done even when a Stop method has cleared
            // isPlaying.
            UpdateTimer(timer);

            // isPlaying is false here after Stop or StopSimple, so FinishTimer and the callback
            // run only when the countdown ends on its own; the flag is cleared first so a Play
            // from inside the callback starts afresh.
            if (isPlaying)
            {
                isPlaying = false;
                FinishTimer();

                // なんらかの事情でStop()を起こされている場合はコールバックは行わない
                Callback();
            }
        }

        private void OnEnable()
        {
            // A restarted routine begins with remain at -1, so the label is redrawn at once after
            // re-enabling.
            if (IsPlaying())
            {
                StartCoroutine("UpdateRoutine");
            }
        }

        private void OnDisable()
        {
            if (IsPlaying())
            {
                // Halted here and started again in OnEnable as long as isPlaying stays true.
                StopCoroutine("UpdateRoutine");
            }
        }

        /// <summary>
        /// playAtStartが有効で時間が設定されていれば、開始時にタイマーを初期化して再生する
        /// </summary>
        void Start()
        {
            if (playAtStart && time > 0)
            {
                Initialize(time);
                Play();
            }
        }
    }
}

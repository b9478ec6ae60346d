/*
 * Routes battle events to registered listeners kept in two registries. Object-state callbacks are
 * kept per BattleObjectStateType, fire on every matching notification and are removed at once by
 * key. Condition callbacks are kept per BattleConditionType in a BattleConditionInfoList whose
 * value type (float for elapsed time, int for the rest) is fixed by the first registration. Each
 * notification compares the notified value with each registered threshold, and an entry whose test
 * passes fires once and is dropped. Condition additions and removals are queued and applied at the
 * start of that type's next notification, so listeners may register or unregister from inside a
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.Logic
{
    /**
     * バトルシーン内の特定の条件の通知先を管理するクラスです.
     * 以下の条件の登録/通知が可能です.
     *   時間経過(秒)
     *   ゴールラインを越えたタイミング
     *   ラウンドクリア
     *   バトルクリア(固定)
     *   バトルクリア
     */
    public class BattleConditionNotifier : Singleton<BattleConditionNotifier>
    {
        /// <summary>
        /// Each type gets its own callback list; the public Add and Notify methods below drive
        /// TimeElapsed with float values and every other type with int values.
        /// </summary>
        public enum BattleConditionType
        {
            TimeElapsed,
            GaolLineOver,
            RoundCleared,
            BattleClearFixed,
            BattleCleared,
        }

        /// <summary>
        /// Each test reads as the notified value against the registered one: Equal fires when they
        /// compare equal, More when the notified value is greater, Less when it is smaller, Above
        /// when it is greater or equal, Following when it is smaller or equal.
        /// </summary>
        public enum BattleConditionCompare
        {
            Equal,
            More,
            Less,
            Above,
            Following,
        }

        /**
         * 条件が成立した時に通知されます.
         */
        public delegate void BattleConditionCallback<T>(
            BattleConditionType type, T value) where T : IComparable<T>;

        /**
         * バトルオブジェクトのステータスの変化を通知されます.
         */
        public delegate void BattleObjectStateCallback(BattleObjectStateType type, BattleObject obj);

        public enum BattleObjectStateType
        {
            ObjectCreated,
            ObjectInitialized,
            ObjectDefeated,
            ObjectHpChanged,
        }

        /// <summary>
        /// Pairs a listener with the key used to find it on removal; keys are compared by
        /// reference.
        /// </summary>
        private class BattleObjectStateInfo
        {
            public BattleObjectStateCallback callback;
            public object key;

            public BattleObjectStateInfo(object key, BattleObjectStateCallback callback)
            {
                this.key = key;
                this.callback = callback;
            }
        }

        /// <summary>
        /// One registered condition: the threshold value, the comparison and the listener, tagged
        /// with an owner key.
        /// </summary>
        private class BattleConditionInfo<T> where T : IComparable<T>
        {
            private object key;
            private T value;
            private BattleConditionCallback<T> callback;
            private BattleConditionCompare compare;

            public BattleConditionInfo(object key, T value,
                BattleConditionCallback<T> callback, BattleConditionCompare compare)
            {
                this.key = key;
                this.value = value;
                this.callback = callback;
                this.compare = compare;
            }

            /// <summary>
            /// Runs the comparison with the stored threshold on the left, calls the listener only
            /// on success and reports whether it fired; the caller treats true as a reason to
            /// discard the entry.
            /// </summary>
            public bool Invoke(BattleConditionType type, T value)
            {
                switch (compare)
                {
                    case BattleConditionCompare.Equal:
                        if (this.value.CompareTo(value) == 0)
                        {
                            callback(type, value);
                            return true;
                        }
                        break;

                    case BattleConditionCompare.More:
                        // Example: threshold 10 and notified 10.5 give CompareTo < 0, so More
                        // fires; notified 10 does not.
                        if (this.value.CompareTo(value) < 0)
                        {
                            callback(type, value);
                            return true;
                        }
                        break;

                    case BattleConditionCompare.Less:
                        if (this.value.CompareTo(value) > 0)
                        {
                            callback(type, value);
                            return true;
                        }
                        break;

                    case BattleConditionCompare.Above:
                        if (this.value.CompareTo(value) == 0 ||
                            this.value.CompareTo(value) < 0)
                        {
                            callback(type, value);
                            return true;
                        }
                        break;

                    case BattleConditionCompare.Following:
                        if (this.value.CompareTo(value) == 0 ||
                            this.value.CompareTo(value) > 0)
                        {
                            callback(type, value);
                            return true;
                        }
                        break;

                }
                return false;
            }

            /// <summary>
            /// Plain reference comparison on object, so removal needs the very instance passed at
            /// registration; two separately boxed equal values do not match.
            /// </summary>
            public bool IsMatch(object key)
            {
                return this.key == key;
            }

            public override string ToString()
            {
                return "value " + value + ", compare " + compare + " :" + callback + string.Empty;
            }
        }

        /// <summary>
        /// Holds one condition type's entries; Add and Remove only queue requests, which Sync
        /// applies, so the live list is never changed while Notify is iterating it.
        /// </summary>
        private class BattleConditionInfoList<T> where T : IComparable<T>
        {
            private List<BattleConditionInfo<T>> callbacks;
            private List<BattleConditionInfo<T>> addRequests;
            private List<BattleConditionInfo<T>> removeRequests;
            private bool isExecuting;

            public BattleConditionInfoList()
            {
                callbacks = new List<BattleConditionInfo<T>>();
                addRequests = new List<BattleConditionInfo<T>>();
                removeRequests = new List<BattleConditionInfo<T>>();
            }

            public void Add(object key, T value,
                BattleConditionCallback<T> callback, BattleConditionCompare compare)
            {
                addRequests.Add(new BattleConditionInfo<T>(key, value, callback, compare));
            }

            /// <summary>
            /// Searches pending additions too, so an entry added and removed before the next Notify
            /// is discarded without ever firing.
            /// </summary>
            public void Remove(object key)
            {
                removeRequests.AddRange(callbacks.FindAll(obj => obj.IsMatch(key)));
                removeRequests.AddRange(addRequests.FindAll(obj => obj.IsMatch(key)));
            }

            /// <summary>
            /// Additions are merged before removals are applied; in the other order a queued
            /// removal of a still-pending addition would find nothing in callbacks and the entry
            /// would survive.
            /// </summary>
            private void Sync()
            {
                callbacks.AddRange(addRequests);
                addRequests.Clear();

                foreach (BattleConditionInfo<T> info in removeRequests)
                {
                    if (callbacks.Contains(info))
                    {
                        callbacks.Remove(info);
                    }
                }
                removeRequests.Clear();
            }

            /// <summary>
            /// A nested call is refused with an error log, so a listener that notifies the same
            /// list again is ignored rather than run inside this pass. Requests queued during this
            /// pass wait for the next Notify: entries added now are not tested this time, and
            /// entries removed now can still fire in this pass.
            /// </summary>
            public void Notify(BattleConditionType type, T value)
            {
                if (isExecuting)
                {
                    Debug.LogError("Notify is called recursively.");
                    return;
                }

                isExecuting = true;

                Sync();

                // Fired entries are collected and removed after the loop, because removing from
                // callbacks inside the foreach would make its enumerator throw.
                List<BattleConditionInfo<T>> executedInfos = new List<BattleConditionInfo<T>>(); 
                foreach (BattleConditionInfo<T> info in callbacks)
                {
                    if (info.Invoke(type, value))
                    {
                        //条件がfalseの場合は、今回は通知しない
                        executedInfos.Add(info);
                    }
                }

                //一回限りの通知を破棄
                if (executedInfos.Count > 0)
                {
                    foreach (BattleConditionInfo<T> info in executedInfos)
                    {
                        callbacks.Remove(info);
                    }
                }

                isExecuting = false;
            }
        }


        /// <summary>
        /// Created lazily by the first AddStateCallback, and null again after Release.
        /// </summary>
        private Dictionary<BattleObjectStateType, List<BattleObjectStateInfo>> stateCallbacks
            = null;
        /// <summary>
        /// Values are BattleConditionInfoList&lt;T&gt; held as object because each condition type
        /// may use a different T; readers recover the list with an as-cast.
        /// </summary>
        private Dictionary<BattleConditionType, object> conditionCallbacks
            = null;

        /// <summary>
        /// Finds or creates the list for the state type and appends to it. The same key and
        /// callback may be added more than once, and every copy fires. Always returns true.
        /// </summary>
        public bool AddStateCallback(object key, BattleObjectStateType type, BattleObjectStateCallback callback)
        {
            if (stateCallbacks == null)
            {
                stateCallbacks = new Dictionary<BattleObjectStateType, List<BattleObjectStateInfo>>();
            }
            List<BattleObjectStateInfo> infoList = null;
            if (!stateCallbacks.ContainsKey(type))
            {
                infoList = new List<BattleObjectStateInfo>();
                stateCallbacks.Add(type, infoList);
            }
            else
            {
                infoList = stateCallbacks[type];
            }
            infoList.Add(new BattleObjectStateInfo(key, callback));

            return true;
        }

        public void RemoveStateCallbacks(BattleObjectStateType type, object key)
        {
            if (stateCallbacks != null && stateCallbacks.ContainsKey(type))
            {
                List<BattleObjectStateInfo> infoList = stateCallbacks[type];
                // Unlike condition callbacks, this removal is immediate, so it must not run from
                // inside NotifyStateCallback for the same type.
                infoList.RemoveAll(obj => obj.key == key);
            }
        }

        public void NotifyStateCallback(BattleObjectStateType type, BattleObject obj)
        {
            if (stateCallbacks != null && stateCallbacks.ContainsKey(type))
            {
                // Iterates the live list, so a listener that adds or removes state callbacks of
                // this type here makes the enumerator throw InvalidOperationException. Entries
                // stay registered after firing.
                foreach (BattleObjectStateInfo stateInfo in stateCallbacks[type])
                {
                    stateInfo.callback(type, obj);
                }
            }
        }

        /// <summary>
        /// The first call for a type fixes its T; a later call with another T gets null from the
        /// as-cast, logs an error and returns false without registering.
        /// </summary>
        private bool AddConditionCallback<T>(object key, BattleConditionType type, T value,
            BattleConditionCompare compare, BattleConditionCallback<T> callback) where T : IComparable<T>
        {
            if (conditionCallbacks == null)
            {
                conditionCallbacks = new Dictionary<BattleConditionType, object>();
            }

            BattleConditionInfoList<T> infoList = null;
            if (!conditionCallbacks.ContainsKey(type))
            {
                infoList = new BattleConditionInfoList<T>();
                conditionCallbacks.Add(type, infoList);
            }
            else
            {
                infoList = conditionCallbacks[type] as BattleConditionInfoList<T>;
                if (infoList == null)
                {
                    Debug.LogError("infoList is not found.");
                }
            }

            if (infoList != null)
            {
                infoList.Add(key, value, callback, compare);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when no callback of that type was ever registered; a T that differs from
        /// the registered one logs an error and notifies nobody.
        /// </summary>
        private void NotifyConditionCallback<T>(BattleConditionType type, T value) where T : IComparable<T>
        {
            BattleConditionInfoList<T> infoList = null;
            if (conditionCallbacks != null && conditionCallbacks.ContainsKey(type))
            {
                infoList = conditionCallbacks[type] as BattleConditionInfoList<T>;
                if (infoList == null)
                {
                    Debug.LogError("infoList is not found.");
                }
            }

            if (infoList != null)
            {
                infoList.Notify(type, value);
            }
        }

        /// <summary>
        /// Only queues removal of every entry with this key; it takes effect at that type's next
        /// Notify.
        /// </summary>
        private void RemoveConditionCallbacks<T>(BattleConditionType type, object key) where T : IComparable<T>
        {
            BattleConditionInfoList<T> infoList = null;
            if (conditionCallbacks != null && conditionCallbacks.ContainsKey(type))
            {
                infoList = conditionCallbacks[type] as BattleConditionInfoList<T>;
                if (infoList == null)
                {
                    Debug.LogError("infoList is not found.");
                }
            }

            if (infoList != null)
            {
                infoList.Remove(key);
            }
        }

        /// <summary>
        /// Defaults to More, so with seconds 10 the listener ignores notified 9.9 and 10.0 and
        /// fires once on the first value above 10, such as 10.02.
        /// </summary>
        public bool AddTimeCallback(object key, float seconds,
                BattleConditionCallback<float> callback, BattleConditionCompare compare = BattleConditionCompare.More)
        {
            return AddConditionCallback<float>(key, BattleConditionType.TimeElapsed, seconds, compare, callback);
        }

        public void RemoveTimeCallback(object key)
        {
            RemoveConditionCallbacks<float>(BattleConditionType.TimeElapsed, key);
        }

        /// <summary>
        /// Fires once when a notified index is greater than the registered one: registered 2 fires
        /// on 3, not on 2.
        /// </summary>
        public bool AddGoalLineCallback(object key, int index, BattleConditionCallback<int> callback)
        {
            return AddConditionCallback<int>(key, BattleConditionType.GaolLineOver, index, BattleConditionCompare.More, callback);
        }

        public void RemoveGoalLineCallback(object key)
        {
            RemoveConditionCallbacks<int>(BattleConditionType.GaolLineOver, key);
        }

        /// <summary>
        /// Uses the Equal comparison, so the listener fires only when exactly this round number is
        /// notified and is then discarded.
        /// </summary>
        public bool AddRoundClearCallback(object key, int round, BattleConditionCallback<int> callback)
        {
            return AddConditionCallback<int>(key, BattleConditionType.RoundCleared, round, BattleConditionCompare.Equal, callback);
        }

        public void RemoveRoundClearCallback(object key)
        {
            RemoveConditionCallbacks<int>(BattleConditionType.RoundCleared, key);
        }

        public bool AddBattleClearFixedCallback(object key, int winCondition, BattleConditionCallback<int> callback)
        {
            return AddConditionCallback<int>(key, BattleConditionType.BattleClearFixed, winCondition, BattleConditionCompare.Equal, callback);
        }

        public void RemoveBattleClearFixedCallback(object key)
        {
            RemoveConditionCallbacks<int>(BattleConditionType.BattleClearFixed, key);
        }

        public bool AddBattleClearCallback(object key, int winCondition, BattleConditionCallback<int> callback)
        {
            return AddConditionCallback<int>(key, BattleConditionType.BattleCleared, winCondition, BattleConditionCompare.Equal, callback);
        }

        public void RemoveBattleClearCallback(object key)
        {
            RemoveConditionCallbacks<int>(BattleConditionType.BattleCleared, key);
        }

        /// <summary>
        /// Every call tests all pending time listeners against the given elapsed time; how often
        /// this runs is up to the caller.
        /// </summary>
        public void NotifyTimeCallback(float elapsedTime)
        {
            NotifyConditionCallback<float>(BattleConditionType.TimeElapsed, elapsedTime);
        }

        public void NotifyGoalLineCallback(int index)
        {
            NotifyConditionCallback<int>(BattleConditionType.GaolLineOver, index);
        }

        public void NotifyRoundClearCallback(int round)
        {
            NotifyConditionCallback<int>(BattleConditionType.RoundCleared, round);
        }

        public void NotifyBattleClearFixedCallback(int winCondition)
        {
            NotifyConditionCallback<int>(BattleConditionType.BattleClearFixed, winCondition);
        }

        public void NotifyBattleClearCallback(int winCondition)
        {
            NotifyConditionCallback<int>(BattleConditionType.BattleCleared, winCondition);
        }

        /// <summary>
        /// Drops both registries along with every listener in them; later Add calls rebuild them
        /// lazily.
        /// </summary>
        public void Release()
        {
            if (conditionCallbacks != null)
            {
                conditionCallbacks.Clear();
                conditionCallbacks=null;
            }
            if (stateCallbacks != null)
            {
                stateCallbacks.Clear();
                stateCallbacks=null;
            }
        }

        /// <summary>
        /// Clears the key from every state type and from the time, goal-line and round-clear lists.
        /// The two battle-clear lists are left as they are and need their own Remove calls. The
        /// condition removals apply at each list's next Notify.
        /// </summary>
        public void RemoveAllCallbacks(object key)
        {
            foreach (BattleObjectStateType type in Enum.GetValues(typeof(BattleObjectStateType)))
            {
                RemoveStateCallbacks(type, key);
            }

            RemoveGoalLineCallback(key);
            RemoveRoundClearCallback(key);
            RemoveTimeCallback(key);
        }
    }
}

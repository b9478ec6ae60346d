/*
 * Keeps named timing records in a dictionary on a singleton that survives scene loads. Record
 * starts or restarts a record at the current UnityEngine.Time.time, and Finish stamps its end
 * time. Because RecordTime is a struct, every change is made to a copy and written back into the
 * dictionary. A record that was never finished keeps float.MaxValue as its end time.
 */
using System.Collections.Generic;

namespace App.Util
{
    public class TimeReportManager : Singleton<TimeReportManager>
    {
        public const string TagStart = "Start";
        public const string TagEnd = "End";

        /// <summary>
        /// パフォーマンス計測の部屋IDを書くと便利
        /// </summary>
        private const string PerformanceRoomId = "ROOM_ID_PLACEHOLDER";

        private Dictionary<string, RecordTime> times = new Dictionary<string, RecordTime>();

        private void Awake() {
            // Keeps this object when scenes change, so records started in one scene can be
            // finished in another.
            DontDestroyOnLoad(gameObject);
        }

        public void Record(string key, string groupName = "", object data = null)
        {
            // Recording an existing key restarts it: the start time becomes now, the finish time
            // is reset and the old group and data are replaced.
            if (times.ContainsKey(key))
            {
                var record = times[key];
                record.startTime = UnityEngine.Time.time;
                record.finishTime = float.MaxValue;
                record.groupName = groupName;
                record.data = data;

                times[key] = record;
            }
            else
            {
                var record = new RecordTime(groupName, data);
                times[key] = record;
            }
        }

        public void Finish(string key)
        {
            // Finishing a key that was never recorded, or was deleted, is silently ignored.
            if (!times.ContainsKey(key))
            {
                return;
            }

            // The indexer returns a copy of the struct, so the write-back below is what makes the
            // new finish time stick; without it the change would be lost.
            var record = times[key];
            record.finishTime = UnityEngine.Time.time;

            times[key] = record;
        }

        /// <summary>
        /// Does its work on the first MoveNext and ends at once, so it can sit inside a chain of
        /// yielded coroutines.
        /// </summary>
        public System.Collections.IEnumerator RecordRoutine(string key, string groupName = "", object data = null)
        {
            Record(key, groupName, data);
            yield break;
        }

        public System.Collections.IEnumerator FinishRoutine(string key)
        {
            Finish(key);
            yield break;
        }

        /// <summary>
        /// リストからキーをもとに削除します。
        /// </summary>
        public void DeleteByKey(string key)
        {
            if (times.ContainsKey(key))
            {
                times.Remove(key);
            }
        }

        /// <summary>
        /// リストを空にします。
        /// </summary>
        public void DeleteAll()
        {
            times.Clear();
        }

        /// <summary>
        /// 計測の区切りを示すためのもの
        /// </summary>
        public void OnRearchMyPage()
        {
        }

        /// <summary>
        /// 外部からのアクセス
        /// </summary>
        public Dictionary<string, RecordTime> GetTimes()
        {
            // Returns the live dictionary, so callers see later records and can modify it
            // directly.
            return times;
        }

        public struct RecordTime
        {
            public string groupName;

            /// <summary>終了時間</summary>
            public float finishTime;

            /// <summary>開始時間</summary>
            public float startTime;

            /// <summary>任意のデータを記録着ます</summary>
            public object data;

            public RecordTime(string groupName = "", object data = null)
            {
                this.groupName = groupName;
                this.data = data;

                startTime = UnityEngine.Time.time;
                // float.MaxValue marks a record as not finished yet.
                finishTime = float.MaxValue;
            }

            /// <summary>
            /// This changes only the struct it is called on; on a value taken from the dictionary
            /// it has no effect until stored back.
            /// </summary>
            public void Finish()
            {
                finishTime = UnityEngine.Time.time;
            }

            /// <summary>
            /// For example, start 2.5 and finish 4.0 gives 1.5 seconds. An unfinished record gives
            /// a value close to float.MaxValue.
            /// </summary>
            public float ElapsedTime { get { return (finishTime - startTime); } }
        }
    }
}

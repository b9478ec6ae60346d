/*
 * Schedules and cancels Android local notifications through a Java plugin object and remembers
 * which patrol notifications are pending. Each notification is keyed by a NotifyType value, and
 * patrol notifications use FinishPatrolBase plus the patrol id. Each successful patrol
 * registration appends its id to a comma-separated list in PlayerPrefs, so CancelFinishPatrolAll
 * can cancel them later. The AP and patrol registrations run only when the matching push option on
 * the owner user is non-zero.
 */
using UnityEngine;

using App;

namespace App.Util
{
    public class LocalNotificationManager : Singleton<LocalNotificationManager>
    {
        // ローカルプッシュ 通知種別
        public enum NotifyType
        {
            /// <summary>
            /// Values are passed as int notification ids; FinishPatrolBase through FinishPatrolLast
            /// is the range for patrol ids added to the base.
            /// </summary>
            RecoverAp           = 1000,
            FinishPatrolBase    = 2000,
            FinishPatrolLast    = 2999,
            NextSample          = 3000,     // 通知展開の為関係ない値
        }
        private const string RegistFinishPatrolKey = "RegistFinishPatrol";


        private void Awake()
        {
        }

        public bool IsUserAccept()
        {
            var ret = false;
            // A new plugin object is created on every call, and the result comes straight from its
            // IsUserAccept.
            var obj = new AndroidJavaObject("jp.sollevik.localnotifyplugin.UniLocalNotify");
            ret = obj.Call<bool>("IsUserAccept");
            return ret;
        }

        // ローカル通知の登録
        // <param name="type">通知タイプ</param>
        // <param name="message">通知文字列</param>
        // <param name="fireWaitSecond">発火秒数(現在からの秒数で指定する。)</param>
        public bool Regist(NotifyType type, string body, long fireWaitSecond)
        {
            // A zero or negative delay schedules nothing and returns false, which also stops
            // RegistFinishPatrol from saving the id.
            if (fireWaitSecond <= 0)    // 引数で対応できなくもないが、値なければ処理自体を行わないように
            {
                return false;
            }
            var obj = new AndroidJavaObject("jp.sollevik.localnotifyplugin.UniLocalNotify");
            var name = Application.productName;
            // Passes the delay, the type as an int, the app's product name twice, the body and
            // "Default".
            obj.Call("SendNotification", fireWaitSecond, (int)type, name, name, body, "Default");
            return true;
        }

        // ローカル通知のキャンセル
        public void Cancel(NotifyType type)
        {
            var obj = new AndroidJavaObject("jp.sollevik.localnotifyplugin.UniLocalNotify");
            obj.Call("ClearNotification", (int)type);
        }

        // AP回復通知登録
        public void RegistRecoverAp(long fireWaitSecond)
        {
            // Registers only when the owner has options and push_ap is non-zero.
            if (UserData.OwnUser.option != null && UserData.OwnUser.option.push_ap != 0)
            {
                Regist(NotifyType.RecoverAp, Singleton<LocaleTextManager>.Instance.GetText("NOTIFICATION_RECOVER_AP"), fireWaitSecond);
            }
        }
        // AP回復通知Cancel
        public void CancelRecoverAp()
        {
            Cancel(NotifyType.RecoverAp);
        }

        // 適正度調査終了
        public void RegistFinishPatrol(int patrolId, long fireWaitSecond)
        {
            if (UserData.OwnUser.option != null && UserData.OwnUser.option.push_patrol != 0)
            {
                // E.g. patrolId 5 is scheduled as id 2005.
                bool result = Regist((NotifyType)((int)NotifyType.FinishPatrolBase + patrolId), Singleton<LocaleTextManager>.Instance.GetText("NOTIFICATION_FINISH_PATROL"), fireWaitSecond);
                // 成功したら、idを保存(全て削除時使用する為)
                if (result)
                {
                    // 現データ読み込み
                    string preferenceStr = PlayerPrefs.GetString(RegistFinishPatrolKey);
                    // 見つからないとき空が帰ってくるので対応
                    if (preferenceStr == null || preferenceStr == string.Empty)
                    {
                        preferenceStr = string.Empty;
                    }
                    else
                    {
                        preferenceStr += ",";
                    }
                    // Appends with a comma separator: an empty store gives "5" and a stored "3"
                    // gives "3,5"; the same id registered twice is stored twice.
                    preferenceStr += patrolId.ToString();
                    
                    SavePlayerPrefs(preferenceStr);
                }
            }
        }
        // 適正度調査終了 Cancel
        public void CancelFinishPatrol(int patrolId)
        {
            // Cancels the plugin notification, then rewrites the stored list without this id.
            Cancel((NotifyType)((int)NotifyType.FinishPatrolBase + patrolId));
            Debug.Log("local notifycation patrol cancel:" + patrolId);

            // idを保存から除外
            SavePatrolIdToPlayerPrefs(patrolId);
        }
        // 適正度調査終了 全て Cancel
        public void CancelFinishPatrolAll()
        {
            int[] idArray = GetPatrolIdPlayerPrefsToIntArray();
            // With nothing stored, the saved list is left as it is.
            if (idArray != null)
            {
                foreach (int id in idArray)
                {
                    // Zero entries come from empty pieces of the stored string and are skipped.
                    if (id != 0)
                    {
                        Cancel((NotifyType)((int)NotifyType.FinishPatrolBase + id));
                        Debug.Log("local notifycation patrol cancel all:" + id);
                    }
                }
                // 消去完了したので保存しているidを空にして保存しなおす
                SavePlayerPrefs(string.Empty);
            }
        }

        // 適性度調査通知登録時にPlayerprefsに保存したidを取得する。
        private int[] GetPatrolIdPlayerPrefsToIntArray()
        {
            string preferenceStr = PlayerPrefs.GetString(RegistFinishPatrolKey);
            // 見つからないとき空が帰ってくるので対応
            if (preferenceStr != null && preferenceStr != string.Empty)
            {
                // 文字からintの配列に変換しておく
                string[] idArrayStr = preferenceStr.Split(',');
                int[] idArray = new int[idArrayStr.Length];
                for (int i = 0; i < idArrayStr.Length; i++)
                {
                    // Empty pieces, as from "3,,5", stay 0 in the array.
                    if (idArrayStr[i] != string.Empty)
                    {
                        // int.Parse throws on any non-numeric piece, so the store must hold only
                        // ids and commas.
                        idArray[i] = int.Parse(idArrayStr[i]);
                    }
                }
                return idArray;
            }
            // null means nothing is stored, which callers check before looping.
            return null;
        }
        /// <summary>
        /// Removes patrolId from the store. It rebuilds the list from the stored ids minus every
        /// copy of patrolId and any zeros; e.g. "3,5,7" without 5 becomes "3,7,", which
        /// SavePlayerPrefs trims to "3,7".
        /// </summary>
        private void SavePatrolIdToPlayerPrefs(int patrolId)
        {
            int[] idArray = GetPatrolIdPlayerPrefsToIntArray();
            if (idArray != null)
            {
                string preferenceStr = string.Empty;
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (idArray[i] == 0)
                    {
                        continue;
                    }
                    if (idArray[i] == patrolId)
                    {
                        continue;
                    }
                    preferenceStr += idArray[i];
                    preferenceStr += ",";
                }
                // preferenceには消去されたidを除いたものを保存
                SavePlayerPrefs(preferenceStr);
            }
        }
        private void SavePlayerPrefs(string str)
        {
            // Trailing commas are stripped before saving, so the stored list never ends with a
            // separator.
            if(str.EndsWith(","))
            {
                str = str.TrimEnd(',');
            }
            PlayerPrefs.SetString(RegistFinishPatrolKey, str);
            PlayerPrefs.Flush();
        }
    }
}

/*
 * Keeps a list of string IDs in memory and saves it to PlayerPrefs as one string joined with a
 * separator. The key must be set, directly or through Load(SaveKey), and Load must run before
 * AddID, CheckIDExisted or Save. Until then the list is null, and those calls log an error and
 * fail.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// 識別IDのリストを管理し，指定IDがすでに格納されているか確認する.
    /// </summary>
    public class UniqueIDChecker
    {
        /// <summary>
        /// Each name, as text, becomes a PlayerPrefs key, so each list is stored on its own.
        /// </summary>
        public enum SaveKey
        {
            RiderNewClicked,
            UserIconPrefix,
            AreaSelected,
            StageSelected,
            EmblemNewClicked,
        }
        /// <summary>
        /// While this is empty, Load returns early and leaves the list null.
        /// </summary>
        private string saveKey = string.Empty;

        //
        // 識別IDのリスト.
        //
        private List<string> uniqueIDList = null;
        /// <summary>
        /// Join uses this whole string, but Split treats each of its characters as a separator. A
        /// one-character separator therefore round-trips, while ";," would also split stored IDs at
        /// a lone ";" or ",".
        /// </summary>
        private string seperateNode = ",";   //string.Join/Seperate


        public UniqueIDChecker()
        {
        }

        /// <summary>
        /// キーの設定.
        /// </summary>
        /// <param name="saveKey">Save key.</param>
        public void SetKey(SaveKey saveKey)
        {
            this.saveKey = saveKey.ToString();
        }

        public void SetSeperateNode(string seperateNode)
        {
            this.seperateNode = seperateNode;
        }

        /// <summary>
        /// 指定キーで，キャッシュされているデータを取り出す.
        /// </summary>
        /// <param name="saveKey">Save key.</param>
        public void Load(SaveKey saveKey)
        {
            // Sets the key first, because the parameterless Load reads the key field.
            SetKey(saveKey);
            Load();
        }

        /// <summary>
        /// 指定したキャッシュデータを取り出す.
        /// </summary>
        public void Load()
        {
            if (saveKey == string.Empty)
                return;

            string dataString = PlayerPrefs.GetString(saveKey, string.Empty);
            // Nothing stored gives an empty list, not a list holding one empty string. Saving an
            // empty list writes "", which loads back the same way.
            if (dataString == string.Empty)
            {
                // データがない場合は，初期化
                if (uniqueIDList == null)
                {
                    uniqueIDList = new List<string>();
                }
                else
                {
                    uniqueIDList.Clear();
                }
            }
            else
            {
                // Replaces the list with a new one from the stored text; for example "10,20" gives
                // ["10","20"].
                uniqueIDList = dataString.Split(seperateNode.ToCharArray()).ToList();
            }
        }

        /// <summary>
        /// リストにIDを追加する.
        /// （IDが存在しない場合のみ）
        /// </summary>
        public bool AddID(string id, bool autoSave = false)
        {
            if (uniqueIDList == null)
            {
                Debug.LogError("uniqueIDList is not initialized, AddID fail");
                return false;
            }

            // A duplicate ID changes nothing and returns false. Without autoSave the addition
            // stays in memory until Save is called.
            if (!CheckIDExisted(id))
            {
                uniqueIDList.Add(id);
                if (autoSave)
                {
                    Save();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// リストにIDが保存されているか確認する.
        /// （引数で受けたIDが存在するかを確認する）
        /// </summary>
        public bool CheckIDExisted(string id)
        {
            if (uniqueIDList == null)
            {
                Debug.LogError("uniqueIDList is not initialized, CheckIDExisted fail");
                return false;
            }

            // A linear scan with ordinal string equality, so "A" and "a" count as different IDs.
            if (uniqueIDList.Any(saveID => saveID == id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// キャッシュする.
        /// </summary>
        public void Save()
        {
            if (uniqueIDList == null)
            {
                Debug.LogError("uniqueIDList is not initialized, SaveIDList fail");
                return;
            }

            // For the list ["10","20"] and separator "," this stores "10,20" under the current
            // key, and Flush writes it out right away.
            string saveString = string.Join(seperateNode, uniqueIDList.ToArray());
            PlayerPrefs.SetString(saveKey, saveString);
            PlayerPrefs.Flush();
        }
    }
}

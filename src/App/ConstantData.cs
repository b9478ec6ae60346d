/*
 * Stores constant rows grouped by string key and reads them back as typed values. A typed getter
 * calls IsExist, then GetOneByKey, which calls GetListByKey, which calls GetByKey. The key's rows
 * are filtered to those in session and sorted by ascending priority, and the first survivor
 * supplies the value. A missing key, or one whose rows are all out of session, is logged and
 * yields the caller's default.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace App
{
    /// <summary>
    /// 定数テーブル
    /// </summary>
    public class ConstantData : BaseData<string, List<Model.Constant>, Model.Constant>
    {
        /// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
        //モデルを辞書に追加する
        protected override void AddModel(Model.Constant model)
        {
            List<Model.Constant> constantList;

            if (!dictionary.TryGetValue(model.key, out constantList))
            {
                //まだ辞書になければ初期化
                constantList = new List<Model.Constant>();
                dictionary.Add(model.key, constantList);
            }

            constantList.Add(model);
        }

        /// <summary>
        /// keyで検索
        /// </summary>
        /// <param name="key">検索キー</param>
        /// <returns>定数モデル</returns>
        public Model.Constant GetOneByKey(string key)
        {
            List<Model.Constant> constantList = GetListByKey(key);
            if (constantList != null && constantList.Count > 0)
            {
                return constantList[0];
            }
            return null;
        }

        /// <summary>
        /// keyで検索
        /// </summary>
        /// <param name="key">検索キー</param>
        /// <returns>定数モデルリスト</returns>
        public List<Model.Constant> GetListByKey(string key)
        {
            // Filtering and sorting run on every call and build a new list, so the stored list
            // keeps its load order. With priorities 5 and 2 both in session, the priority-2 row
            // comes first.
            List<Model.Constant> list = GetByKey(key);
            if (list != null)
            {
                // is_in_session = trueのみ取得
                List<Model.Constant> isInSessionList = list.FindAll( m => m.IsInSession());
                // priority順にソート
                isInSessionList.Sort((a,b) => a.priority - b.priority);
                return isInSessionList;
            }
            // Null means the key was never loaded; an empty list means rows exist but none is in
            // session now, and GetOneByKey treats both as absent.
            return null;
        }

        public bool IsExist(string key)
        {
            return GetOneByKey(key) != null;
        }

        public bool GetBoolValue(string key, bool defaultValue = false)
        {
            // The key is looked up twice, once through IsExist and again for the value, so each
            // typed getter filters and sorts the key's rows two times.
            if (!IsExist(key))
            {
                Debug.LogFormat("model not exist, key = {0}", key);
                return defaultValue;                
            }
            return GetOneByKey(key).GetBool();
        }

        public int GetIntValue(string key, int defaultValue = 0)
        {
            if (!IsExist(key))
            {
                Debug.LogFormat("model not exist, key = {0}", key);
                return defaultValue;                
            }
            return GetOneByKey(key).GetInt();
        }

        public float GetFloatValue(string key, float defaultValue = 0.0f)
        {
            if (!IsExist(key))
            {
                Debug.LogFormat("model not exist, key = {0}", key);
                return defaultValue;
            }
            return GetOneByKey(key).GetFloat();
        }

        public string GetStringValue(string key, string defaultValue = "")
        {
            if (!IsExist(key))
            {
                Debug.LogFormat("model not exist, key = {0}", key);
                return defaultValue;
            }
            return GetOneByKey(key).GetString();
        }

        public string GetCSUrl()
        {
            // Reads through the shared Data.Constant instance rather than this one, and yields an
            // empty string when the key is absent.
            return Data.Constant.GetStringValue("webview_url_cs_android");
        }
    }
}

/*
 * Holds master data models in a keyed dictionary for lookup. InitFromArray empties the dictionary,
 * passes each model to the subclass's AddModel, which chooses the key and value, and then runs the
 * InitInner hook once every model is in. GetByKey, GetList and GetCount only read that dictionary,
 * so they see the data from the latest InitFromArray call.
 */
using System.Collections.Generic;
using App.Model;
using UnityEngine;

namespace App
{
    abstract public class BaseData<TKey, TValue, TModel> : IData<TModel>, IData<TKey, TValue>
        where TModel : ModelBase
    {
        /// <summary>
        /// Modelクラスを受け取り、
        /// プロパティDictionaryに突っ込む
        /// </summary>
        abstract protected void AddModel(TModel model);

        protected Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected BaseData()
        {
        }

        /// <summary>
        /// 配列からデータを作成し初期化
        /// </summary>
        public void InitFromArray(TModel[] array)
        {
            // Clearing first makes a second InitFromArray replace earlier data instead of merging
            // with it.
            dictionary.Clear();
            foreach (TModel model in array)
            {
                AddModel(model);
            }
            // Runs after the loop, so overrides can rely on the full set being loaded.
            InitInner();
        }

        /// <summary>
        /// 初期化処理の実行。InitFromArray内から呼ばれる
        /// </summary>
        protected virtual void InitInner()
        {
        }

        /// <summary>
        /// Dictionaryからデータを返す
        /// </summary>
        public TValue GetByKey(TKey key)
        {
            TValue res;
            // On a miss, TryGetValue leaves res at default(TValue), which is null for reference
            // types, so callers get that after the log.
            if (!dictionary.TryGetValue(key, out res))
            {
                // デバッグ用コンソール出力
                Debug.LogFormat("undefined index: {0}", key);
            }
            return res;
        }

        /// <summary>
        /// Dictionaryからデータのリストを返す
        /// </summary>
        public List<TValue> GetList()
        {
            return (null != dictionary) ? new List<TValue>(dictionary.Values) : null;
        }

        /// <summary>
        /// Dictionaryのカウントを返す
        /// </summary>
        public int GetCount()
        {
            return (null != dictionary) ? dictionary.Count : 0;
        }
    }
}

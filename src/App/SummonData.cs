/*
 * Groups summon rows by id into lists, in load order. A repeated id appends to the existing list
 * rather than throwing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App
{
    /// <summary>
    /// 召喚テーブル
    /// </summary>
    public class SummonData : BaseData<int, List<Model.Summon>, Model.Summon>
    {
        /// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
        //モデルを辞書に追加する
        protected override void AddModel(Model.Summon model)
        {
            List<Model.Summon> summonList;

            // The first row for an id creates and registers its list.
            if (!dictionary.TryGetValue(model.id, out summonList))
            {
                //まだ辞書になければ初期化
                summonList = new List<Model.Summon>();
                dictionary.Add(model.id, summonList);
            }

            summonList.Add(model);
        }
    }
}

/*
 * Groups boost rows by id: each id maps to a list of every row that shares it, in the order
 * AddModel receives them, so a repeated id extends its list instead of failing.
 */
namespace App
{
	using System.Collections.Generic;

	/// <summary>
	/// ブーストテーブル
	/// </summary>
	public class BoostData : BaseData<int, List<Model.Boost>, Model.Boost>
    {
        /// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
        //モデルを辞書に追加する
        protected override void AddModel(Model.Boost model)
        {
            List<Model.Boost> boostList;

            if (!dictionary.TryGetValue(model.id, out boostList))
            {
                //まだ辞書になければ初期化
                boostList = new List<Model.Boost>();
                dictionary.Add(model.id, boostList);
            }

            boostList.Add(model);
        }
    }
}

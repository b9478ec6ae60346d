/*
 * Stores special skill evolution entries keyed by id and answers questions about them by rarity or
 * by a rider, passing each test to the entry's own IsEffective.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using App.Model;


namespace App
{
	public class SpecialSkillEvolutionData : BaseData<long, SpecialSkillEvolution, SpecialSkillEvolution>
	{
        protected override void AddModel(SpecialSkillEvolution model)
        {
			this.dictionary.Add ( model.id, model ) ;
        }

        /// <summary>
        /// データが存在するレアリティのリストを返す
        /// </summary>
        public List<int> GetContainRarities() {
            List<int> rarities = new List<int>();
            // Collects each distinct target_rarity once, in dictionary enumeration order; an empty
            // table gives an empty list.
            foreach(var data in dictionary) {
                if(!rarities.Any(evo => evo == data.Value.target_rarity)) {
                    rarities.Add(data.Value.target_rarity);
                }
            }
            return rarities;
        }

        /// <summary>
        /// レアリティに対応しているアイテムのリストを返す
        /// </summary>
        public List<SpecialSkillEvolution> GetRarityItems(int rarity) {
            // Keeps every entry whose IsEffective accepts the rarity, in GetList order.
            List<SpecialSkillEvolution> specialSkillItems = GetList().Where(evo => evo.IsEffective(rarity)).ToList();
            return specialSkillItems;
        }

        /// <summary>
        /// 引数ライダーのために利用すべきデータか
        /// </summary>
        public bool IsEffective(UserRider rider) {
            // Returns true as soon as any entry accepts the rider, and false for an empty table.
            return GetList().Any(evo => evo.IsEffective(rider));
        }
  	}
}

/*
 * Keeps AbilityDetail records grouped by id, each id holding a list of its levels in the order
 * they were added; GetByKeys picks one level from that list and GetMaxLevel scans it for the
 * highest.
 */
using System.Collections.Generic;
using System.Linq;
using App.Model;
using UnityEngine;

namespace App
{
    public class AbilityDetailData : BaseData<long, List<AbilityDetail>, AbilityDetail>
    {
        protected override void AddModel(AbilityDetail model)
        {
            // Several models can share an id, so the first creates the list and later ones append
            // to it.
            if (!dictionary.TryGetValue(model.id, out var list))
            {
                list = new List<AbilityDetail>();
                dictionary.Add(model.id, list);
            }
            list.Add(model);
        }
        
        public AbilityDetail GetByKeys(long id, int level)
        {
            var abilityDetails = GetByKey(id);
            // If no entry has this level, an error is logged and null is returned.
            if (!abilityDetails.Any(abilityDetail => abilityDetail.level == level))
            {
                Debug.LogErrorFormat("model not found. id = {0}, level = {1}", id, level);
                return null;
            }
            return abilityDetails.First(model => model.level == level);
        }
        
        /// <summary>
        /// 通过ID获取最大的level
        /// </summary>
        public int GetMaxLevel(long id)
        {
            var abilityDetail = GetByKey(id);
            // Starting at 1 makes 1 the result when the id is missing or every level is below 1;
            // levels {0} give 1.
            int maxRank = 1;
            if (abilityDetail == null)
            {
                Debug.LogErrorFormat("ability detail is null. id:{0}", id);
            }
            else
            {
                foreach (var rank in abilityDetail)
                {
                    if (rank.level > maxRank)
                    {
                        maxRank = rank.level;
                    }
                }    
            }
            
            return maxRank;
        }
    }
}

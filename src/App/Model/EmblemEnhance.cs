/*
 * Holds the state of one emblem enhancement: the base emblem, the material emblem, and the
 * candidate emblems. CanEnhance requires an unowned material plus enough cash for the cost, which
 * GetCost computes once and then caches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Model
{
    /// <summary>
    /// エンブレム強化クラス。
    /// </summary>
    public class EmblemEnhance : ModelBase
    {
        public UserEmblem baseUserEmblem;
        public UserEmblem matUserEmblem;
        public int count;
        public UserEmblem defaultEmblem;
        public List<UserEmblem> riderEmblems = new List<UserEmblem>();
        /// <summary>
        /// -1 means the cost has not been computed yet.
        /// </summary>
        private int cost = -1;

        /// <summary>
        /// 強化可能なエンブレムか？
        /// </summary>
        /// <returns></returns>
        public bool CanEnhance()
        {
            // Requires both an unowned material and enough cash for GetCost.
            return CanMaterial() && HasCost();
        }

        public bool HasCost()
        {
            return UserData.OwnUser.HasEnoughCash(GetCost());
        }

        public bool HasOwner()
        {
            return riderEmblems.Count > 0;
        }

        public bool HasNotOwner()
        {
            // True when a material is selected and it is a different object from defaultEmblem.
            return defaultEmblem != null &&
                matUserEmblem != null &&
                defaultEmblem != matUserEmblem;
        }

        public bool CanMaterial()
        {
            return matUserEmblem != null &&
                !matUserEmblem.HasOwner();
        }

        /// <summary>
        /// Rider emblems come first, followed by defaultEmblem when HasNotOwner holds.
        /// </summary>
        public List<UserEmblem> GetEmblemList()
        {
            var list = new List<UserEmblem>();
            if (this.HasOwner())
            {
                list.AddRange(riderEmblems);
            }

            if (HasNotOwner())
            {
                list.Add(defaultEmblem);
            }

            return list;
        }

        /// <summary>
        /// cost = floor(recipe base cost × level × (100 − VIP) / 100 × the "emblem_enhance_n"
        /// constant). Example: base 100, level 3, VIP 10 and a constant of 1.5 give floor(100 × 3 ×
        /// 90 / 100 × 1.5) = 405. Once computed, the value is reused even if baseUserEmblem
        /// changes. When the constant is missing, -1 is returned and not cached.
        /// </summary>
        public int GetCost()
        {
            if (cost == -1)
            {
                var unitBase = Data.EmblemRecipe.GetEnhanceBaseCostByEmblemId(baseUserEmblem.emblem_id);
                var func = Data.Constant.GetOneByKey("emblem_enhance_n");
                if (func == null)
                {
                    Debug.LogError("constant is null.");
                    return -1;
                }

                var magnification = func.GetFloat();
                var vip = UserData.Item.GetVipValueByAttribute(Item.AttrVip.EmblemCash);

                cost = Mathf.FloorToInt(unitBase * baseUserEmblem.level * (100f - vip) / 100f * magnification);
                Debug.LogFormat("{0} = {1} * {2} * ( 100 - {3} ) / 100 * {4}", cost, unitBase, baseUserEmblem.level, vip, magnification);
            }

            return cost;
        }
    }
}

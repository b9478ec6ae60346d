/*
 * Describes one item. It reads the int resource_type against ResourceType to decide what the item
 * is used for. attribute and value carry kind-specific limits, such as the rarity range for
 * rank-up items. It also reads an optional expiry date string. The Is* checks combine into
 * unit-enhancement and rank-up usability tests.
 */
using System;
using JsonFx;

namespace App.Model
{
    [Serializable]
    public class Item : ModelBase
    {
        public enum ResourceType
        {
            /// <summary>
            /// Implicit values continue from the previous member: LevelUp 9 through EmblemMaterial
            /// 13, Permission 16 through BoxRider 19, and Shop 22 through ApMedicine 28.
            /// resource_type is compared as an int against these numbers.
            /// </summary>
            None,
            RankUp = 8,
            LevelUp,
            SpecialSkillUpgrade,
            Evolution,
            SpecialSkillLimitBreak,
            EmblemMaterial,
            BattleContinue = 15,
            Permission,
            GachaTicket,
            KeyRider,
            BoxRider,
            Vip = 21,
            Shop,
            Cash,
            UserExp,
            FriendPoint,
            EventPoint,
            BattleEvent,
            ApMedicine,
        }

        /// <summary>
        /// EnhanceExp follows EnhanceCash as 4.
        /// </summary>
        public enum AttrVip
        {
            EnhanceCash = 3,
            EnhanceExp,

            Ap = 6,

            EmblemCash = 9,

            ApMax = 11,
        }

        public int id;
        public int icon_id;
        public string name;
        public string description;
        public string drop_info;
        public int resource_type;
        public int reward_box_type;
        public long attribute;
        public long value;
        public int sell_price;
        public int feature_id;
        /// <summary>
        /// Maps the serialized expiry_date key onto this field, leaving the name expiry_date for
        /// the parsed property.
        /// </summary>
        [JsonNameAttribute(Name = "expiry_date")]
        public string expiryDateString;

        /// <summary>
        /// Parsed on every read.
        /// </summary>
        private DateTime expiry_date
        {
            get { return expiryDateString.ToDateTime(); }
        }

        /**
		 * 経験値ガチャの判定用.
		 */
        public bool IsExp()
        {
            return resource_type == (int)ResourceType.LevelUp;
        }

        /**
         * 限界突破アイテム判定用
         */
        public bool IsRankUp()
        {
            return resource_type == (int)ResourceType.RankUp;
        }

        /**
		 * アビリティ強化アイテムの判定用.
		 */
        public bool IsSpecialUp()
        {
            return resource_type == (int)ResourceType.SpecialSkillUpgrade;
        }

        /**
         * 進化アイテムの判定用.
         */
        public bool IsEvolution()
        {
            return resource_type == (int)ResourceType.Evolution;
        }

        public bool IsSpecialLimitBreak()
        {
            return resource_type == (int)ResourceType.SpecialSkillLimitBreak;
        }

        /// <summary>
        /// 指定のゾクの判定用
        /// </summary>
        public bool IsSpecialUp(int battleStyle)
        {
            // For ability-upgrade items, attribute holds the battle style they apply to; both
            // conditions must hold.
            return IsSpecialUp() && battleStyle == (int)attribute;
        }

        /**
		 * レベル/レア/アビリティの、いずれかに影響を与えるアイテムかどうかの判定用.
		 * @return true: or false
		 */
        public bool IsUnitEnhance()
        {
            // Evolution items are not counted here.
            return IsExp() || IsRankUp() || IsSpecialUp() || IsSpecialLimitBreak();
        }

        public bool IsUsableRankUpRarity(int rarity)
        {
            // attribute is the lowest allowed rarity and value the highest, with value 0 meaning
            // no upper bound. With attribute 3 and value 5, rarity 4 passes and rarity 6 fails.
            // With value 0, every rarity of 3 or above passes.
            return IsRankUp() &&
                rarity >= attribute &&
                (value == 0 || !(rarity > value));
        }

        public bool IsUsableRankUp(UserRider unit)
        {
            // The unit must also be below its maximum base rank.
            return IsRankUp() &&
                unit.IsRankLessThanMaxBase() &&
                IsUsableRankUpRarity(unit.unit.rarity);
        }

        public bool IsVip()
        {
            return resource_type == (int)ResourceType.Vip;
        }

        public bool IsApMedicine()
        {
            return resource_type == (int)ResourceType.ApMedicine;
        }

        /// <summary>
        /// 有効期限が切れているかどうか
        /// </summary>
        public bool IsExpired()
        {
            // A MinValue date counts as no expiry, so such items never expire.
            if (expiry_date == DateTime.MinValue)
            {
                return false;
            }
            return App.Util.AppTime.IsExpired(expiry_date);
        }

    }
}

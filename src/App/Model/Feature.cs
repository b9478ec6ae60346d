/*
 * Describes one feature record whose lowercase type string selects its kind. Each Is* check
 * compares type with a Type member name lowercased. IsRivalAppear, IsGuildFeature and
 * IsShowMyPageBannerInfo combine those checks. It also gives ranking eligibility and up to three
 * item ids.
 */
using System;
using System.Collections.Generic;

namespace App.Model
{
    [Serializable]
    public class Feature : ModelBase
    {
        public int id;
        public string type;
        public string title;
        public byte is_disable_ranking;
        public int item_id1;
        public int item_id2;
        public int item_id3;

        public enum Type
        {
            Evolution,
            Raid,
            Collection,
            Hunt,
            Challenge,
            Gvg,
            Gc,
        }

        public List<int> ItemIds
        {
            get
            {
                // Always three entries in slot order. Unset slots keep their int value, such as 0,
                // and are not removed.
                return new List<int> { item_id1, item_id2, item_id3 };
            }
        }

        public bool IsEnableRanking()
        {
            // Only 0 enables ranking; any non-zero byte disables it.
            return is_disable_ranking == 0;
        }

        /// <summary>
        /// マイページでのバナー表示を行うかどうか
        /// </summary>
        public bool IsShowMyPageBannerInfo()
        {
            // Collection and challenge features hide the banner; every other type, including an
            // unmatched type string, shows it.
            if (IsCollection() || IsChallenge()) { return false; }
            return true;
        }

        /// <summary>
        /// ライバルが出現するかどうか
        /// IsRaid, IsGvg はギルド戦など組み合わせがあることを想定
        /// </summary>
        public bool IsRivalAppear()
        {
            return IsRaid() || IsGvg() || IsGc();
        }

        public bool IsEvolution()
        {
            // Type.Evolution.ToString().ToLower() is "evolution", so type must be stored in
            // lowercase; "Evolution" would not match.
            return type == Type.Evolution.ToString().ToLower();
        }

        public bool IsRaid()
        {
            return type == Type.Raid.ToString().ToLower();
        }

        public bool IsCollection()
        {
            return type == Type.Collection.ToString().ToLower();
        }

        public bool IsHunt()
        {
            return type == Type.Hunt.ToString().ToLower();
        }

        public bool IsChallenge()
        {
            return type == Type.Challenge.ToString().ToLower();
        }

        public bool IsGvg()
        {
            return type == Type.Gvg.ToString().ToLower();
        }
        
        public bool IsGc()
        {
            return type == Type.Gc.ToString().ToLower();
        }

        /// <summary>
        /// Gvg and Gc both count as guild features.
        /// </summary>
        public bool IsGuildFeature()
        {
            return IsGvg() || IsGc();
        }
    }
}

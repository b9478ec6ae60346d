/*
 * Ability master record that refers to up to six ability detail ids, where zero marks an unused
 * slot. Its methods resolve each nonzero slot through Data.AbilityDetail. The smallest detail max
 * level becomes the ability's max level, the details for one level are gathered into a list, and
 * their display values are spliced into the description text.
 */
using System.Collections.Generic;

namespace App.Model
{
    public class Ability : ModelBase
    {
        public const int UnitAbilityLevel = 1;
        public const long UnassignedAbilityDetailID = 0L;

        public long id;
        public string name;
        public string description;
        public long detail_1;
        public long detail_2;
        public long detail_3;
        public long detail_4;
        public long detail_5;
        public long detail_6;
        public float rating;

        /// <summary>
        /// Cached result of GetMaxLeveL, where zero means not yet computed; an ability with no
        /// nonzero details recomputes on each call and returns 0.
        /// </summary>
        private int maxLevel;

        public int GetMaxLeveL()
        {
            if ( maxLevel != 0 ) return maxLevel;
            long[] details = new long[]{ detail_1, detail_2, detail_3, detail_4, detail_5, detail_6 };
            for ( int i = 0; i < details.Length; ++i ) {
                if ( details[i] == 0 ) continue;
                int max= Data.AbilityDetail.GetMaxLevel( details[i] );
                // Keeps the smallest max level among the details: for details with max levels 5
                // and 3, the result is 3.
                if ( maxLevel == 0 || maxLevel > max ) maxLevel = max;
            }
            return maxLevel;
        }

        /// <summary>
        /// 指定したレベルの AbityDetail を返す.
        /// 取得できなかった場合は要素がない List を返す.
        /// </summary>
        public List<AbilityDetail> GetAbilityDetail( int level = 1 )
        {
            var abilities = new List<AbilityDetail>();

            var detailIds = new long[] { detail_1, detail_2, detail_3, detail_4, detail_5, detail_6 };
            foreach ( var detailId in detailIds )
            {
                // Zero-id slots are skipped, so the list holds at most six entries.
                if ( detailId == 0 ) continue;

                var abilityDetail = Data.AbilityDetail.GetByKeys( detailId, level );
                // 経験値限界突破とラウンドアップはスキル効果として不要のデータであるため除外する
                if ( abilityDetail != null && abilityDetail.type < 100 )
                {
                    abilities.Add( abilityDetail );
                }
            }
            return abilities;
        }

        /// <summary>
        /// 共通箇所テキストにデータを挿入. description に [d{詳細idインデックス}_{引数インデックス}] と埋められたデータを
        /// 置き換える.
        /// </summary>
        public string GetReplacedDescription( int level = 1 )
        {
            var replaceTemplate = "[d{0}_{1}]";
            string text = description;

            var detailIds = new long[] { detail_1, detail_2, detail_3, detail_4, detail_5, detail_6 };
            for ( int i = 0; i < detailIds.Length; ++i )
            {
                // Placeholders are 1-based: slot detail_2 fills "[d2_1]" with GetDispValue1 and
                // "[d2_2]" with GetDispValue2.
                int detailIndex = i + 1;
                if ( detailIds[i] != 0 )
                {
                    var abilityDetail = Data.AbilityDetail.GetByKeys( detailIds[i], level );
                    // Placeholders for zero slots or for details that were not found stay in the
                    // text unchanged.
                    if ( abilityDetail != null ) {
                        text = text.Replace( string.Format( replaceTemplate,  detailIndex, 1 ), abilityDetail.GetDispValue1().ToString() );
                        text = text.Replace( string.Format( replaceTemplate,  detailIndex, 2 ), abilityDetail.GetDispValue2().ToString() );
                    }
                }
            }
            return text;
        }
    }
}

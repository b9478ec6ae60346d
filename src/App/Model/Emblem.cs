/*
 * Emblem master record. It resolves its Ability and EmblemLevel on each property access, maps the
 * int category to Category, and decides which units may equip it. Type 0 allows every unit, type 1
 * matches the unit id against target_pattern, and any other type allows none. The date fields
 * drive the limited-time checks, and GetMaxLevel combines the caps of the ability and the level
 * table.
 */
using System;
using System.Text.RegularExpressions;

using UnityEngine;
using App.Util;


namespace App.Model
{
    [Serializable]
    public class Emblem : ModelBase
    {
        /// <summary>
        /// カテゴリ（フィルター用）
        /// </summary>
        public enum FilterKeys : int
        {
            /// <summary>
            /// The color keys reuse the Category values, so R to Y hold the same numbers in both
            /// enums.
            /// </summary>
            R = (int)Category.R,
            G = (int)Category.G,
            B = (int)Category.B,
            Y = (int)Category.Y,
            CanCreate = 5,
            CanNotCreate = 6,
            All = 10,
        }

        public enum Category
        {
            None = 0,
            R = 1,
            G = 2,
            B = 3,
            Y = 4,
            /// <summary>
            /// No slot type maps to it (GetCategoryByType), so no emblem is of this category.
            /// </summary>
            Jump = 5,
            All = 10,
        }

        public const int IsLimitedYes = 1;

        public int id;
        public int icon_id;
        public string name;
        public int category;
        public int ability_id;
        public int is_limited;
        public int emblem_level_id;
        public string start_date;
        public string end_date;

        public int type;

        public string target_pattern;
        /// <summary>
        /// Built from target_pattern on the first type-1 CanEquip call and reused afterwards, so a
        /// later change to target_pattern is not picked up.
        /// </summary>
        private Regex targetPatternRegex;

        public DateTime StartDate { get { return start_date.ToDateTime(); } }
        public DateTime EndDate { get { return end_date.ToDateTime(); } }

        public Ability Ability { get { return Data.Ability.GetByKey( ability_id ); } }
        public EmblemLevel EmblemLevel { get { return Data.EmblemLevel.GetByKey( emblem_level_id ); } }

        public string GetDescription( int level = 1 )
        {
            var ability = Ability;
            // A missing ability gives an empty string rather than null.
            return ability != null ? ability.GetReplacedDescription( level ) : string.Empty;
        }

        /// <summary>
        /// エンブレム区分マスターのカテゴリを Category 型で取得
        /// </summary>
        public Category GetCategory()
        {
            return GetCategoryByType( this.category );
        }

        /// <summary>
        /// MAX レベルを返す.
        /// Ability, EmblemLevel より求められる最大レベルが小さい方を返す
        /// </summary>
        public int GetMaxLevel()
        {
            // Takes the lower cap: an ability max of 5 gives 5, and an ability max of 12 gives 9
            // from EmblemLevel. Both lookups must find a row, since a null on either side throws.
            return Mathf.Min( Ability.GetMaxLeveL(), EmblemLevel.MaxLevel );
        }

        public static Category GetCategoryByType( int slotType )
        {
            switch ( slotType )
            {
                case 1: return Category.R;
                case 2: return Category.G;
                case 3: return Category.B;
                case 4: return Category.Y;
                case 10: return Category.All;
                // Any other code, including 0 and 5, yields None.
                default: return Category.None;
            }
        }

        public bool IsLimited()
        {
            return is_limited == IsLimitedYes;
        }

        public bool HasExpiration()
        {
            return !string.IsNullOrEmpty( start_date ) || !string.IsNullOrEmpty( end_date );
        }

        public bool IsInSession()
        {
            return AppTime.IsDateInRange( StartDate, EndDate );
        }

        public bool IsExpired()
        {
            // An EndDate equal to DateTime.MinValue is never treated as expired.
            return EndDate != DateTime.MinValue && AppTime.IsExpired( EndDate );
        }

        public bool CanEquipAllUnit()
        {
            return type == 0;
        }

        /// <summary>
        /// ユニット ID を指定して、装着可能かどうかを返す
        /// </summary>
        public bool CanEquip( long unitId )
        {
            bool canEquip = false;
            if ( CanEquipAllUnit() ) {
                canEquip = true;
            } else if ( type == 1 ) {
                if ( targetPatternRegex == null ) {
                    // Each "*" becomes exactly one digit, and the anchors force a full match:
                    // "12**" matches unit ids 1200 to 1299 only. Other regex characters in
                    // target_pattern pass through unescaped.
                    var regexPattern = string.Format(
                        "^{0}$",
                        target_pattern.Replace( "*", "[0-9]" )
                    );
                    targetPatternRegex = new Regex( regexPattern );
                }
                canEquip = targetPatternRegex.IsMatch( unitId.ToString() );
            }
            return canEquip;
        }

        /// <summary>
        /// ユニット ID, スロットカテゴリを指定して、装着可能かどうかを返す
        /// </summary>
        public bool CanEquip( long unitId, Category slotCategory )
        {
            // A category mismatch returns false without building or using the regex.
            return GetCategory() == slotCategory ? CanEquip( unitId ) : false;
        }

        public int GetSeriesFromTargetPattern()
        {
            int seriesId = 0;
            if ( type == 1 ) { // series type
                // Reads the two characters after the first: "312***" yields 12. If they are not
                // digits, TryParse leaves seriesId at 0, and a pattern shorter than three
                // characters makes Substring throw.
                int.TryParse( target_pattern.Substring( 1, 2 ), out seriesId );
            }
            return seriesId;
        }
    }
}

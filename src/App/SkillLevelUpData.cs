/*
 * Stores skill level-up rows under a string key built from level-up type and unit rarity. Rows are
 * looked up by that pair, or by a same-category flag that is first turned into a type.
 */
using System;
using UnityEngine;
using App.Model;

namespace App {
    public class SkillLevelUpData : BaseData<string, SkillLevelUp, SkillLevelUp> {

        protected override void AddModel( SkillLevelUp model ) {
            // Each type and rarity pair may appear only once; a repeat makes Dictionary.Add throw.
            string key = GetKey( model.levelup_type, model.unit_rarity );
            dictionary.Add( key, model ); 
        }
        
        /// <summary>
        /// 引数キーに合致するデータを取得する
        /// </summary>
        public SkillLevelUp GetByKeys( int levelupType, int unitRarity ) {
            string key = GetKey( levelupType, unitRarity );
            if ( dictionary.ContainsKey( key ) ) {
                return dictionary[ key ];
            }
            // A miss logs a warning and returns null.
            Debug.LogWarningFormat( "Not Found, key : {0}", key );
            return null;
        }

        /// <summary>
        /// 引数キーに合致するデータを取得する
        /// </summary>
        public SkillLevelUp GetByKeys( bool isSameCategory, int unitRaity ) {
            // 同一クラスか否かから、開放タイプを設定する
            int levelupType = App.Model.SkillLevelUp.GetLevelupTypeValue( isSameCategory );
            return GetByKeys( levelupType, unitRaity );
        }

        protected string GetKey( int levelupType, int unitRarity ) {
            // Type 1 with rarity 4 gives the key "1_4"; adding and looking up both go through
            // here, so the formats always match.
            return String.Format( "{0}_{1}", levelupType, unitRarity );
        }
    }
}

/*
 * Keeps the level rows of each special skill id in a list and answers lookups by id and level, and
 * for the highest level.
 */
using App.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App {
    public class SpecialSkillData : BaseData<long, List<SpecialSkill>, SpecialSkill> {

        protected override void AddModel(SpecialSkill model) {
            List<SpecialSkill> list;
            if ( !dictionary.TryGetValue( model.id, out list ) ) {
                list = new List<SpecialSkill>();
                dictionary.Add( model.id, list ); 
            }
            list.Add( model );
        }

        /// <summary>
        /// IDとレベルに合致するデータを返す
        /// </summary>
        public SpecialSkill GetByIDAndLevel( long id, int level ) {
            // Id 0 and unknown ids both return null before any search.
            if ( id == 0 ) {   // 0件
                return null;
            }
            List<SpecialSkill> skills = new List<SpecialSkill>();
            if ( !dictionary.TryGetValue( id, out skills ) ) {
                return null;
            }
            System.Func<SpecialSkill, bool> searchLevelFunc = sp_skill => { return ( sp_skill.level == level ); };
            // Returns the first row with the requested level in list order, or null if that level
            // is absent.
            if ( skills.Any( searchLevelFunc ) ) {
                return skills.First( searchLevelFunc );
            }
            return null;
        }

        /// <summary>
        /// スペシャルスキルに設定されている最大レベルを返す
        /// </summary>
        public int GetMaxLevel( long id ) {
            List<SpecialSkill> skills;
            if(dictionary.TryGetValue(id, out skills)) {
                // Sorts by level in descending order and takes the top, so levels 1, 2, 5 give 5;
                // an unknown id logs a warning and gives 0.
                return skills.OrderByDescending(model => model.level).First().level;
            } else {
                Debug.LogWarningFormat("Not Found, id : {0}", id);
                return 0;
            }
        }
    }
}

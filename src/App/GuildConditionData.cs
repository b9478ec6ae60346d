/*
 * Stores guild conditions keyed by id and offers linear searches over all of them by type, or by
 * type and id together.
 */
using App.Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App {
  	public class GuildConditionData : BaseData <int, GuildCondition, GuildCondition> {

  		protected override void AddModel( GuildCondition model ) {
            this.dictionary.Add( model.id, model );
        }

        /// <summary>
        /// 引数に合致するマスターリストを返す
        /// </summary>
        public List<GuildCondition> GetTypeList( int type ) {
            return GetList().Where( condition => ( condition.type == type ) ).ToList();
        }

        /// <summary>
        /// 引数に合致する最初の検出マスターを返す
        /// </summary>
        public GuildCondition GetFirstData( int type, int id ) {
            // Because the dictionary is keyed by id, at most one entry can match, so this returns
            // that entry only when its type also matches, and null otherwise.
            return GetList().FirstOrDefault( condition => ( ( condition.type == type ) && ( condition.id == id ) ) );
        }

        /// <summary>
        /// 引数に合致する最初の検出マスターから説明を取得する
        /// </summary>
        public string GetFirstDataDescription( int type, int id ) {
            GuildCondition condition = GetFirstData( type, id );
            // A missing condition yields string.Empty rather than null.
            return ( condition != null ) ? condition.description : string.Empty;
        }
  	}
}

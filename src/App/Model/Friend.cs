/*
 * A friend entry with profile data and a relation string. The relation is read and written only
 * through the four Is* and SetRelation* pairs. The support rider is built once from the favorite
 * or leader unit ID and then cached.
 */
using UnityEngine;
using System;

namespace App.Model
{
    /// <summary>
    /// フレンド。
    /// </summary>
    public class Friend:ModelBase
    {
        public int uid;
        public int level;
        public string nickname;
        public string comment;
        public long leader_unit_id;
        public long favorite_unit_id;
        public int icon_id;	// プレイヤーアイコンID
        public DateTime last_login_date;

        /// <summary>
        /// The Is* methods compare this string exactly. Any value other than the four constants,
        /// including null, makes all of them false.
        /// </summary>
        public string relation;

        //サポート用リソース
        private UserRider rider;

        /// <summary>
        /// パーティを編成時にサポート指定するための
        /// サポートデータを返却
        /// 
        /// ※お気に入り登録ユニット(未登録ならリーダー)を返却
        /// </summary>
        public UserRider GetSupportiveRider()
        {
            // Once built, the cached rider is returned even if favorite_unit_id or leader_unit_id
            // change later.
            if (rider == null)
            {
                // A favorite ID above 0 takes priority. Otherwise the leader ID is used.
                var unit_id = favorite_unit_id > 0
                    ? favorite_unit_id
                    : leader_unit_id;

                // With no positive ID, rider stays null, so each call tries again and returns
                // null.
                if (unit_id > 0)
                {
                    rider = new UserRider
                    {
                        unit_id = unit_id
                    };
                }
            }

            return rider;
        }

        private const string RelationFollow = "follow";
        private const string RelationFollower = "follower";
        private const string RelationMutual = "mutual";
        private const string RelationOther = "other";

        public bool IsFollow() { return relation == RelationFollow; }

        public bool IsFollower() { return relation == RelationFollower; }

        public bool IsMutual() { return relation == RelationMutual; }

        public bool IsOther() { return relation == RelationOther; }

        public void SetRelationFollow() { relation = RelationFollow; }

        public void SetRelationFollower() { relation = RelationFollower; }

        public void SetRelationMutual() { relation = RelationMutual; }

        public void SetRelationOther() { relation = RelationOther; }
    }

}

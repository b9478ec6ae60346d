/*
 * Stores quests keyed by id and derives the feature quests sorted by StartDate, and whether any of
 * them is a guild feature currently in session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using App.Model;

namespace App
{
    public class QuestData : BaseData<int, Quest, Quest>
    {
        protected override void AddModel(Quest model)
        {
            this.dictionary.Add(model.id, model);
        }

        public List<Quest> GetFeatureQuests()
        {

            List<Quest> list = GetList().Where(q => q.IsFeature()).ToList();

            // The sort is by ascending StartDate, earliest first; List.Sort is not stable, so
            // quests with equal start dates may come out in any order.
            list.Sort( delegate( Quest a,Quest b){
                return a.StartDate.CompareTo(b.StartDate);
            });

            return list;
        }

        public bool IsGuildFeature()
        {
            var quests = GetFeatureQuests();
            
            foreach( Quest quest in quests ){
                // Each feature quest's feature is fetched from Data.Feature by feature_id; the
                // loop stops at the first quest that meets both conditions.
                if( quest.IsInSession() && Data.Feature.GetByKey(quest.feature_id).IsGuildFeature() ){
                    return true;
                }
            }
            return false;
        }

        public Quest GetQuestByFeatureId( int featureId )
        {
            // Returns the first match in GetList order, or null when no quest has that feature_id.
            return GetList().Find( q => q.feature_id == featureId );
        }
    }
}

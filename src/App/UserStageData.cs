/*
 * Keeps the player's stage records in the inherited list, finds them by stage id, and updates or
 * adds records from server results through Merge.
 */
using System.Collections.Generic;
using App.Model;

namespace App
{
    public class UserStageData : BaseUserData<UserStage>
    {
        public UserStage FindByStageId(int stageId)
        {
            return list.Find(model => model.stage_id == stageId);
        }

        public UserStage FindOrNewByStageId(int stageId)
        {
            var userStage = FindByStageId(stageId);
            if (userStage == null)
            {
                userStage = UserStage.NewReleaseStage(stageId);
                Add(userStage);
            }
            return userStage;
        }

        public void Add(UserStage userStage)
        {
            list.Add(userStage);
        }

        public void Merge(UserStage src, Battle battle, Mission[] missions)
        {
            if ( src == null ) 
            {
                UnityEngine.Debug.LogError("src is null.");
                return;
            }

            var dest = FindByStageId(src.stage_id);
            if ( dest == null )
            {
                dest = UserStage.NewReleaseStage(src.stage_id);
                Add(dest);
            }
            // The progress fields are copied every time; a new record from NewReleaseStage has no
            // Battles list, so MergeBattle leaves it empty.
            dest.challenge_num = src.challenge_num;
            dest.clear_num = src.clear_num;
            dest.last_limit_date = src.last_limit_date;
            dest.status = src.status;
            dest.before_adv_done = src.before_adv_done;
            dest.after_adv_done = src.after_adv_done;
            
            // A null battle only logs an error inside MergeBattle, but missions must not be null
            // because the List constructor throws on null.
            dest.MergeBattle(battle);
            dest.Missions = new List<Mission>(missions);
        }
    }
}

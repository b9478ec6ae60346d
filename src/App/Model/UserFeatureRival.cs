/*
 * Holds one GVG rival's server state and derives remaining health, remaining time and stage
 * encounter checks from it. RemaingHealth and IsDefeat compare health with defeated_health. The
 * time checks pass start_date and time_limit_sec to AppTime.
 */
using System;
using System.Linq;
using UnityEngine;

namespace App.Model
{
    public class UserFeatureRival : ModelBase
    {
        public enum State
        {
            None,
            Fight,		// ファイト中~ファイト前
            Win,		// リザルト勝利
            Lose,		// リザルト敗北
        }

        public long unit_id;
        public int unit_level;
        public int rival_id;
        public int health;
        public int defeated_health;
        public DateTime start_date;
        public int time_limit_sec;
        public int[] encounter_stage_ids;
        public int id;
        public int uid;
        public int guild_id;
        public bool is_rescuable;
        public DateTime last_mod_date;

        public Unit Unit
        {
            get { return Data.Unit.GetByKey(unit_id); }
        }

        public int RemaingHealth
        {
            // Clamped at zero; e.g. health 1000 and defeated_health 1200 give 0.
            get { return Mathf.Max(0, health - defeated_health); }
        }

        public int CalcRemainingSec()
        {
            return Util.AppTime.CalcRemainingForLimit(Util.AppTime.Now, start_date, time_limit_sec);
        }

        public bool HasEncounterStage()
        {
            return encounter_stage_ids != null && encounter_stage_ids.Length > 0;
        }

        public bool CanEncounterStage(int stageId)
        {
            // A null list logs an error and returns false, while HasEncounterStage returns false
            // without logging.
            if (encounter_stage_ids == null)
            {
                Debug.LogError("encounter_stage_ids is null.");
                return false;
            }
            return encounter_stage_ids.Any(id => id == stageId);
        }

        public bool IsDefeat()
        {
            return defeated_health >= health;
        }

        public bool IsTimeLimit()
        {
            // True only when the computed remaining seconds are exactly zero.
            return CalcRemainingSec() == 0;
        }
    }
}

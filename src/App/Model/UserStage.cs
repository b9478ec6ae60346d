/*
 * Holds the player's progress on one stage and decides whether a stage can be played.
 * CanPlayableStage checks session, owner level, up to five unlock stages, challenge and clear
 * limits, feature floor and final-evolve unit. Along the way it may reset the stored record's
 * counters through TryLimitReset and CanLimitReset. The record also reaches its feature data
 * through Stage, tracks before and after scene flags, and holds battles updated by MergeBattle. It
 * also reports GVG rival pop counts for the stage.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using App;
using App.Util;

namespace App.Model
{
    public class UserStage : ModelBase
    {
        public int stage_id;
        public int challenge_num;
        public int clear_num;
        public System.DateTime last_limit_date;
        public string status;
        // only story
        public short before_adv_done;   // stage開始前演出
        /// <summary>
        /// Like before_adv_done, DoneAdv sets this to 1, and the IsDone methods count it as done
        /// only when it equals 1.
        /// </summary>
        public short after_adv_done;    // stage終了後演出
        public bool isSelected;

        public Stage Stage
        {
            get;
            set;
        }

        public FeatureGvgRivalPop FeatureGvgRivalPop
        {
            get
            {
                var uf = UserFeature;
                // Returns the first pop entry whose stage_id matches this record, or null when
                // there is no feature record or no pop list.
                return uf != null && uf.feature_gvg_rival_pops != null ? uf.feature_gvg_rival_pops.FirstOrDefault(m => m.stage_id == stage_id) : null;
            }
        }

        public UserFeature UserFeature
        {
            get
            {
                // Goes from Stage to its Feature and then to the player's feature record; a null
                // at any step gives null.
                var stage = Stage;
                if ( stage != null )
                {
                    var feature = stage.Feature;
                    if ( feature != null )
                    {
                        return UserData.Feature.FindById(feature.id);
                    }
                }
                return null;
            }
        }

        public List<Battle> Battles
        {
            get;
            set;
        }

        public List<Mission> Missions
        {
            get;
            set;
        }

        public static UserStage NewReleaseStage(int stageId)
        {
            return new UserStage { stage_id = stageId, status = "release" };
        }

        public static bool CanPlayableStage(Stage stage)
        {
            // セッション中か
            if ( !stage.IsInSession() )
            {
                return false;
            }
            // オーナー解放判定
            if ( !stage.CanUnlockLevel(UserData.OwnUser.level) )
            {
                return false;
            }
            // 解放ステージ5つまで判定
            var unlockIds = new int[] {
                    stage.unlock_stage_id_1, stage.unlock_stage_id_2, stage.unlock_stage_id_3, 
                    stage.unlock_stage_id_4, stage.unlock_stage_id_5 };
            // An id of 0 marks an unused slot; each non-zero id needs a cleared record, and a
            // missing record fails the check.
            foreach (var id in unlockIds)
            {
                if (id != 0)
                {
                    // 解放ステージをクリアしているか
                    var s = UserData.Stage.FindByStageId(id);
                    if (s == null || !s.IsClear())
                    {
                        return false;
                    }
                }
            }
            // 挑戦回数制限があるか
            if ( stage.IsLimited() )
            {
                // 挑戦回数が制限内であるか
                var us = UserData.Stage.FindByStageId(stage.id);
                // With no record yet, the stage counts as within its limits. Otherwise the
                // counters are first reset if a period has passed, so an old count does not block
                // play; this changes the stored record as a side effect.
                if ( us != null )
                {
                    us.TryLimitReset(stage);
                    if ( us.IsOverLimit(stage) )
                    {
                        return false;
                    }
                }
            }
            // Feature quests whose Feature reports IsGc also need the player's feature record to
            // have a floor that allows this stage.
            Quest quest = stage.Area.Quest;
            if (quest.IsFeature())
            {
                var f = Data.Feature.GetByKey(quest.feature_id);
                if (f != null && f.IsGc())
                {
                    var userFeature = UserData.Feature.FindById(quest.feature_id);
                    if (userFeature == null || !userFeature.HasFloor() || !userFeature.floor.IsPlayableStage(stage.id))
                    {
                        return false;
                    }
                }
            }
            // 進化素材クエストのとき進化Unitを所持しているか
            if (quest.IsFinalEvolve())
            {
                // A final-evolve quest whose stage is not final-evolve is logged and rejected.
                if (!stage.IsFinalEvolve())
                {
                    Debug.LogWarning("stage is not for final evolve, but quest is for final evolve");
                    return false;
                }
                // The player must own the unit named by final_evolve_unit_id.
                if (!UserData.Unit.Has(stage.final_evolve_unit_id))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Zeroes both counters and sets last_limit_date to now, which later reset checks compare
        /// against.
        /// </summary>
        private void TryLimitReset(Stage stage)
        {
            if (CanLimitReset(stage))
            {
                clear_num = 0;
                challenge_num = 0;
                last_limit_date = AppTime.Now;
                Debug.LogFormat("reset limit. stage id:{0}, limit reset type:{1} challenge:{2}, clear:{3}, last_date:{4}, now:{5}", 
                                stage.id, stage.limit_reset_type, stage.challenge_limit, stage.clear_limit, last_limit_date, AppTime.Now);
            }
        }

        private bool CanLimitReset(Stage stage)
        {
            var lastMod = last_limit_date;
            // Reset types 1, 2 and 3 compare last_limit_date against a day, week and month change;
            // any other type never resets. A last_limit_date still at the DateTime default of
            // MinValue never resets either.
            switch (stage.limit_reset_type)
            {
                case 1:
                    return lastMod != System.DateTime.MinValue && AppTime.IsDayChanged(lastMod);
                case 2:
                    return lastMod != System.DateTime.MinValue && AppTime.IsWeekChanged(lastMod);
                case 3:
                    return lastMod != System.DateTime.MinValue && AppTime.IsMonthChanged(lastMod);
            }
            return false;
        }

        public void MergeBattle(Battle src)
        {
            if ( src == null )
            {
                Debug.LogError("src is null.");
                return;
            }
            // Without a loaded battle list there is nothing to update.
            if (Battles == null)
            {
                return;
            }
            var dest = GetByBattleId(src.id);
            // An unknown battle id drops the whole list instead of adding the battle.
            if ( dest == null )
            {
                Debug.LogWarningFormat("dest is null. battle id:{0}", src.id);
                Battles = null;
            }
            else
            {
                // Replaces the matching entry, so the updated battle moves to the end of the list.
                Battles.Remove(dest);
                Battles.Add(src);
            }
        }

        Battle GetByBattleId(int battleId)
        {
            return Battles != null ? Battles.Find(m => m.id == battleId) : null;
        }

        public int GetRemainingLimitNum()
        {
            var st = Stage;
            if (st == null)
            {
                Debug.LogError("stage is nulll.");
                return 0;
            }

            // E.g. challenge_limit 5 with challenge_num 2 leaves 3, and clear_limit 3 with
            // clear_num 2 leaves 1. With both limits on, the result is the smaller value, 1; with
            // neither limit on, it is 0.
            var remainingChallenge = Mathf.Max(0, (st.challenge_limit - challenge_num));
            var remainingClear = Mathf.Max(0, (st.clear_limit - clear_num));
            var addNum = 0;
            if (st.IsChallengeLimited() && st.IsClearLimited())
            {
                addNum = Mathf.Min(remainingChallenge, remainingClear);
            }
            else if (st.IsChallengeLimited())
            {
                addNum = remainingChallenge;
            }
            else if (st.IsClearLimited())
            {
                addNum = remainingClear;
            }
            return addNum;
        }

        private bool IsOverLimit(Stage stage)
        {
            // A count equal to the limit already counts as over it, e.g. challenge_num 3 against a
            // limit of 3.
            if ( stage.IsChallengeLimited() && challenge_num >= stage.challenge_limit )
            {
                return true;
            }
            if ( stage.IsClearLimited() && clear_num >= stage.clear_limit )
            {
                return true;
            }
            return false;
        }

        public bool IsGvgRivalPopStage()
        {
            return FeatureGvgRivalPop != null;
        }

        public bool IsGvgRivalPop()
        {
            if (IsGvgRivalPopStage())
            {
                var u = UserFeature;
                // A pop stage counts as popped only while pop_rival_id is non-zero.
                return u != null && u.pop_rival_id != 0;
            }
            return false;
        }

        public int GetGvgRivalRemainingCount()
        {
            if (IsGvgRivalPopStage())
            {
                var uf = UserFeature;
                if (uf != null)
                {
                    // E.g. a pop count of 3 and pop_rival_count 1 leave 2; the result never goes
                    // below 0.
                    return Mathf.Max(0, FeatureGvgRivalPop.count - uf.pop_rival_count);
                }
            }
            return 0;
        }

        public bool IsClear()
        {
            return status == "clear" || IsComplete();
        }

        public bool IsComplete()
        {
            return status == "complete";
        }

        // 演出完了
        public void DoneAdv(int advId)
        {
            if (Stage == null)
            {
                UnityEngine.Debug.LogError("stage is null");
                return;
            }
            // If both scene ids equal advId, only before_adv_done is set; an id that matches
            // neither changes nothing.
            if (Stage.before_adv_id == advId)
            {
                before_adv_done = 1;
            }
            else if (Stage.after_adv_id == advId)
            {
                after_adv_done = 1;
            }
        }

        /// <summary>
        /// 迎撃演出終了済みかどうかを取得する
        /// </summary>
        public bool IsDoneBeforeAdv()
        {
            // True when there is no stage, no before scene, or the before scene is done.
            if (Stage == null || Stage.before_adv_id == 0 || before_adv_done == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 戦利品演出終了済みかどうかを取得する
        /// </summary>
        public bool IsDoneAfterAdv()
        {
            // The same rule as IsDoneBeforeAdv, using the after scene id and flag.
            if (Stage == null || Stage.after_adv_id == 0 || after_adv_done == 1)
            {
                return true;
            }
            return false;
        }
    }
}

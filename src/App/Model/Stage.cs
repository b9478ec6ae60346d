/*
 * Describes one stage. Its string date and time windows are parsed on read. It gets its Area, its
 * Feature and a cached Guerrilla from the Data tables. Entry either consumes a resource or
 * requires owned resources, depending on limit_type, and the owned-resource slots become a cached
 * list of release conditions. IsInSession combines the date range, the daily time window and an
 * in-session guerrilla.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using App.Util;

namespace App.Model
{
    [Serializable]
    public class Stage : ModelBase
    {
        /// <summary>
        /// Values for limit_reset_type.
        /// </summary>
        public const int LimitResetTypeNone = 0; 		// クエストに進入しても回数制限回復しない
        public const int LimitResetTypeDay = 1;			// クエストに進入すると日単位で回数回復する
        public const int LimitResetTypeWeek = 2;		// クエストに進入すると週単位で回数回復する
        public const int LimitResetTypeMonth = 3;		// クエストに進入すると月単位で回数回復する
        
        /// <summary>
        /// limit_type values: 1 consumes a resource to enter, 2 requires owning resources.
        /// </summary>
        private enum ResourceLimitTypes
        {
            Consume = 1,	// チケット消費
            Have = 2,		// 所持
        }

        public int id;
        public string chapter;
        public string title;
        public string description;
        public int area_id;
        public int unlock_stage_id_1;
        public int unlock_stage_id_2;
        public int unlock_stage_id_3;
        public int unlock_stage_id_4;
        public int unlock_stage_id_5;
        public int unlock_level;
        public int limit_type;
        public int resource_type;
        public int resource_id;
        public int resource_count;
        public int have_type_1;
        public int have_resource_type_1;
        public long have_resource_id_1;
        public int have_type_2;
        public int have_resource_type_2;
        public long have_resource_id_2;
        public int have_type_3;
        public int have_resource_type_3;
        public long have_resource_id_3;
        public int challenge_limit;
        public int clear_limit;
        public byte limit_reset_type;
        public long final_evolve_unit_id;
        public int before_adv_id;
        public int after_adv_id;
        public string start_date;
        public string end_date;
        public string start_time;
        public string end_time;
        public int guerrilla_id;
        public string boss_bgm;

        /// <summary>
        /// Cache for the Guerrilla property; refreshed whenever it is missing or out of session.
        /// </summary>
        private Guerrilla guerrilla;

        public DateTime StartDate
        {
            get { return start_date.ToDateTime(); }
        }
        public DateTime EndDate
        {
            get { return end_date.ToDateTime(); }
        }

        public string Chapter
        {
            get
            {
                // With no chapter text, the last two digits of id fill the localized format; for
                // example, id 10205 gives 5.
                return String.IsNullOrEmpty(chapter) ? String.Format(Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_CHAPTER"), id % 100) : chapter;
            }
        }

        public Area Area
        {
            get
            {
                return Data.Area.GetByAreaId(area_id);
            }
        }

        /// <summary>
        /// Returns null if the area, its quest or a feature quest is missing; only quests of
        /// Feature type yield a feature.
        /// </summary>
        public Feature Feature
        {
            get
            {
                var area = Area;
                if (area != null)
                {
                    var quest = area.Quest;
                    if (quest != null)
                    {
                        if (quest.IsFeature()) return Data.Feature.GetByKey(quest.feature_id);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// 紐づくGuerrillaを取得する
        /// </summary>
        public Guerrilla Guerrilla
        {
            get
            {
                // Data.Guerrillaの管理
                if (guerrilla == null || !guerrilla.IsInSession()) // 再取得
                {
                    guerrilla = Data.Guerrilla.FindInSessionById(guerrilla_id);
                }
                return guerrilla;
            }
        }

        public bool CanUnlockLevel(int level)
        {
            return level >= this.unlock_level;
        }

        public IReceivable CreateReceivable()
        {
            // Null unless the stage consumes a resource, so callers must handle null.
            return HasConsumeResource() ?
                Receivable.Create(this.resource_type, this.resource_id, this.resource_count)
                : null;
        }

        private bool HasConsumeResource()
        {
            // All three resource numbers must be positive; any zero gives no consume resource even
            // with limit_type 1.
            return this.limit_type == (int)ResourceLimitTypes.Consume &&
                this.resource_type > 0 &&
                this.resource_id > 0 &&
                this.resource_count > 0;
        }

        public bool HasReleaseCondition()
        {
            // Needs limit_type 2 and a filled first slot; slots 2 and 3 alone do not count.
            return this.limit_type == (int)ResourceLimitTypes.Have &&
                this.have_resource_type_1 > 0 &&
                this.have_resource_id_1 > 0;
        }

        /// <summary>
        /// 挑戦回数に制限があるクエスト、もしくはクリア数に制限があるクエスト
        /// （現在はイベント交流戦が対象）
        /// </summary>
        /// <returns><c>true</c>if this instance is limit; otherwise, <c>false</c>.</returns>
        public bool IsLimited()
        {
            // True if either limit is positive; 0 or below means unlimited.
            return IsChallengeLimited() || IsClearLimited();
        }

        public bool IsChallengeLimited()
        {
            return challenge_limit > 0;
        }

        public bool IsClearLimited()
        {
            return clear_limit > 0;
        }

        /// <summary>
        /// 実施中かどうか
        /// </summary>
        public bool IsInSession()
        {
            var now = AppTime.Now;
            // All three must hold; a stage with a guerrilla is closed whenever that guerrilla is
            // out of session, even inside its own windows.
            return App.Util.AppTime.IsDateInRange(now, StartDate, EndDate)
                && App.Util.AppTime.IsTimeInRange(now, new Hms(this.start_time), new Hms(this.end_time))
                && IsInGuerrilla();
        }

        /// <summary>
        /// 受付可能かどうか
        /// σ(^^)TimeLayerManagerを介して行われるのでここではGuerrillaのみ
        /// </summary>
        private bool IsInGuerrilla()
        {
            // guerrilla_id 0 means no guerrilla is required; otherwise reading Guerrilla also
            // refreshes the cache.
            return guerrilla_id == 0 || Guerrilla != null;
        }

        public bool IsFinalEvolve()
        {
            return final_evolve_unit_id > 0;
        }

        /// <summary>
        /// ステージ開放条件を満たしているかどうか
        /// </summary>
        /// <returns><c>true</c>, if condition released was; otherwise, <c>false</c>.</returns>
        /// <param name="selectedDeck">Selected deck.</param>
        public bool IsConditionReleased(Deck selectedDeck)
        {
            // All on an empty list is true, so a stage with no release conditions counts as
            // released for any deck.
            return GetReleaseConditionInformationList().All(conditon => conditon.IsReleased(selectedDeck));
        }

        /// <summary>
        /// 開放条件情報のリストを返す
        /// </summary>
        /// <returns>The release condition list.</returns>
        public List<StageReleaseConditionInformation> GetReleaseConditionInformationList()
        {
            // Built once and kept. The same list instance is returned every time, so later field
            // changes are not reflected and changes made by callers persist.
            if (releaseConditons != null) { return releaseConditons; }

            releaseConditons = new List<StageReleaseConditionInformation>();
            if (HasReleaseCondition())
            {
                // Each slot is added only if both its type and id are positive; a missing second
                // slot does not stop the third. Every condition asks for a count of 1.
                if (have_resource_type_1 > 0 && have_resource_id_1 > 0)
                {
                    releaseConditons.Add(new StageReleaseConditionInformation(Receivable.Create(have_resource_type_1, have_resource_id_1, 1), have_type_1));
                }

                if (have_resource_type_2 > 0 && have_resource_id_2 > 0)
                {
                    releaseConditons.Add(new StageReleaseConditionInformation(Receivable.Create(have_resource_type_2, have_resource_id_2, 1), have_type_2));
                }

                if (have_resource_type_3 > 0 && have_resource_id_3 > 0)
                {
                    releaseConditons.Add(new StageReleaseConditionInformation(Receivable.Create(have_resource_type_3, have_resource_id_3, 1), have_type_3));
                }
            }
            return releaseConditons;
        }

        /// <summary>
        /// Null until the first call builds it.
        /// </summary>
        protected List<StageReleaseConditionInformation> releaseConditons;
    }
}

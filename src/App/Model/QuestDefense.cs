/*
 * Daily defense battle offer: battle data, a stage id and an expiry, with the stage master
 * resolved lazily.
 */
using App.Util;
using System;

namespace App.Model
{
	public class QuestDefense : ModelBase
    {

		public Battle	 	battle; // バトルデータ
		public int			stage_id;
        public DateTime     expiry_date;

        private Stage       masterStage = null;
        public Stage        Stage
        {
            get
            {
                // Cached after the first successful lookup. A null result is looked up again on
                // the next access.
                if (this.masterStage == null)
                {
                    this.masterStage = Data.Stage.GetByStageId(this.stage_id);
                }
                return this.masterStage;
            }
        }

        /// <summary>
        /// デイリー襲撃戦の利用可能判定
        /// </summary>
        /// <returns></returns>
        public bool IsAvailable()
        {
            // An expiry of DateTime.MinValue, a missing battle or a non-positive stage id makes
            // the offer unavailable before the time is checked.
            if (this.battle == null ||
                this.stage_id <= 0 ||
                DateTime.MinValue == this.expiry_date)
            {
                return false;
            }

            return AppTime.Now < this.expiry_date;
        }
	}
}

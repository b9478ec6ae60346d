/*
 * Models a floor with its stages, round, rewards and an open, fight or close status that controls
 * play. Stage queries find the stage by id in the floor's list. Rival stages also need the fight
 * status. IsOpenToFight compares this snapshot with a newer one to detect the change from open to
 * fight.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Model
{
    public class GcFloor : ModelBase
    {
        public class FloorStage
        {
            public enum FloorStageType
            {
                normal,
                rival,
            }

            public int stage_id;
            public FloorStageType type;

            public bool IsRivalStage() { return type == FloorStageType.rival; }
        }

        public enum FloorStatus
        {
            open = 1,
            fight = 2,
            close = 3,
        }

        public int floor_id;
        public string name;
        public int round;
        public List<FloorStage> stages;
        public FloorStatus status;
        public List<Reward> rewards;

        public bool IsOpen() { return status == FloorStatus.open; }
        public bool IsFight() { return status == FloorStatus.fight; }
        public bool IsClose() { return status == FloorStatus.close; }

        /// <summary>
        /// A stage id that is not in stages is never playable. Example: while status is open, a
        /// normal stage is playable but a rival stage is not. Once status is fight, both are
        /// playable. When the floor is closed, neither is.
        /// </summary>
        public bool IsPlayableStage(int stageId)
        {
            // 閉鎖中はプレイできない
            // 相手が獣王軍の場合は、戦闘解禁状態でないとプレイできない
            return !IsClose() && stages.Any(fs => fs.stage_id == stageId && (!fs.IsRivalStage() || IsFight()));
        }

        /// <summary>
        /// Returns false for an unknown stage id as well as for a normal stage.
        /// </summary>
        public bool IsRivalStage(int stageId)
        {
            var fStage = stages.FirstOrDefault(fs => fs.stage_id == stageId);
            return fStage != null && fStage.IsRivalStage();
        }

        /// <summary>
        /// This instance is the earlier state. The result is true only when this floor was open and
        /// newFloor is now in fight.
        /// </summary>
        public bool IsOpenToFight(GcFloor newFloor)
        {
            return IsOpen() && newFloor.IsFight();
        }
    }
}

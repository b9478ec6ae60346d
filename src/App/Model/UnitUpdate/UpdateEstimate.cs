/*
 * Predicts a unit's level, rank and stats after an update, by building a simulated UserRider from
 * an UpdateBase when the object is constructed. Every getter returns 0 and CanLevelUp/CanRankUp
 * return false until a simulated unit exists. The Can methods compare the simulated unit against
 * the current base unit.
 */
namespace App.Model.UnitUpdate
{
    public class UpdateEstimate
    {
        protected readonly UpdateBase updateBase;
        /// <summary>
        /// This is null until Emulate succeeds, and IsEmulated tests exactly that.
        /// </summary>
        protected UserRider emulateUnit;

        public UpdateEstimate(UpdateBase update)
        {
            updateBase = update;
            // If the update is not ready here, nothing retries later and the estimate stays empty.
            if (updateBase.IsReady())
                Emulate();
        }

        /// <summary>æé åæ¸ã¿ãã©ããã</summary>
        public bool IsEmulated()
        {
            return emulateUnit != null;
        }

        /// <summary>ã¬ãã«ã¢ããå¾ã®ã¬ãã«ãä¸ããå ´åtrue</summary>
        public bool CanLevelUp()
        {
            return IsEmulated() && updateBase.GetBase().level < emulateUnit.level;
        }

        /// <summary>ã©ã³ã¯ã¢ããå¾ã®ã©ã³ã¯ãä¸ããå ´åtrue</summary>
        public bool CanRankUp()
        {
            return IsEmulated() && updateBase.GetBase().rank < emulateUnit.rank;
        }

        /// <summary>ã¬ãã«ã¢ããå¾ã®ã¬ãã«ãè¿ã</summary>
        public int GetUpdatedLevel()
        {
            if (IsEmulated() == false)
                return 0;
            return emulateUnit.level;
        }

        /// <summary>ã©ã³ã¯ã¢ããå¾ã®ã©ã³ã¯ãè¿ã</summary>
        public int GetUpdatedRank()
        {
            if (IsEmulated() == false)
                return 0;
            return emulateUnit.rank;
        }

        /// <summary>ã¬ãã«ã¢ããå¾ã®HPãè¿ã</summary>
        public int GetUpdatedHp()
        {
            if (IsEmulated() == false)
                return 0;
            return emulateUnit.GetHp();
        }

        /// <summary>ã¬ãã«ã¢ããå¾ã®æå¤§æ»æåãè¿ã</summary>
        public int GetUpdatedAttack()
        {
            if (IsEmulated() == false)
                return 0;
            return emulateUnit.GetAttack();
        }

        /// <summary>ã¬ãã«ã¢ããå¾ã®ç§»åéåº¦ãè¿ã</summary>
        public int GetUpdatedMoveSpeed()
        {
            if (IsEmulated() == false)
                return 0;
            return emulateUnit.GetMoveSpeed();
        }

        /// <summary>
        /// Because this runs from the base constructor, an override executes before any derived
        /// constructor body, so it can rely only on updateBase and field initializers.
        /// </summary>
        protected virtual void Emulate()
        {
            if (updateBase.IsReady() == false)
            {
                UnityEngine.Debug.LogWarning("Not Ready For Update");
                return;
            }

            emulateUnit = new UserRider();
            // Only the id is set here. Level, rank and stats that the getters read must be filled
            // by an override.
            emulateUnit.id = updateBase.GetBaseUnitId();
        }
    }
}

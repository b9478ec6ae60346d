/*
 * Splits a battle-win response into clear, mission and defeat reward lists. Each list stays null
 * when its source groups are null, so callers have to check for null as well as for empty.
 */
using System.Collections.Generic;
using App;
using App.Model;
using App.Service;

namespace UI.Module.Battle
{
    /// <summary>
    /// 戦闘勝利時報酬オジェクト
    /// </summary>
    public class Bonus
    {
        public List<Reward> listBonusClear   = null;
        public List<Reward> listBonusMission = null;
        public List<Reward> listBonusDefeat = null;

        public Bonus(ResponseBattleWin battleWin)
        {
            //クリア報酬
            if (null != battleWin.first_clear_rewards || null != battleWin.regular_clear_rewards)
            {
                // Created when either clear group exists; first-clear rewards come before
                // regular-clear ones.
                listBonusClear = new List<Reward>();
                //初回クリア報酬
                if (null != battleWin.first_clear_rewards)
                {
                    // Each present group's rewards collection must be non-null, since the List
                    // constructor throws on null.
                    listBonusClear.AddRange(new List<Reward>(battleWin.first_clear_rewards.rewards));
                }
                //通常クリア報酬
                if (null != battleWin.regular_clear_rewards)
                {
                    listBonusClear.AddRange(new List<Reward>(battleWin.regular_clear_rewards.rewards));
                }
            }
            //ミッション報酬
            if (null != battleWin.mission_rewards)
            {
                listBonusMission = new List<Reward>(battleWin.mission_rewards.rewards);
            }
            //撃破報酬
            if (null != battleWin.defeat_rewards)
            {
                listBonusDefeat = new List<Reward>(battleWin.defeat_rewards.rewards);
            }
        }
    }


}

/*
 * Models guild-versus-guild matching: the status of attacks from the matched guild, plus details
 * about both guilds, rewards and past logs. IsWinOrDominance reads win and lose straight from the
 * status. During an active match with a known target, it compares the two guilds through
 * MatchGuildInfo.IsDominance.
 */
using System;
using System.Collections.Generic;

namespace App.Model
{
	public class GvgMatch : ModelBase
	{
        public enum MatchStatus
        {
            none,            // マッチング相手から攻撃されていない
            match,           // マッチング相手から攻撃中
            win,             // マッチング相手からの攻撃勝利直後
            lose,            // マッチング相手からの攻撃敗北直後
        }

        public class MatchGuildInfo
        {
            public string name;         // カンパニー名
            public int series_icon_id;  // アイコンID
            public int rank;            // カンパニーランク
            public int ep;              // 戦力
            public List<long> active_unit_ids;  // 出陣ユニットid一覧
            public int buff_num;        // 補給xx回
            public DateTime last_add_ep_date;  // 最後に攻撃した記録のある日時

            /// <summary>
            /// Decides whether this guild is ahead of target by ep, using the last attack time only
            /// to break ties.
            /// </summary>
            public bool IsDominance(MatchGuildInfo target)
            {
                var epSum = ep + target.ep;
                // Returns false when the two ep values sum to zero or less, so two guilds at 0 are
                // never dominant.
                if (epSum <= 0)
                {
                    return false;
                }

                // On a tie, this guild wins only if it has attacked and the target either has not
                // attacked or attacked at the same time or later. Example: both at 100 ep, with
                // own last attack at 10:00 and the target's at 11:00, gives true. If both times
                // are equal, each side counts as dominant over the other.
                if (ep == target.ep)
                {
                    return last_add_ep_date != DateTime.MinValue
                        && (target.last_add_ep_date == DateTime.MinValue
                            || last_add_ep_date <= target.last_add_ep_date);
                }
                else
                {
                    return ep > target.ep;
                }
            }
        }

        public class MatchLog
        {
            public int day;
            public string target_guild_name;
            public MatchStatus status;
            public int ep;
            public int target_ep;
            public bool IsWin() { return status == MatchStatus.win; }
        }

        public class MatchDetails
        {
            public MatchGuildInfo own;
            public MatchGuildInfo target;
            // 獲得報酬
            public List<Reward> rewards_win;
            public List<Reward> rewards_lose;
            public List<MatchLog> logs;

            // 獲得報酬・追加
            public List<Reward> rewards_add_win_individual;
            public List<Reward> rewards_add_win_guild_1;
            public List<Reward> rewards_add_win_guild_2;
            public List<Reward> rewards_add_lose_individual;
            public List<Reward> rewards_add_lose_guild_1;
            public List<Reward> rewards_add_lose_guild_2;

            public bool HasTarget() { return target != null; }
        }

		public MatchStatus status;
        public MatchDetails details;

		public bool IsMatch() { return status == MatchStatus.match; }

        public bool HasDetails() { return details != null; }

        // 道中戦闘から使うだろうから判定をかけている
        public bool IsWinOrDominance()
        {
            if (status == MatchStatus.win) { return true; }
            if (status == MatchStatus.lose) { return false; }

            // Status none, missing details and a missing target all give false. Only a match with
            // a known target goes on to compare ep.
            if (status == MatchStatus.none || !HasDetails() || !details.HasTarget())
            {
                return false;
            }

            return details.own.IsDominance(details.target);
        }
	}
}

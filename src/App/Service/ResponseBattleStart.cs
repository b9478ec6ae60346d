/*
 * Server reply to starting a battle. It carries the user's ap with its last update time, a battle
 * token and id, the first round, missions, supports and guild-related ids.
 */
using System;
using App.Model;

namespace App.Service
{
	public class ResponseBattleStart : CommonResponse
	{
		public int user_ap;
		public DateTime last_ap_date;
		public string battle_token;
		public int user_battle_id;
		public App.Model.Mission[] missions;
        public Round round;
		public int round_count;
		public Support[] supports;
        public UserFeature feature;
        public int guild_series_id;
        public int[] favorite_series_ids;
        public long[] guild_buf_ability_ids;
    }
}

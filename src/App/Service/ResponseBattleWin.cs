/*
 * Server reply to a won battle. Exp and cash come twice, as disp_ values and as gain_ values.
 * Rewards are split into separate receivables for area clear, first clear, regular clear, defeats,
 * missions and features, alongside the updated area, stage and battle records.
 */
using App.Model;

namespace App.Service
{
	public class ResponseBattleWin : CommonResponse
	{
		public int disp_gain_exp;
		public int disp_gain_cash;
		public int gain_exp;
		public int gain_cash;
		public int battle_rank;
        public UserArea user_area;
        public UserStage user_stage;
        public Battle battle;
		public App.Model.Mission[] missions;
        public UserFeature feature;
        public UserFeature feature_hunt;
        public bool is_defense;
        public ResponseReceivable area_clear_rewards;
        public ResponseReceivable first_clear_rewards;
        public ResponseReceivable regular_clear_rewards;
        public ResponseReceivable defeat_rewards;
        public ResponseReceivable mission_rewards;
        public ResponseReceivable feature_rewards;
        public FeatureResult feature_result;
        public bool has_new_guild_board_message;
    }
}

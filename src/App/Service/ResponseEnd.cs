/*
 * Server reply ending a battle, with feature progress and the defense and guild board flags.
 */
using App.Model;

namespace App.Service
{
	public class ResponseEnd : CommonResponse
	{
        public UserFeature feature;
        public bool is_defense;
        public bool has_new_guild_board_message;
    }
}

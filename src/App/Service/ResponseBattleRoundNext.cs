/*
 * Server reply for advancing a battle, carrying the next round's data.
 */
using App.Model;

namespace App.Service
{
	public class ResponseBattleRoundNext : CommonResponse
	{
        public Round round;
    }
}

/*
 * Server reply to continuing a battle, carrying three separate coin counts.
 */
using App.Model;

namespace App.Service
{
	public class ResponseBattleContinue : CommonResponse
	{
		public int coin;
		public int free_coin;
		public int pay_coin;
	}
}

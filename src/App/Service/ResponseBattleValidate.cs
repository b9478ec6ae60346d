/*
 * Server reply to a battle validation; is_valid tells whether it passed.
 */
namespace App.Service
{
	public class ResponseBattleValidate : CommonResponse
	{
		public bool is_valid;
	}
}

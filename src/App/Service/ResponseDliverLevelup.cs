/*
 * Server response for a dliver level-up carrying the updated unit and the user's resulting cash.
 */
namespace App.Service
{
	public class ResponseDliverLevelup : CommonResponse
	{
		public Model.UserRider after;
		public int cash;
	}
}

/*
 * Holds server responses for selling; Sold adds cash as the sale amount, and bonus is optional.
 */
using App.Model;

namespace App.Service
{
	public class ResponseSell : CommonResponse
	{
		public int cash;
		public ResponseReceivable bonus;

		public bool HasBonus()
		{
			// Sold receives rewards only when this is true.
			return bonus != null;
		}
	}

	public class ResponseReceivable
	{
		public Reward[] rewards;
		public UserItem[] user_items;
		public UserRider[] user_units;
		public UserEmblem[] user_emblems;
		public UserHousingItem[] user_housing_items;
		public UserIcon[] user_icons;
		public UserBgm[] user_bgms;
		public int coin;
		public int cash;
		public int exp;
		public int friend_point;
		public int medal;
	}
}

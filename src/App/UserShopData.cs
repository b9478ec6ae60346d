/*
 * Holds UserShop records through BaseUserData and adds nothing but an empty constructor.
 */
namespace App
{
	public class UserShopData : BaseUserData<Model.UserShop>
	{
		public UserShopData()
		{
		}
	}
}

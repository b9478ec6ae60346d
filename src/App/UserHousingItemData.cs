/*
 * Finds the first owned housing item whose housing_item_id matches, else the default value.
 */
using App.Model;

namespace App
{
    public class UserHousingItemData : BaseUserData<UserHousingItem>
    {
        public UserHousingItem FindById(int housingItemId)
        {
            return list.Find(model => model.housing_item_id == housingItemId);
        }
    }
}

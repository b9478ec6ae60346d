/*
 * Finds the first owned icon with that icon_id, else default.
 */
using App.Model;

namespace App
{
    public class UserIconData : BaseUserData<UserIcon>
    {
        public UserIcon FindById(int iconId)
        {
            return list.Find(model => model.icon_id == iconId);
        }
    }
}

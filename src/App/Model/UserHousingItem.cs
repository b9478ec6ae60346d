/*
 * Owned housing item record; IsUsing is true only for status 1.
 */
namespace App.Model
{
    public class UserHousingItem : ModelBase
    {
        public int housing_item_id;
        public long category;
        public int status;

        public bool IsUsing()
        {
            return status == 1;
        }
    }
}

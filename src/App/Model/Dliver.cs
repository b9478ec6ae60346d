
/*
 * Dliver master record holding three growth tree ids; GetGrowthTreeId maps 1, 2 and 3 to them and
 * returns 0 for any other number, such as 0 or 4.
 */
namespace App.Model
{
    public class Dliver : ModelBase
    {
        public long id;
        public long icon_id;
        public string name;
        public long growth_tree_id_1;
        public long growth_tree_id_2;
        public long growth_tree_id_3;

        public long GetGrowthTreeId( int growthTreeNum )
        {
            switch( growthTreeNum )
            {
                case 1: return growth_tree_id_1;
                case 2: return growth_tree_id_2;
                case 3: return growth_tree_id_3;
                default: return 0;
            }
        }
    }
}

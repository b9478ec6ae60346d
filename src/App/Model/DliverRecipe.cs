/*
 * Dliver recipe record with a cost and six fixed item slots. GetConsumeMaterials walks slots 1 to
 * 6 through TryGetRecipeMaterial and turns each filled slot into an item ConsumeMaterial, keeping
 * slot order.
 */
using System.Collections.Generic;


namespace App.Model
{
    public class DliverRecipe : ModelBase
    {
        public long id;
        public int cost;
        public int item_id1;
        public int item_count1;
        public int item_id2;
        public int item_count2;
        public int item_id3;
        public int item_count3;
        public int item_id4;
        public int item_count4;
        public int item_id5;
        public int item_count5;
        public int item_id6;
        public int item_count6;

        protected bool TryGetRecipeMaterial( int index, out int id, out int count )
        {
            // Both outputs are zeroed first, so an index outside 1 to 6 leaves them at 0 and
            // returns false.
            id = 0;
            count = 0;
            switch ( index )
            {
                case 1:
                    id = item_id1;
                    count = item_count1;
                    break;
                case 2:
                    id = item_id2;
                    count = item_count2;
                    break;
                case 3:
                    id = item_id3;
                    count = item_count3;
                    break;
                case 4:
                    id = item_id4;
                    count = item_count4;
                    break;
                case 5:
                    id = item_id5;
                    count = item_count5;
                    break;
                case 6:
                    id = item_id6;
                    count = item_count6;
                    break;
                default:
                    break;
            }
            // A slot counts only when both id and count are positive: item_id2 of 5 with
            // item_count2 of 0 is skipped.
            return id > 0 && count > 0;
        }

        public List<App.Model.UnitUpdate.ConsumeMaterial> GetConsumeMaterials()
        {
            var consumeMaterials = new List<App.Model.UnitUpdate.ConsumeMaterial>();
            // The loop bounds, 1 and 6 inclusive, match the 1-based slot numbers in the switch.
            for ( int i = 1 ; i <= 6 ; i++ ) {
                int itemId = 0, count = 0;
                if ( TryGetRecipeMaterial( i, out itemId, out count ) ) {
                    // Every slot becomes the Item material type; the cost field is not part of
                    // this list.
                    consumeMaterials.Add( App.Model.UnitUpdate.ConsumeMaterial.CreateByMaster(
                        itemId, App.Model.UnitUpdate.ConsumeMaterial.Type.Item, count ) );
                }
            }
            return consumeMaterials;
        }
    }
}


/*
 * Dliver growth detail record: an id with a name and description.
 */
namespace App.Model
{
    public class DliverGrowthDetail : ModelBase
    {
        public long id;
        public string name;
        public string description;
    }
}

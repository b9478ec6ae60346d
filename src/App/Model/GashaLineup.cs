/*
 * Holds one weighted lineup entry that links a lineup id to a unit id.
 */
namespace App.Model
{
	public class GashaLineup : ModelBase
	{
		public long id;	// lineup_id
		public long unit_id;
		public int weight;
	}
}

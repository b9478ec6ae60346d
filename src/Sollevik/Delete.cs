namespace Sollevik
{
	/// <summary>
	/// Reply of a removal: whether the entry was deleted.
	/// </summary>
	public class Delete : Model
	{
		public Delete ()
		{
		}

		[JsonFx.JsonName("deleted")]
		public bool Deleted { get; set; }
	}
}

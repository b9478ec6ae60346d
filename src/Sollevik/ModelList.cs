using System.Collections.Generic;

namespace Sollevik
{
	/// <summary>
	/// A list reply: the models of one page and the total count the platform holds.
	/// </summary>
	public class ModelList<T> : Model
	{
		public ModelList ()
		{
			List = new List<T>();
		}

		[JsonFx.JsonName("total_count")]
		public int TotalCount { get; set; }

		[JsonFx.JsonName("list")]
		public List<T> List { get; set; }
	}
}

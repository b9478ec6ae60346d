namespace Sollevik.AppProfileModel
{
	/// <summary>
	/// One free key/value entry of an application profile.
	/// </summary>
	public class Param
	{
		public Param ()
		{
		}

		[JsonFx.JsonName("key")]
		public string Key { get; set; }

		[JsonFx.JsonName("value")]
		public string Value { get; set; }
	}
}

namespace Sollevik
{
	/// <summary>
	/// The birth month the account registered for age verification, as "yyyy-MM" or "yyyyMM".
	/// </summary>
	public class AgeVerification : Model
	{
		public AgeVerification ()
		{
		}

		[JsonFx.JsonName("birthmonth")]
		public string Birthmonth { get; set; }
	}
}

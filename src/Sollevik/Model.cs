namespace Sollevik
{
	/// <summary>
	/// Base of the platform's reply models. A reply with no content of its own (a closed page, a
	/// finished post) is handed back as a plain Model.
	/// </summary>
	public class Model
	{
		public Model ()
		{
		}
	}
}

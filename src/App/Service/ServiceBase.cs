namespace App.Service
{
	/// <summary>
	/// Base of the API services. Each service sends its requests through HttpClient and keeps the
	/// last parsed reply in its own properties.
	/// </summary>
	public abstract class ServiceBase
	{
	}
}

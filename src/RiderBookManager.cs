using System.Collections;
using Resource;

/// <summary>
/// The rider book: its required units must have their models on the device, so the book can show
/// them. Called after the user load and after a cache clear.
/// </summary>
public static class RiderBookManager
{
	/// <summary>
	/// Downloads, one after another, the model bundles of the required book units not yet cached.
	/// </summary>
	public static IEnumerator DownloadRequireModel()
	{
		var service = new CharacterDownloadService();
		foreach (var bookUnit in App.Data.BookUnit.GetRequiredList())
		{
			if (service.CheckDownloadedAsset(bookUnit.unit_id))
			{
				continue;
			}
			yield return service.DownloadModel(bookUnit.unit_id);
		}
	}
}

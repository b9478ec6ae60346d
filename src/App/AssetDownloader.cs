/*
 * Base MonoBehaviour for downloaders that gives subclasses one way to turn a download record into
 * error text.
 */
using UnityEngine;

namespace App
{
    using App.Service;

    public class AssetDownloader
		: MonoBehaviour
	{
		#region [Property]
		#endregion
		
		#region [Function]
		#endregion
		
		#region [Private]
		#endregion

		#region [Protected]
		/// <summary>
		/// Example: title "Timeout" gives "Timeout\n" followed by the record's GetInfoText output.
		/// </summary>
		protected string GetErrMsg(AssetDownloadData downloadData, string title)
		{
			string message = title + "\n";
			message += downloadData.GetInfoText();
			return message;
		}
		#endregion
	}
}

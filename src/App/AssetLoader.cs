/*
 * Base MonoBehaviour for loaders that hands out the shared bundle downloader and builds error
 * titles.
 */
using UnityEngine;

namespace App
{

    public class AssetLoader :
		MonoBehaviour
	{
		#region [Property]
		#endregion

		#region [Function]
		#endregion

		#region [Private]
		protected AssetBundleDownloader GetAbDownloader()
		{
            // Every loader reaches the same downloader through the ResourceManager singleton.
            return Singleton<ResourceManager>.Instance.AssetBundleDownloader;
		}
        #endregion

        #region [Protected]
        protected string GetErrMsg(AssetLoadData loadData, string title = "Asset Load Error")
        {
            // With the default title the result is "Asset Load Error\n".
            string message = title + "\n";
            return message;
        }
		#endregion
	}
}

/*
 * Loads a character 3D prefab by unit id. It looks up the bundle and asset paths for the id and
 * runs the inherited download-then-load coroutine, and it can also build the download URL for the
 * character's bundle.
 */
using UnityEngine;

namespace App
{
	/// <summary>
	/// キャラ3D専用AssetLoader
	/// </summary>
	public class Char3dAssetLoader :
		GameObjectAssetLoader
	{
		#region [Function]
		/// <summary>
		/// unitIdからキャラ3DをAssetBundleからLoadする
		/// </summary>
		/// <param name="unitId"></param>
		/// <param name="loadSuccess"></param>
		/// <param name="loadFailure"></param>
		public void DownloadAndLoad(string unitId, LoadGameObjectSuccessDelegate loadSuccess, LoadGameObjectFailureDelegate loadFailure)
		{
			var abRelativePath = AbPathManager.GetPrefabChar3d(unitId);
			var assetRelativePath = AssetPathManager.GetPrefabChar3d(unitId);

			// The coroutine is started without being awaited, so results arrive only through the
			// two delegates.
			StartCoroutine(DownloadAndLoad(abRelativePath, assetRelativePath, loadSuccess, loadFailure));
		}

		/// <summary>
		/// キャラ3DのAssetBundleのURLを取得する
		/// </summary>
		/// <param name="unitId"></param>
		/// <returns></returns>
		public static string GetAbUrl(string unitId)
		{
			// Example: unitId "1001" gives "private/character/1001", which is then joined onto the
			// base download URL.
			string assetRelativePath = string.Format("private/character/{0}", unitId);
			string url = PathManager.GetBaseDownloadingURL();
			url = PathManager.Combine(url, assetRelativePath);
			return url;
		}
		#endregion
	}
}
